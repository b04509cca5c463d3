/*
 * Wraps MediaPlayerCtrl to play a menu movie in two layouts: SlideShow, where the video is muted
 * and scene music plays, and Highlight, where the video has sound and the music is off. PlayMovie
 * picks the file, applies the mode and starts a coroutine that loads it and attaches callbacks.
 * OnVideoReady plays it, fades it in and raises onMoviePlay, and OnVideoEnd raises onMoviePlayEnd
 * and detaches the callbacks. IsPlaying is true from the start of loading until the end, an error
 * or StopMovie, and listeners use it to pause.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class VideoController : MonoBehaviour
{
    public enum VideoMode
    {
        SlideShow,
        Highlight
    }
    public delegate void OnMoviePlay();
    public delegate void OnMoviePlayEnd();

    public event OnMoviePlay onMoviePlay;
    public event OnMoviePlayEnd onMoviePlayEnd;

    public MediaPlayerCtrl mediaPlayer;
    public bool movieOnMainMenu = false;
    public string movieName;
    public RawImage movieTexture;
    public GameObject slideShowMovieRoot;
    public GameObject hilightMovieRoot;
    public VideoMode Mode { get; internal set; }
    public bool IsPlaying { get; internal set; }
    public bool Loop
    {
        // Forwards straight to the player's loop flag, so it needs mediaPlayer assigned.
        get { return mediaPlayer.m_bLoop; }
        set { mediaPlayer.m_bLoop = value; }
    }
    public BaseGameScene scene;
    private void OnVideoReady()
    {
        PhoenixDebug.Log("Video", "OnVideoReady");
        mediaPlayer.Play();
        if (slideShowMovieRoot != null)
        {
            slideShowMovieRoot.SetActive(true);
        }
        movieTexture.CrossFadeAlpha(1.0f, 1.0f, true);
        if (onMoviePlay != null)
        {
            onMoviePlay();
        }
        // The video sound is kept only in the full view with sound enabled, as ChangeMode sets it;
        // otherwise it is muted.
        var gameManager = FindObjectOfType<GameManager>();
        if (Mode == VideoMode.Highlight && gameManager.SOUND_ENABLE)
        {
            mediaPlayer.SetVolume(1);
        }
        else
        {
            mediaPlayer.SetVolume(0);
        }
    }
    private void OnVideoEnd()
    {
        PhoenixDebug.Log("Video", "OnVideoEnd");
        // Cleared before the listeners run, so one that plays the movie again sets it anew.
        IsPlaying = false;
        // The callbacks are cleared after the listeners run. A listener that replays the movie
        // still gets fresh callbacks, because routine_movie_play attaches them a frame later.
        if (onMoviePlayEnd != null)
            onMoviePlayEnd();

        //clear events
        mediaPlayer.OnReady = null;
        mediaPlayer.OnEnd = null;
        mediaPlayer.OnVideoError = null;
        mediaPlayer.OnVideoFirstFrameReady = null;
    }
    private void OnVideoError(MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode, MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra)
    {
        // Only clears IsPlaying. onMoviePlayEnd is not raised and the callbacks stay attached.
        IsPlaying = false;
        PhoenixDebug.Log("Video", "OnVideoError");

    }

    void Awake()
    {
        IsPlaying = false;
    }

    private void loadVideoName()
    {
        // GameConfigs.indexGame is zero-based, so index 0 loads "Video/StartMenuVideo1.mp4".
        movieName = string.Format("Video/StartMenuVideo{0}.mp4", GameConfigs.indexGame + 1);
    }
    // Use this for initialization
    void Start()
    {
        if (slideShowMovieRoot != null)
        {
            slideShowMovieRoot.SetActive(false);
        }
        if (hilightMovieRoot != null)
        {
            hilightMovieRoot.SetActive(false);
        }
    }

    public void ChangeMode(VideoMode mode)
    {
        switch (mode)
        {
            case VideoMode.SlideShow:
                slideShowMovieRoot.SetActive(true);
                hilightMovieRoot.SetActive(false);
                // The single RawImage is moved under whichever root is shown, so the one texture
                // appears in either layout.
                movieTexture.transform.SetParent(slideShowMovieRoot.transform);
                mediaPlayer.SetVolume(0);
                scene.SetMusicVolume(1);
                break;
            case VideoMode.Highlight:
                slideShowMovieRoot.SetActive(false);
                hilightMovieRoot.SetActive(true);
                movieTexture.transform.SetParent(hilightMovieRoot.transform);
                mediaPlayer.SetVolume(1);
                scene.SetMusicVolume(0);
                break;
        }
        Mode = mode;
    }

    public void PlayMovie(VideoMode mode = VideoMode.SlideShow)
    {
        // Without movieOnMainMenu the name set on the component is used. An empty name makes the
        // call do nothing, and IsPlaying stays false.
        if (movieOnMainMenu)
        {
            loadVideoName();
        }
        if (!string.IsNullOrEmpty(movieName))
        {
            ChangeMode(mode);
            StartCoroutine(routine_movie_play(movieName));
        }
    }

    public void StopMovie()
    {

        // Cancels a load routine that is still pending before the player is stopped.
        StopAllCoroutines();
        mediaPlayer.Stop();
        IsPlaying = false;
        slideShowMovieRoot.SetActive(false);
        hilightMovieRoot.SetActive(false);
    }

    IEnumerator routine_movie_play(string in_filename)
    {
        IsPlaying = true;
        if (slideShowMovieRoot != null)
        {
            slideShowMovieRoot.SetActive(false);
        }
        // Hides the old picture before the new file loads. OnVideoReady fades it back in, and the
        // first frame restores full white.
        movieTexture.CrossFadeAlpha(0f, 0.1f, true);
        yield return null;

        mediaPlayer.Load(in_filename);
        mediaPlayer.OnReady = OnVideoReady;
        mediaPlayer.OnVideoFirstFrameReady = () => movieTexture.color = Color.white;
        mediaPlayer.OnEnd = OnVideoEnd;
        mediaPlayer.OnVideoError = OnVideoError;
        yield return null;
    }
}
