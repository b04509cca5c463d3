/*
 * Starts a full-screen intro movie and, a few frames later, hands control to the splash scene,
 * which opens the next scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Video;
public class Logo : MonoBehaviour {

	public SplashScene SplashScene;
	int count;
	bool finishplayvideo;

	public void GoToNextScene()
	{
        PhoenixDebug.LogError("PHX - INTRO VIDEO FINISHED");

        SplashScene.ContinueToMainMenu();

    }
	void Start (){		
	}
	public void PlayIntroVideo()
	{
		Handheld.PlayFullScreenMovie("Dorbetor_720.mp4", Color.black, FullScreenMovieControlMode.Hidden);
		count = 0;
		finishplayvideo = true;

	}

	void Update()
	{
		if (finishplayvideo)
		{
			// count is compared before it is incremented, so the hand-off fires on the third
			// Update after PlayIntroVideo (count 0, 1, then 2), and clearing the flag keeps it to
			// once.
			if (count++ >= 2)
			{
				finishplayvideo = false;
				GoToNextScene();
			}
		}
	}
	IEnumerator StartVideo()
	{
		Handheld.PlayFullScreenMovie("Dorbetor_720.mp4", Color.black, FullScreenMovieControlMode.Hidden);

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();

		GoToNextScene();

	}



}
