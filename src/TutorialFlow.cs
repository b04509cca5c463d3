/*
 * Overlay tutorial that survives scene loads and shows each tutorial step at most once. Step
 * completion flags live in PlayerPrefs, one per TUTORIALACTION index. LoadConfig loads them at
 * start and turns the object off once every step is done. PlayAction starts the Action coroutine
 * for a step that is not done yet: it shows the text, highlights the target with particles and a
 * sorting Canvas, and pauses the game, controls or ads depending on the step. After a short delay,
 * tapping the overlay calls EndAction, which undoes those changes, saves the flag and runs the
 * caller's callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using InControl;
using MyClasses;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Basic Tutorial flow put over a canvas
/// </summary>
public class TutorialFlow : MonoBehaviour {
    /// <summary>
    /// Scene references set in the Inspector. ParticleSystemTutorial is the template copied onto
    /// each highlighted target.
    /// </summary>
    public GameObject imgBackground;
    public Text txtDisplay;
    public Button btnOverlay;
    public Canvas canvas;
    public ParticleSystem ParticleSystemTutorial;
    /// <summary>
    /// Highlight particle and added Canvas of the step being shown. EndAction destroys both.
    /// </summary>
    private ParticleSystem psComponent;
    private Canvas cvComponent;
    private PhoenixManager _phoenixManager;
    [Inject]
    private AdsManager _adManager;
    GameObject m_Buttons;
       

    TUTORIALACTION _curTutorial = TUTORIALACTION.NONE;
    public TUTORIALACTION CurTurorial {
        get { return _curTutorial; }
        set { _curTutorial = value; }
    }

    /// <summary>
    /// PlayerPrefs key prefix. Step index 3 is stored under "TUTORIAL_STEP_3".
    /// </summary>
    const string TutorialPrefStruct = "TUTORIAL_STEP_";
    /// <summary>
    /// Localization key prefix combined with the enum name, for example
    /// "_TUTORIAL_STATE_REWINDBUTTON".
    /// </summary>
    const string TutorialStringConentStruct = "_TUTORIAL_STATE_";

    private static TutorialFlow instance;
    /// <summary>
    /// One entry per TUTORIALACTION below MAX. 1 means the step is done or already started.
    /// </summary>
    int[] listAction;
    /// <summary>
    /// Callback of the step being shown. EndAction invokes it after cleanup.
    /// </summary>
    Action cbWhenDone;

    public static TutorialFlow Instance {
        get { return instance; }
    }

    private void Awake() {
        // Kept alive across scene loads, which is why OnChangeCamera rebinds the canvas camera.
        DontDestroyOnLoad(gameObject);
        instance = this;
    }

    void Start() {
        // Runs on every later scene load, so the overlay canvas follows each new main camera.
        SceneManager.sceneLoaded += OnChangeCamera;
        LoadConfig();
    }

    private void OnChangeCamera(Scene scene, LoadSceneMode loadscenemode) {
        canvas.worldCamera = Camera.main;
    }

    void LoadConfig() {
        PhoenixDebug.Log("Tutorial LoadConfig length " + (int)TUTORIALACTION.MAX);
        listAction = new int[(int)TUTORIALACTION.MAX];
        for (int i = 0; i < (int)TUTORIALACTION.MAX; i++) {
            listAction[i] = PlayerPrefs.GetInt(TutorialPrefStruct + i.ToString(), 0);
        }
        //force to disable the pause button reference when first create game
        listAction[(int)TUTORIALACTION.PAUSEBUTTON] = 1;
        PlayerPrefs.SetInt(TutorialPrefStruct + ((int)TUTORIALACTION.PAUSEBUTTON).ToString(), listAction[(int)TUTORIALACTION.PAUSEBUTTON]);
        for (int i = 0; i < (int)TUTORIALACTION.MAX; i++) {
            if (listAction[i] == 0) {
                // Stops at the first unfinished step, leaving the tutorial active.
                return;
            }
        }
        // Reached only when every step is done.
        gameObject.SetActive(false);
    }

    public void PlayAction(TUTORIALACTION action, GameObject objAction, Action cb = null) {
        // When the tutorial is off, the caller's callback runs at once.
        if (!gameObject.activeSelf && cb != null) {
            cb();
            return;
        }

        if (listAction[(int)action] == 0) {
            // Marked done in memory immediately, so repeated calls cannot start the step twice.
            // The flag is saved only in EndAction, so a step left unfinished plays again next
            // launch.
            listAction[(int)action] = 1;
            StartCoroutine(Action(action, objAction, cb));
        }
        else {
            if (cb != null) {
                cb();
            }
        }
    }

    void EndAction(TUTORIALACTION action) {
        PhoenixDebug.Log("Tutorial Action Stop " + action.ToString());

        txtDisplay.text = string.Empty;
        btnOverlay.onClick.RemoveAllListeners();
        txtDisplay.gameObject.SetActive(false);
        btnOverlay.gameObject.SetActive(false);
        imgBackground.gameObject.SetActive(false);
        Destroy(psComponent.gameObject);
        Destroy(cvComponent);
        CurTurorial = TUTORIALACTION.NONE;

        // Saves the completion flag only now that the overlay has been tapped.
        PlayerPrefs.SetInt(TutorialPrefStruct + ((int)action).ToString(), listAction[(int)action]);
        switch (action) {
            case TUTORIALACTION.REWINDBUTTON:
                if (_phoenixManager != null) {
                    // Touch controls come back and the game resumes at the end of the frame. This
                    // undoes what Action did for the rewind step.
                    CallAfterFrame(() => {
                        TouchManager.ControlsEnabled = true;
                        TouchManager.Instance.enableControlsOnTouch = true;
                        _phoenixManager.ResumeGame();
                    });
                }
                break;
			case TUTORIALACTION.PAUSEBUTTON:
				break;
            case TUTORIALACTION.OPTIONBUTTON:
            case TUTORIALACTION.REWARDSBUTTON:
                // Undoes the ad block that Action set for these steps.
                _adManager.IsAllowShowAds = true;
                break;

        }

        if (cbWhenDone != null) {
            cbWhenDone();
        }
    }

    IEnumerator Action(TUTORIALACTION action, GameObject objAction, Action cb = null) {
        cbWhenDone = cb;
        // Clears old listeners, so the overlay cannot be dismissed until the new one is added
        // after the delay.
        btnOverlay.onClick.RemoveAllListeners();
        PhoenixDebug.Log("Tutorial Action Start " + action.ToString());

        txtDisplay.text = MyLocalizationManager.LoadKey(TutorialStringConentStruct + action.ToString());
        txtDisplay.gameObject.SetActive(true);
        imgBackground.gameObject.SetActive(true);

        // The particle highlight is placed as the first child. The added Canvas, with override
        // sorting and order 5, lifts the target's drawing. EndAction destroys both: the particle
        // object itself, and only the Canvas component of objAction.
        psComponent = Instantiate(ParticleSystemTutorial, objAction.transform);
        psComponent.transform.SetAsFirstSibling();
        cvComponent = objAction.AddComponent<Canvas>();
        cvComponent.overrideSorting = true;
        cvComponent.sortingOrder = 5;

        btnOverlay.gameObject.SetActive(true);

        CurTurorial = action;
        // Hands control navigation to this object while the step is shown.
        ControlNavigationHandler.Instance.SetNewStateName(gameObject);

        switch (action) {
            case TUTORIALACTION.REWINDBUTTON:
                // Blocks touch input while the rewind step is shown. EndAction turns it back on.
                TouchManager.ControlsEnabled = false;
                TouchManager.Instance.enableControlsOnTouch = false;
                if (_phoenixManager == null) {
                    _phoenixManager = FindObjectOfType<PlayGameScene>().phoenixManager;
                }
                break;
            case TUTORIALACTION.PAUSEBUTTON:
                if (_phoenixManager == null) {
                    _phoenixManager = FindObjectOfType<PlayGameScene>().phoenixManager;
                }
                if (_phoenixManager != null) {
                    CallAfterFrame(() => {
                        TouchManager.ControlsEnabled = false;
                        TouchManager.Instance.enableControlsOnTouch = false;
                        // Pausing is deferred to the end of the frame through CallAfterFrame.
                        _phoenixManager.PauseGame();
                    });
                }
                break;
            case TUTORIALACTION.OPTIONBUTTON:
            case TUTORIALACTION.REWARDSBUTTON:
                if (_adManager == null) {
                    GameObject gamecore = GameObject.Find("GameCore(Clone)");
                    _adManager = gamecore.GetComponent<AdsManager>();
                }
                if (_adManager != null) {
                    _adManager.IsAllowShowAds = false;
                }

                if (_phoenixManager == null) {
                    _phoenixManager = FindObjectOfType<PlayGameScene>().phoenixManager;
                }
				ParticleSystem.MainModule mainModule = psComponent.main;
				// These steps use a larger particle start size of 8.
				mainModule.startSize = new ParticleSystem.MinMaxCurve(8f);
                break;
        }
        // The overlay ignores taps for 2 seconds on the pause step and 1 second on the others.
        yield return new WaitForSeconds(action == TUTORIALACTION.PAUSEBUTTON ? 2.0f : 1f);
        btnOverlay.onClick.AddListener(() => {
            EndAction(action);
        });
        yield return 0;
    }

    /// <summary>
    /// Runs cb after the current frame has finished rendering.
    /// </summary>
    void CallAfterFrame(Action cb) {
        StartCoroutine(RunAtEndOfFrame(cb));
    }

    IEnumerator RunAtEndOfFrame(Action cb) {
        yield return new WaitForEndOfFrame();
        cb();
    }
}
