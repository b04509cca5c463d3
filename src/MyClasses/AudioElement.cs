/*
 * Wraps one AudioSource for a single sound effect and counts down the clip's length each frame to
 * decide when it is free again, rather than asking the source.
 */
using UnityEngine;

namespace MyClasses
{
	public class AudioElement : MonoBehaviour
	{
		public AudioSource audioSource;

		private bool isPlaying = false;
		private float timeRemain = 0;


		public bool IsPlaying
		{
			get
			{
				return isPlaying;
			}
		}

		public bool Play(AudioClip clip)
		{
			if(IsPlaying)
			{
				return false;
			}
			isPlaying = true;
			audioSource.clip = clip;
			audioSource.Play();

			timeRemain = clip.length;
			return true;
		}


		void Update()
		{
			if(isPlaying)
			{
				timeRemain -= Time.deltaTime;
				if(timeRemain <= 0)
				{
					isPlaying = false;
					timeRemain = 0;
				}
			}
		}
	}
}
