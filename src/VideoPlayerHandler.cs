using System.Collections;
using UnityEngine;

/// <summary>
/// Plays the intro video on the splash scene, full screen, then lets the splash go on: it checks
/// the location permission, which opens the next scene or asks for the permission first.
/// </summary>
public class VideoPlayerHandler : MonoBehaviour
{
    public SplashScene splashScene;
    /// <summary>
    /// The video file, in StreamingAssets.
    /// </summary>
    public string videoFile = "Dorbetor_720.mp4";

    private bool isPlaying;

    public void PlayVideo()
    {
        if (isPlaying)
        {
            return;
        }
        isPlaying = true;
        StartCoroutine(_PlayVideo());
    }

    private IEnumerator _PlayVideo()
    {
        PhoenixDebug.Log("SPLASH", "Play intro video " + videoFile);
        // The full-screen player holds the app until the video ends.
        Handheld.PlayFullScreenMovie(videoFile, Color.black, FullScreenMovieControlMode.Hidden);
        // Two frames pass before the splash goes on, so the scene is drawn again first.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        isPlaying = false;

        if (splashScene == null)
        {
            splashScene = FindObjectOfType<SplashScene>();
        }
        if (splashScene != null)
        {
            splashScene.CheckForLocationPermission();
        }
    }
}
