using UnityEngine;

/// <summary>
/// Each public method passes a clip from this component's fields to mainMenu.PlaySfx or switches on
/// slideShow. It does nothing when that target reference is unassigned.
/// </summary>
public class MainMenuAnimator : MonoBehaviour {
    public AudioClip flySfx;
    public AudioClip stMapSfx;
    public AudioClip hoodUpSfx;
    public AudioClip backgroundMusic;
    public MainMenuScene mainMenu;
    public SlideShowController slideShow;

    public void PlayFlySfx() {
        if (mainMenu != null) {
            mainMenu.PlaySfx(flySfx);
        }
    }

    public void PlayStMapSfx() {
        if (mainMenu != null) {
            mainMenu.PlaySfx(stMapSfx);
        }
    }

    public void PlayHoodUpSfx() {
        if (mainMenu != null) {
            mainMenu.PlaySfx(hoodUpSfx);
        }
    }

    public void PlayMusic() {
    }

    /// <summary>
    /// Only ever sets Enable to true. Nothing in this class turns the slide show back off.
    /// </summary>
    public void EnableSlideShow() {
        if (slideShow != null) {
            slideShow.Enable = true;
        }
    }
}
