/*
 * Pulses an Image's alpha. Every GLOW_INTERVAL seconds, starting at once, it fades the alpha up to
 * 1 and back down to 0 in ALPHA_STEP increments, and it skips any cycle that falls while the
 * object is inactive in the hierarchy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CustomGlow : MonoBehaviour 
{
	public const int GLOW_INTERVAL 				= 120; //in second
	public const float GLOW_DURATION 			= 1.5f; //in second
	public const float ALPHA_STEP 				= 0.01f; 

	// Use this for initialization
	void Start () 
	{
		// GlowButton is invoked by its name string, so renaming the method silently stops the
		// pulse.
		InvokeRepeating ("GlowButton", 0, GLOW_INTERVAL);
	}

	private void GlowButton()
	{
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine (GlowButtonRoutine ());
		}
	}

	IEnumerator GlowButtonRoutine()
	{
		Color mColor = gameObject.GetComponent<Image> ().color;

		while (mColor.a < 1)
		{
			mColor.a += ALPHA_STEP;
			gameObject.GetComponent<Image> ().color = mColor;
			// Each step waits 1.5 * 0.01 = 0.015 s, which is less than one frame at 60 fps, so the
			// 100 steps each way take about 1.7 s rather than 1.5 s.
			yield return new WaitForSeconds (GLOW_DURATION * ALPHA_STEP);
		}

		while (mColor.a > 0)
		{
			mColor.a -= ALPHA_STEP;
			gameObject.GetComponent<Image> ().color = mColor;
			yield return new WaitForSeconds (GLOW_DURATION * ALPHA_STEP);
		}
	}
}
