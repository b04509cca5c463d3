/*
 * Plays background music on one AudioSource, switching clips behind a fade made with two mixer
 * snapshots, and plays effects on a growing pool of AudioElement children. The music level is kept
 * in PlayerPrefs under MUS_KEY, defaulting to 1; TurnOn and TurnOff write only the preference,
 * while SetMusicValue also sets the source volume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace MyClasses
{
	public class AudioController : MonoBehaviour, IAudioController
	{
		public AudioElement prefab;
		public AudioSource audioSource;

		public AudioMixerSnapshot volumeDown;	
		public AudioMixerSnapshot volumeUp;	

		public AudioClip[] sfxClip;	

		public static string MUS_KEY ="music_on"; //sound background
		
		private bool isTransition;
		public float fadeTime = 0.3f; 
		
		protected List<AudioElement> elements = new List<AudioElement>();


		public void SetMusicValue(float value)
		{
			PlayerPrefs.SetFloat(MUS_KEY, value);
			audioSource.volume = value;
		}

		public void TurnOn()
		{
			PlayerPrefs.SetFloat(MUS_KEY, 1);	
		}

		public void TurnOff()
		{
			PlayerPrefs.SetFloat(MUS_KEY, 0);
		}

		public bool IsTurnOn()
		{
			return PlayerPrefs.GetFloat(MUS_KEY, 1) > 0;
		}

		public float GetValue()
		{
			return PlayerPrefs.GetFloat(MUS_KEY, 1);
		}
		
		
		
		public void FadeUp(float fadeTime)
		{
			volumeUp.TransitionTo(fadeTime);
		}

		public void FadeDown(float fadeTime)
		{
			volumeDown.TransitionTo(fadeTime);
		}
		
		
		public void PlayMusic(AudioClip sound)
		{
			if(isTransition)
			{
				StopCoroutine("Coroutine_PlaySoundBackground");
			}
			// Starting the coroutine by its name string is what lets StopCoroutine with the same
			// string cancel a switch still in progress.
			StartCoroutine("Coroutine_PlaySoundBackground", sound);
			
		}
		
		public void StopMusic()
		{
			// A switch still fading would otherwise start its new clip after the stop.
			if(isTransition)
			{
				StopCoroutine("Coroutine_PlaySoundBackground");
				isTransition = false;
			}
			if (audioSource != null)
			{
				if(audioSource.clip != null)
				{
					audioSource.Stop();
				}
			}
		}
		
		public void PlaySfx(AudioClip clip)
		{
			AudioElement elem = FindFreeElement();
			elem.Play(clip);
		}
		
		public void PlaySfx(SFX_ID id)
		{
			AudioElement elem = FindFreeElement();
			if ((int)id >= sfxClip.Length) return;
			if(sfxClip[(int)id] == null) return;
			elem.Play(sfxClip[(int)id]);
		}
		
		
		/// <summary>
		/// Example with fadeTime 0.3: the mix fades down over 0.3 s, the clip is swapped, and it
		/// fades up over another 0.3 s, so isTransition stays true for about 0.6 s.
		/// </summary>
		protected IEnumerator Coroutine_PlaySoundBackground(AudioClip sound)
		{
			isTransition = true;
			FadeDown(fadeTime);
			yield return new WaitForSeconds(fadeTime);
			audioSource.Stop();
			audioSource.clip = sound;
			audioSource.Play();
			FadeUp(fadeTime);
			yield return new WaitForSeconds(fadeTime);
			isTransition = false;
		}
		
		/// <summary>
		/// Keeps the last non-playing element found; if all are busy a new one is made under this
		/// object and added, and the pool never shrinks.
		/// </summary>
		protected AudioElement FindFreeElement()
		{
			AudioElement elem = null;
			for (int i = 0; i < elements.Count; i++)
			{
				if(!elements[i].IsPlaying)
				{
					elem = elements[i];
				}
			}
			if(elem == null)
			{
				elem = Instantiate<AudioElement>(prefab);
				elem.gameObject.transform.SetParent(gameObject.transform);
				elements.Add(elem);
			}
			return elem;
		}

		
	}
}
