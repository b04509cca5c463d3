/*
 * Runs a main-menu slide show that cross-fades two Image layers through a shuffled sprite pool,
 * and after every two slides hands over to the VideoController movie. Update advances the timer
 * only while enabled and no movie is playing, and ShowNextSlide picks, fades and swaps the layers.
 * SlideShowItems report the touch that presses them, and updateDeepTouch then reads that touch's
 * pressure each frame. A press above 60% switches the movie to looped Highlight mode and stops the
 * slides, and releasing returns to SlideShow mode.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using InControl;
using DG.Tweening;


public class SlideShowController : MonoBehaviour
{
    public float timePerPage = 5.0f;
    public float fadeTime = 0.5f;

    public Image foregroundImage;
    public Image backgroundImage;
    public Sprite[] allSprites;
    public Image blurImage;
    public VideoController videoController;
    public SlideShowItem[] slideShowItems;
    public Animator mainMenu_fadeInAnimator;

    float currentTime;
    int slideShowCount = 0;
    const int MAX_SLIDESHOW_COUNT = 2;

    List<Sprite> remainSprites;

    bool isEnable;
    /// <summary>
    /// Turning it on restarts the page timer and stops the menu animator's playback.
    /// updateDeepTouch and onMoviePlayEnd write isEnable directly and skip both steps.
    /// </summary>
    public bool Enable
    {
        get { return isEnable; }
        set
        {
            if (value)
            {
                isEnable = true;
                currentTime = 0;
                mainMenu_fadeInAnimator.StopPlayback();
            }
            else
            {
                isEnable = false;
            }
        }
    }
    
    int currentTouchID = -1;
    void Start()
    {
        // The item callbacks are assigned, not added, so each item reports only to this
        // controller. A null array is treated as empty.
        foreach (SlideShowItem item in slideShowItems ?? new SlideShowItem[0])
        {
            item.onDeepTouch = onDeepTouch;
            item.onDeepTouchReleased = onDeepTouchReleased;
        }
        if (videoController != null)
        {
            videoController.onMoviePlay += onMoviePlay;
            videoController.onMoviePlayEnd += onMoviePlayEnd;    
            videoController.PlayMovie(VideoController.VideoMode.SlideShow);
        }

    }

    /// <summary>
    /// Unhooks the movie events when the object is destroyed, so the VideoController no longer
    /// calls into it.
    /// </summary>
    void Destroy()
    {
        if (videoController != null)
        {
            videoController.onMoviePlay -= onMoviePlay;
            videoController.onMoviePlayEnd -= onMoviePlayEnd;
        }
    }

    void OnDestroy()
    {
        Destroy();
    }
    void Update()
    {
        // A firm press is followed in every frame, also while the slides are held.
        updateDeepTouch(Time.deltaTime);

        if (!isEnable || (videoController != null && videoController.IsPlaying))
            return;

        currentTime += Time.deltaTime;

        // One page lasts timePerPage plus fadeTime; with the defaults the next slide comes every
        // 5.5 seconds.
        if (currentTime >= timePerPage + fadeTime)
        {
            currentTime = 0;
            StartCoroutine(ShowNextSlide());
        }
    }

    void updateBlurEffect(float size, float vibrancy)
    {
    }

    void updateDeepTouch(float deltaTime)
    {
        // Runs only after onDeepTouch has recorded a touch id. Otherwise no touch is followed.
        if (currentTouchID >= 0 && TouchPressureHelper.Instance.touchPressureSupported)
        {
            var isPressed = TouchPressureHelper.Instance.isPressed(currentTouchID);
            if (isPressed)
            {
                // Pressure as a share of the maximum. For example, 5 of 6.67 gives 0.75, which
                // passes 0.6 and gives a blur size of 1.5.
                float ratio = TouchPressureHelper.Instance.getPressure(currentTouchID) / TouchPressureHelper.Instance.getMaximumPossiblePressure(currentTouchID);
                if (ratio > 0.6f)
                {
                    if (!videoController.IsPlaying)
                    {
                        videoController.PlayMovie();
                    }
                    if (videoController.Mode != VideoController.VideoMode.Highlight)
                    {
                        isEnable = false;
                        videoController.Loop = true;
                        videoController.ChangeMode(VideoController.VideoMode.Highlight);
                    }

                    float blurSize = ratio * 2;
                    updateBlurEffect(blurSize, 0);
                    TouchPressureHelper.touch3DVibrate(1001);
                    videoController.mediaPlayer.SetVolume(1);
                }
            }
            else
            {
                // Once the touch lifts, the slides resume, the movie stops looping and returns to
                // the muted slide layout, and the id is cleared so pressure is no longer read.
                isEnable = true;
                videoController.Loop = false;
                videoController.ChangeMode(VideoController.VideoMode.SlideShow);

                currentTouchID = -1;
                updateBlurEffect(0, 0);
            }
        }
    }


    void onDeepTouch(SlideShowItem sender, int pointerID, float ratio)
    {
        // Presses are ignored while the slides are off, which includes the movie and Highlight.
        // The reported ratio is unused because updateDeepTouch reads the pressure itself.
        if(!this.Enable)
        {
            return;
        }
        currentTouchID = pointerID;

    }

    void onDeepTouchReleased(SlideShowItem sender, int pointerID)
    {
    }


    void onMoviePlay()
    {
    }

    void onMoviePlayEnd()
    {
        // Stops the finished movie and plays it again in SlideShow mode.
        videoController.StopMovie();
        isEnable = true;
        videoController.PlayMovie();
    }



    IEnumerator ShowNextSlide()
    {

        // With the defaults, slides change at 5.5 s and 11 s, and the third firing (16.5 s) plays
        // the movie and resets the counter.
        if (slideShowCount >= MAX_SLIDESHOW_COUNT)
        {
            videoController.PlayMovie();
            slideShowCount = 0;
            yield break;
        }

        slideShowCount++;

        if (remainSprites == null || remainSprites.Count == 0)
        {
            // The refill leaves out the slide now in front, so a new round never begins by
            // repeating it.
            remainSprites = new List<Sprite>(allSprites);
            remainSprites.Remove(foregroundImage.sprite);
        }

        int nextIndex = Random.Range(0, remainSprites.Count);
        backgroundImage.sprite = remainSprites[nextIndex];

        backgroundImage.CrossFadeAlpha(1, fadeTime, true);
        foregroundImage.CrossFadeAlpha(0, fadeTime, true);

        

        remainSprites.Remove(backgroundImage.sprite);

        // Waits out the fade before swapping, so the next call fades a fresh sprite in behind the
        // one now visible.
        yield return new WaitForSeconds(fadeTime + 0.01f);

        // Swap fore & background
        Image tmp = backgroundImage;
        backgroundImage = foregroundImage;
        foregroundImage = tmp;
    }
}
