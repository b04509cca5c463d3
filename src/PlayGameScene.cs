/*
 * Runs the menus of the gameplay scene. The pause dialog stops phoenixManager and sends its
 * buttons to the resume, exit, share, save and options handlers. Resume may first show an
 * interstitial ad, and the ad's dismissal then calls ReturnToGame. After a resume, touch controls
 * come back after a short delay: Update reapplies the state saved in touchManagerEnabled once
 * timeResumeTouchManager counts down past zero. In online multiplayer, Start creates a
 * PhoenixMultiEventHandle that receives connection and interruption events and is sent menu events
 * on pause, resume and background changes. The waiting, retry and WrongRom dialogs all share the
 * single dialogWaitingMult field.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine.SceneManagement;
using DG.Tweening;
using UnityEngine.UI;
using InControl;
using MyClasses;
using Zenject;

public class PlayGameScene : BaseGameScene
{    
    [Inject]
    public AnalyticsManager analyticsManager;

    [Inject]
    protected AdsManager _adManager;

    [Inject]
    protected WebviewManager _webviewManager;

    [Inject]
    protected GameInputController _inputController;

    [Inject]
    protected FacebookManager _facebookManager;

    /// <summary>
    /// Hidden while paused or interrupted and shown again by both return-to-game paths; it is also
    /// the target of the first tutorial step.
    /// </summary>
    public Image btnPauseImage;

    public PhoenixManager phoenixManager;

    public SceneOpener sceneOpener;

    // Dialogs
    public BaseGameDialog prefabEmail;

    public BaseGameDialog prefabDialogSaveLoad;

    public BaseGameDialog prefabDialog2Buttons;

    public BaseGameDialog prefabDialogPause;
    
	public BaseGameDialog prefabDialogSettings;

    /// <summary>
    /// Reads true when any reason to skip the resume ad holds: the ad manager's own flag, a no-ads
    /// or locally paid account for GameConfigs.indexGame, no network, an uninitialised ad manager,
    /// or an open loading dialog. The setter writes only the ad manager's flag, so after setting
    /// false the getter can still return true.
    /// </summary>
    public bool skipShowingAdOnResume
    {
        get { return _adManager.skipShowingAdOnResume || AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame) || AccountManager.Instance.IsLocalPaidUser(GameConfigs.indexGame) || !NetworkManager.Instance.IsConnect || !_adManager.IsAdsManagerInited || GameManager.mLoadingDialog != null; }
        set { _adManager.skipShowingAdOnResume = value; }
    }

    public AdsManager adsManager
    {
        get { return _adManager; }
    }

    public GameObject IgnoreDetectControllerZone;

    public GameObject fpsDebugArea;

    public Camera uiCamera; 

    /// <summary>
    /// Built on the first Options call and reused by every later settings dialog.
    /// </summary>
    private List<EnumCollection.SettingsType> enabledSettingTypeList;

    /// <summary>
    /// OnEnable runs before Start, so the game manager and the input controller already point back
    /// at this scene when Start wires up ads and layout.
    /// </summary>
    private void OnEnable()
    {
        if (PhoenixDebug.tagsList == string.Empty)
        {
            PhoenixDebug.Initialise();
        }

        skipShowingAdOnResume = false;

        gameManager.PlayGameScene = this;

        _inputController.enabled = true;

        _inputController.mPlayGameScene = this;

        // Replaces any controlLayoutManager set in the inspector with the instance
        // FindObjectOfType returns; Start and both return-to-game paths call ApplyControllerLayout
        // on it.
        controlLayoutManager = FindObjectOfType<ControlLayoutManager>();
    }

   

    public GameObject webviewFeedback;

    public GameObject webViewIconLoading;

    public RectTransform webViewRectTrans;

    public ControlLayoutManager controlLayoutManager;

    public DialogRewind dialogRewind;

    public InGameAdsFeature inGameAdsFeature;
    /// <summary>
    /// Set when the app goes to the background; it makes the next Resume try an interstitial, and
    /// both return-to-game paths clear it.
    /// </summary>
    private bool gameInterupted;
    public BaseGameDialog prefabDialogWaiting;
    /// <summary>
    /// Holds the most recent pause dialog; OnBackButtonPressed also checks isActiveAndEnabled
    /// before treating it as open.
    /// </summary>
    private DialogPause dialogPause;
    private DialogConfirmation dialogConfirmation;
    /// <summary>
    /// Shared by the waiting, retry and WrongRom methods: they reconfigure it in place when set and
    /// open a new dialog when it is null.
    /// </summary>
    private DialogWaitingMult dialogWaitingMult;
    /// <summary>
    /// Touch control state that Update reapplies when the resume countdown ends.
    /// </summary>
    private bool touchManagerEnabled;
    /// <summary>
    /// Countdown in seconds. Update only runs it down while it is positive, so -1 parks it.
    /// </summary>
    private float timeResumeTouchManager;
    /// <summary>
    /// When true, going to the background does not open the pause menu.
    /// </summary>
    public bool isInterruptedByRewardVideo;
    /// <summary>
    /// Debounce for the back button: set on each handled press and cleared 0.2 s later.
    /// </summary>
    public bool lockAllButtons;

    public void Start()
    {
        if (GameSceneComponent == null)
        {
            GameSceneComponent = new GameSceneComponent(this);
        }

		// The online handle exists only in this mode; without it every
		// SendMultiplayerOnlineEventInternal call does nothing.
		if(gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online)
        {
            RegisterMultiplayerOnlineEventHandleInternal();
        }


		// Rewind and in-game ad features are set up only outside multiplayer.
		if(!phoenixManager.IsInMultiplayerMode())
		{
            dialogRewind.Setup(_adManager, phoenixManager);
            inGameAdsFeature.Init(_adManager, phoenixManager);
            inGameAdsFeature.StartEventShowInterstitialAdsOnEndLevel();
            inGameAdsFeature.StartEventSetEasyLevelOnLaunchGame();
		}
        
        // Keeps the device screen from dimming during play.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        TouchManager.ControlsEnabled = true;

        TouchManager.Instance.enableControlsOnTouch = true;

        // Loads the pause-menu banner here; OnDestroy destroys it with the same index.
        _adManager.LoadBanner(AdsManager.NATIVE_ADS_PAUSE_MENU_INDEX);

        // These fallback lookups find children by name under webviewFeedback, so they need
        // webviewFeedback assigned.
        if (webViewRectTrans == null)
        {
            webViewRectTrans = MyUtilities.FindChildObject(webviewFeedback, "NewsWebview").GetComponent<RectTransform>();
        }

        // get ref to loading icon
        if (webViewIconLoading == null)
        {
            webViewIconLoading = MyUtilities.FindChildObject(webviewFeedback, "IconLoading");
        }

        // override the OnEnableIconLoading() action of WebviewManager to detect on/off status of loading icon
        if (_webviewManager != null)
        {
            _webviewManager.onEnableIconLoading = OnEnableIconLoading;
        }

        SetFPSIndicatorStatus(false);
        
        controlLayoutManager.ApplyControllerLayout();

        // Starts a tutorial chain: the pause button first, then OnPauseButtonTutorialComplete
        // moves on to the rewind button.
        if (TutorialFlow.Instance != null)
        {
            TutorialFlow.Instance.PlayAction(TUTORIALACTION.PAUSEBUTTON, btnPauseImage.gameObject, OnPauseButtonTutorialComplete);
        }
    }

    private void OnPauseButtonTutorialComplete()
    {
        // Highlights the first Button found under dialogRewind and passes no completion callback,
        // so the chain ends here.
        TutorialFlow.Instance.PlayAction(TUTORIALACTION.REWINDBUTTON, dialogRewind.GetComponentInChildren<Button>().gameObject, null);
    }

    void OnRewindButtonTutorialComplete()
    {
        ControlNavigationHandler.Instance.SetNewStateName(gameObject);
    }

    public override void OnBecomeForeground()
    {
        isForeground = true;
    }

    private void Update()
    {
        // Without grouping, && binds tighter than ||. Escape always triggers back, while "Cancel"
        // only counts in handheld (physical controller) input mode.
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetButtonDown("Cancel") && GameInputController.currentInputMode == GameInputController.InputMode.HANDHELD)
        {
            OnBackButtonPressed();
        }

        // Example: ReturnToGame sets 0.1. At 60 fps, about 0.0167 s per frame, it drops to zero
        // after about six frames, and then the saved control state is applied once.
        if (timeResumeTouchManager > 0)
        {
            timeResumeTouchManager -= Time.deltaTime;
            if (timeResumeTouchManager <= 0)
            {
                TouchManager.ControlsEnabled = touchManagerEnabled;
                TouchManager.Instance.enableControlsOnTouch = true;
            }
        }
    }

    /// <summary>
    /// Only one branch runs per press, in priority order: the open feedback webview hides, a
    /// forced-update dialog quits the app, a foreground scene opens the pause menu, an active pause
    /// dialog resumes, and otherwise the current dialog closes.
    /// </summary>
    public override void OnBackButtonPressed()
    {
        if (lockAllButtons)
            return;

        lockAllButtons = true;

        if(webviewFeedback != null && webviewFeedback.activeInHierarchy)
        {
            _webviewManager.Hide();
        }
        else if(dialogForceUpdateNewVersion != null)
        {
            Application.Quit();
        }
        else if(IsForeground)
        {
            OnSettingButtonClicked();
        }
        else if(dialogPause != null && dialogPause.isActiveAndEnabled)
        {
            dialogPause.OnResumeClicked();
        }
        else
        {
            CloseCurrentDialog("BUTTON_ACTION_CLOSE"); //BUTTON_ACTION_CLOSE is an arbitrary string passed to the dialog
        }

        // Releases the lock 0.2 s later, so presses inside that window are ignored.
        CallActionDelay(()=>{
            lockAllButtons = false;
        }, 0.2f);
    }

    void OnApplicationPause(bool ispause)
    {
        // Marking the interruption makes the later Resume offer an interstitial. The pause menu is
        // skipped when a reward video caused the pause.
        if (ispause == true)
        {
            gameInterupted = true;
            if (isInterruptedByRewardVideo == false)
            {
                OnSettingButtonClicked();
            }

            // Both multiplayer sends do nothing unless Start registered the online handle.
            SendMultiplayerOnlineEventInternal(MenuEvent.ON_ENTER_BACKGROUND);
            phoenixManager.OnEnterBackGround();
        }
        else
        {
            SendMultiplayerOnlineEventInternal(MenuEvent.ON_ENTER_FOREGROUND);
            phoenixManager.OnEnterForeGround();
        }
    }

    public void SetFPSIndicatorStatus(bool enabled)
    {
        if(fpsDebugArea != null)
        {
            fpsDebugArea.SetActive(enabled);
        }

        // Stores the choice under key_show_fps as 1 or 0 even when fpsDebugArea is missing; Start
        // passes false, so the indicator starts hidden on each scene load.
        PlayerPrefs.SetInt("key_show_fps", enabled ? 1 : 0);
    }

#region BUTTON CLICKED EVENT

    /// <summary>
    /// Pauses first, then opens a two-button dialog: the positive button goes to ExitToMainMenu,
    /// and the negative one goes to CloseDialog, which only resumes phoenixManager.
    /// </summary>
    public void OnBtnBackClicK()
    {
        phoenixManager.PauseGame();

        Dialog2Buttons dialog;
        dialog = (Dialog2Buttons)GameManager.DIALOG_OPENER.OpenDialog(prefabDialog2Buttons);
        dialog.positiveAction += ExitToMainMenu;
        dialog.negativeAction += CloseDialog;
    }

    /// <summary>
    /// For pausing the game
    /// </summary>
    public void OnSettingButtonClicked()
    {

        // The pause menu opens only if the game is not already paused and no tutorial step is
        // running. A scene without a TutorialFlow has no step running.
        if (!phoenixManager.IsPauseGame() && (TutorialFlow.Instance == null || TutorialFlow.Instance.CurTurorial == TUTORIALACTION.NONE))
        {
            // The current touch control state is saved so that the resume timer can restore it
            // later. It is read before the dialog opens, because opening switches the controls off.
            touchManagerEnabled = TouchManager.ControlsEnabled;
            dialogPause = (DialogPause)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogPause);
            if (dialogPause != null)
            {
                // Cancels any resume countdown still running, so Update cannot re-enable controls
                // while the menu is up.
                timeResumeTouchManager = -1;
                btnPauseImage.gameObject.SetActive(false);
                // Pausing and all callbacks are wired only when the dialog actually opened. If
                // OpenDialog returned null, the game keeps running with its pause button shown.
                phoenixManager.PauseGame();
                // Mutes music while paused; ReturnToGame sets it back to 1.
                SetMusicVolume(0);
                dialogPause.CanBeClosedIndirectly = false;
                // Rewards are offered only outside a match, by a game whose ad behaviour has reward buttons.
                dialogPause.btnRewards.SetActive(!phoenixManager.IsInMultiplayerMode() && inGameAdsFeature.GetConfigButtons() != string.Empty);
                // Both the dialog's close action and its resume button lead to Resume.
                dialogPause.onClosePopDialogAction += Resume;
                dialogPause.onResumeButtonClicked += Resume;
                dialogPause.onMainButtonClicked += ExitToMainMenu;
                dialogPause.onShareButtonClicked += ShareFB;
                dialogPause.onSaveButtonClicked += Save;
                dialogPause.onOptionsButtonClicked += Options;

                phoenixManager.PauseGame();
                dialogRewind.SetCooldownCircleVisibility(false);

                // Lets the online handle tell the session that the pause menu is open.
                SendMultiplayerOnlineEventInternal(MenuEvent.ON_ENTER_PAUSE_MENU);
            }
        }

    }

    /// <summary>
    /// Pauses and hides the pause button like the pause menu does, but opens no dialog and sends no
    /// multiplayer event. Nothing here starts the resume countdown; a later ReturnToGame does that.
    /// </summary>
    public void InterruptGame()
    {
        if (!phoenixManager.IsPauseGame())
        {
            phoenixManager.PauseGame();
            touchManagerEnabled = TouchManager.ControlsEnabled;
            timeResumeTouchManager = -1;
            btnPauseImage.gameObject.SetActive(false);
            phoenixManager.PauseGame();
        }
    }

    public void Save(GameObject sender = null)
    {
    }

    /// <summary>
    /// Open settings dialog
    /// </summary>
    public void Options(GameObject sender = null)
    {
        // Nothing happens if the settings dialog fails to open. Its invite button is routed to
        // Invite_Social.
        DialogSettings dialogOption = (DialogSettings)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogSettings);
        if (dialogOption != null)
        {
            var title = MyLocalizationManager.LoadKey("_OPTIONS_TITLE");

            if(enabledSettingTypeList == null)
            {
                enabledSettingTypeList = new List<EnumCollection.SettingsType>();
                enabledSettingTypeList.Add(EnumCollection.SettingsType.GameCenter);
                enabledSettingTypeList.Add(EnumCollection.SettingsType.GooglePlus);
                enabledSettingTypeList.Add(EnumCollection.SettingsType.Invite);
                enabledSettingTypeList.Add(EnumCollection.SettingsType.Music);
                enabledSettingTypeList.Add(EnumCollection.SettingsType.RestorePurchases);
                enabledSettingTypeList.Add(EnumCollection.SettingsType.ControlSettings);
            }

            dialogOption.Preconfigure(this, null, title, enabledSettingTypeList);

            dialogOption.onBtnFBInvitedClicked = Invite_Social;
        }
        
    }

    /// <summary>
    /// Resume the game from Options when paused.
    /// </summary>
    public void Resume(GameObject sender = null)
    {
        // Sent before the ad decision, so the session learns of the exit even while an
        // interstitial is still pending.
        SendMultiplayerOnlineEventInternal(MenuEvent.ON_EXIT_PAUSE_MENU);

        // After a background interruption, and unless any skip reason holds, control passes to the
        // ad manager: ReturnToGame runs when the interstitial is dismissed.
        if (gameInterupted == true && !skipShowingAdOnResume)
        {
            _adManager.onActionInterstitialDismissedEvent = ReturnToGame;

            if (_adManager.IsInterstitialLoaded)
            {
                _adManager.ShowInterstitial(null);
            }
            else
            {
                PhoenixDebug.Log("ADS", "PlayGameScene INTERSTITIAL NOT LOADED, START CALLING IN FOREGROUND");
                // With no interstitial ready, a load is requested; ReturnToGame then waits on the
                // ad manager's dismissed callback.
                _adManager.LoadInterstitial(true, true);
            }
        }
        else
        {
            ReturnToGame(string.Empty);
        }
    }

    bool SkipAdOnResume()
    {
        bool result = false;

        result = !NetworkManager.Instance.IsConnect 
            || AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame) 
            || AccountManager.Instance.IsLocalPaidUser(GameConfigs.indexGame) 
            || GameManager.mLoadingDialog != null
            || skipShowingAdOnResume
            || !_adManager.IsAdsManagerInited;

        return result;
    }

    public void ReturnToGame(string data = "")
    {
        // Clearing the callback stops a later interstitial dismissal from running this resume a
        // second time.
        _adManager.onActionInterstitialDismissedEvent = null;
        phoenixManager.ResumeGame();
        SetMusicVolume(1);
        btnPauseImage.gameObject.SetActive(true);
        // Starts the 0.1 s countdown; Update then reapplies the touch state saved when the game
        // paused.
        timeResumeTouchManager = 0.1f;

        _inputController.isEnableUpdate = true;

        controlLayoutManager.ApplyControllerLayout();

        // Resetting both flags means the next pause starts with no pending interruption and no ad
        // skip.
        gameInterupted = false;

        skipShowingAdOnResume = false;

        dialogRewind.SetCooldownCircleVisibility(true);
    }

    /// <summary>
    /// Does the same UI, layout and flag reset as ReturnToGame, but leaves phoenixManager's pause
    /// state and the music volume untouched, and shows the cooldown circle only outside
    /// multiplayer.
    /// </summary>
    public void ReturnToGameOnRewind(string data = "")
    {
        btnPauseImage.gameObject.SetActive(true);
        timeResumeTouchManager = 0.1f;

        _inputController.isEnableUpdate = true;

        controlLayoutManager.ApplyControllerLayout();

        _adManager.onActionInterstitialDismissedEvent = null;
        skipShowingAdOnResume = false;
        gameInterupted = false;

        if(!phoenixManager.IsInMultiplayerMode())
        {
            dialogRewind.SetCooldownCircleVisibility(true);
        }
    }

    /// <summary>
    /// Exit to main menu
    /// </summary>
    public void ExitToMainMenu(string data)
    {
        // In multiplayer the dialog offers quit or cancel, and quit runs OnQuitMultiplayer. In
        // single player it offers save or quit, handled by _OnClickSave and _OnClickQuit. The data
        // argument is not read.
        if (phoenixManager.IsInMultiplayerMode())
        {
            var title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_EXIT_TO_MAIN_MENU");
            var contents = MyLocalizationManager.LoadKey("_DIALOG_MULTI_CONTENT_EXIT_TO_MAIN_MENU");
            var btn_yes = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_QUIT");
            var btn_no = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");

            gameManager.CreateYesNoDialog(string.Empty, title, contents, btn_yes, btn_no, OnQuitMultiplayer, null, true, true, null);
        }
        else
        {
            var title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_EXIT_TO_MAIN_MENU");
            var contents = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_EXIT_TO_MAIN_MENU");
            var btn_yes = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_SAVE_GAME");
            var btn_no = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_QUIT");

            gameManager.CreateYesNoDialog(string.Empty, title, contents, btn_yes, btn_no, _OnClickSave, _OnClickQuit, true, true, null);
        }
    }

    private void _OnClickQuit(string msg)
    {
        if(dialogPause != null)
        {
            // Turns off ads on the pause dialog before the scene changes to MainMenu.
            dialogPause.AllowShowAds = false;
        }
        sceneOpener.OpenScene("MainMenu");
    }

    private void _OnClickSave(string msg)
    {
        saveAndGoMainMenuWhenCompleted();
    }

    public void ShareFB(GameObject sender = null)
    {
        // Setting the skip flag keeps the next Resume from showing an interstitial after the share
        // flow.
        skipShowingAdOnResume = true;

        if (_facebookManager == null)
        {
            // Falls back to the FacebookManager on the "GameCore(Clone)" object when injection
            // left the field null.
            _facebookManager = GameObject.Find("GameCore(Clone)").GetComponent<FacebookManager>();
        }

        // The manager's tempData receives the raw image data from phoenixManager before OnShare
        // runs.
        _facebookManager.tempData = phoenixManager.GetRawImgData();
        _facebookManager.OnShare();
    }

    public void Invite_Social(GameObject sender = null)
    {
        // Same ad skip and fallback lookup as ShareFB, but nothing is handed over before OnInvite.
        skipShowingAdOnResume = true;

        if (_facebookManager == null)
        {
            _facebookManager = GameObject.Find("GameCore(Clone)").GetComponent<FacebookManager>();
        }

        _facebookManager.OnInvite();
    }

#endregion

#region SAVING RELATED METHODS
  
    public void SaveAndCloseWhenCompleted()
    {       
        // Opens the save dialog in "save" mode. Completion goes to onSaveCompleted, which shows a
        // result and stays in the scene; a cancelled loading ad leads to the rate-us check.
        DialogSaveLoad dialog = (DialogSaveLoad)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogSaveLoad, "save");
        dialog.onLoadingAdCanceled = OnLoadingAdCanceled;
        dialog.onSaveCompleted = onSaveCompleted;
    }

    void saveAndGoMainMenuWhenCompleted()
    {
        // Opens the same save dialog, but completion goes straight to the main menu and the save
        // result is not read.
        DialogSaveLoad dialog = (DialogSaveLoad)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogSaveLoad, "save");
        dialog.onLoadingAdCanceled = OnLoadingAdCanceled;
        dialog.onSaveCompleted = OnSaveCompletedAndGoMainMenu;
    }
#endregion

    public void CloseDialog(string data)
    {       
        // Only resumes phoenixManager; it does not restore the pause button, the controls or the
        // music the way ReturnToGame does.
        phoenixManager.ResumeGame();
    }

    public void OnBtnEmailClicked()
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabEmail);
    }

    public int GetGenesisHighScore()
    {
        return phoenixManager.GetLocalGenesisHighScore();
    }

    public void CloseAllDialog()
    {

        // When paused, closes the pause dialog and resumes. Any waiting dialog is then finished
        // and its reference cleared, so the next Show method opens a fresh one.
        if (phoenixManager.IsPauseGame())
        {
            if (dialogPause != null)
                dialogPause.CloseDialog();
            phoenixManager.ResumeGame();
        }

        if (dialogWaitingMult != null)
        {
            dialogWaitingMult.FinishWaiting();
            dialogWaitingMult = null;
        }
    }

    public void ShowWaitingDialog(string customdata, Action<string> func = null, bool enabletimeout = false, int timeoutinsec = 0)
    {

        // An open pause menu is cleared through its own resume handler before the waiting dialog
        // opens.
        if (phoenixManager.IsPauseGame())
        {
            if (dialogPause != null)
                dialogPause.OnResumeClicked();
        }

        touchManagerEnabled = TouchManager.ControlsEnabled;

        // Example: enabletimeout false and timeoutinsec 0 produce
        // {"state":"Pause","enabletimeout":"False","timeout":0}, because bool.ToString yields
        // "False".
        String rawvalue = "{\"state\":\"Pause\",\"enabletimeout\":\"" + enabletimeout.ToString() + "\",\"timeout\":" + timeoutinsec + "}";
        dialogWaitingMult = (DialogWaitingMult)this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogWaiting, rawvalue);
        if (dialogWaitingMult != null)
        {
            phoenixManager.PauseGame();
            // The quit action defaults to OnQuitMultiplayer when no callback is given.
            if (func == null)
                dialogWaitingMult.OnQuitClickCB = this.OnQuitMultiplayer;
            else
                dialogWaitingMult.OnQuitClickCB = func;
        }
        else
        {
            // If the dialog failed to open, the call is retried 0.5 s later with the same
            // arguments, and this repeats until a dialog opens.
            CallActionDelay(()=>{
                RetryShowWaitingDialog(customdata, func, enabletimeout, timeoutinsec);
            }, 0.5f);
        }
    }

    void RetryShowWaitingDialog(string customdata, Action<string> func = null, bool enabletimeout = false, int timeoutinsec = 0)
    {
        ShowWaitingDialog(customdata, func, enabletimeout, timeoutinsec);
    }

    public void ShowWaitingDialogWithCode(string customdata, Action<string> func = null, bool encode = true, bool enabletimeout = true, int timeoutinsec = 0)
    {
        if (phoenixManager.IsPauseGame())
        {
            // Clearing the saved state first means that any resume countdown started by the pause
            // menu restores controls as disabled.
            touchManagerEnabled = false;
            if (dialogPause != null)
                dialogPause.OnResumeClicked();
        }
        // An existing waiting dialog is switched to the waiting state in place; a new one is
        // opened only when none exists.
        if (dialogWaitingMult)
        {
            dialogWaitingMult.ChangetoWaitingDialog(customdata, encode, enabletimeout, timeoutinsec);
            if (func == null)
                dialogWaitingMult.OnQuitServerClickCB = this.OnQuitMultiplayer;
            else
                dialogWaitingMult.OnQuitServerClickCB = func;
        }
        else
        {
            // Example: customdata "ABC", encode true, enabletimeout true and timeout 30 produce
            // {"state":"Waiting","room-code":"ABC","encode":"True","enabletimeout":"True","timeout":30}.
            string rawvalue = "{\"state\":\"Waiting\",\"room-code\":\"" + customdata + "\",\"encode\":\"" + encode.ToString() + "\",\"enabletimeout\":\"" + enabletimeout.ToString() + "\",\"timeout\":" + timeoutinsec + "}";
            dialogWaitingMult = (DialogWaitingMult)this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogWaiting, rawvalue);
            if (dialogWaitingMult != null)
            {
                phoenixManager.PauseGame();
                if (func == null)
                    dialogWaitingMult.OnQuitServerClickCB = this.OnQuitMultiplayer;
                else
                    dialogWaitingMult.OnQuitServerClickCB = func;
            }
        }
    }

    public void ShowWaitingDialogWithRetry(string customdata, Action<string> funcQuit = null, Action<string> funcRetry = null)
    {
        if (phoenixManager.IsPauseGame())
        {
            touchManagerEnabled = false;
            if (dialogPause != null)
                dialogPause.OnResumeClicked();
        }
        // An existing dialog switches to INTERRUPT with ClientReconnect and OnQuitMultiplayer as
        // its callbacks, ignoring funcRetry and funcQuit; only a newly opened dialog uses the
        // supplied callbacks.
        if (dialogWaitingMult)
        {
            dialogWaitingMult.CurrentStateDialog = DIALOGWAITINSTATE.INTERRUPT;
            dialogWaitingMult.OnRetryClickCB = ClientReconnect;
            dialogWaitingMult.OnQuitServerClickCB = OnQuitMultiplayer;
        }
        else
        {
            string rawvalue = "{\"state\":\"Interrupt\"}";
            dialogWaitingMult = (DialogWaitingMult)this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogWaiting, rawvalue);
            if (dialogWaitingMult != null)
            {
                phoenixManager.PauseGame();
                if (funcRetry == null)
                    dialogWaitingMult.OnRetryClickCB = ClientReconnect;
                else
                    dialogWaitingMult.OnRetryClickCB = funcRetry;

                if (funcQuit == null)
                    dialogWaitingMult.OnQuitServerClickCB = OnQuitMultiplayer;
                else
                    dialogWaitingMult.OnQuitServerClickCB = funcQuit;
            }
        }
    }

    public void ShowWrongRomNameDialog(string customdata)
    {
        if (phoenixManager.IsPauseGame())
        {
            touchManagerEnabled = false;
            if (dialogPause != null)
                dialogPause.OnResumeClicked();
        }
        // Either switches the existing dialog to WRONGROM or opens one in the WrongRom state.
        // customdata is not read, and retries pass an empty string.
        if (dialogWaitingMult)
        {
            dialogWaitingMult.CurrentStateDialog = DIALOGWAITINSTATE.WRONGROM;
            dialogWaitingMult.OnQuitClickCB = OnQuitMultiplayer;
        }
        else
        {
            string rawvalue = "{\"state\":\"WrongRom\"}";
            dialogWaitingMult = (DialogWaitingMult)this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogWaiting, rawvalue);
            if (dialogWaitingMult != null)
            {
                phoenixManager.PauseGame();
                dialogWaitingMult.OnQuitClickCB = OnQuitMultiplayer;
            }
            else
            {
                // Retries every 0.5 s until the dialog opens, as ShowWaitingDialog does.
                CallActionDelay(()=>{
                    RetryShowWrongRomNameDialog();
                }, 0.5f);
            }
        }
    }

    void RetryShowWrongRomNameDialog()
    {
        ShowWrongRomNameDialog(string.Empty);
    }

    public void CloseWaitingDialog(string customdata)
    {
        // Acts only when a waiting dialog is open, and ends with the full ReturnToGame resume.
        if (dialogWaitingMult != null)
        {
            dialogWaitingMult.FinishWaiting();
            dialogWaitingMult = null;
            timeResumeTouchManager = 0.1f;
            // Overrides the state saved before the dialog opened, so the countdown turns controls
            // back on.
            touchManagerEnabled = true;
        
            _inputController.isEnableUpdate = true;

            controlLayoutManager.ApplyControllerLayout();

            ReturnToGame(string.Empty);
        }
    }

    void OnQuitMultiplayer(string data = null)
    {
        // Local multiplayer sends a quit message through phoenixManager; any other mode sends
        // ON_BACK_TO_MAINMENU, which does nothing without an online handle.
        if (gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local)
        {
            phoenixManager.SendQuitMessage();
        }else
        {
            SendMultiplayerOnlineEventInternal(MenuEvent.ON_BACK_TO_MAINMENU);
        }

        if (dialogPause != null)
        {
            dialogPause.AllowShowAds = false;
        }

        sceneOpener.OpenScene("MainMenu");
    }

    void ClientReconnect(string data = null)
    {
        phoenixManager.ClientReconnect();
    }

    void OpenFeedbackDialog(string data = null)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            // The no-internet dialog's retry action calls this method again.
            gameManager.CreateNoInternetDialog(string.Empty, OpenFeedbackDialog, null, true);
        }
        else
        {
            // Moving the webview to the last sibling draws it above the rest of the UI.
            // OnCloseFeedbackDialog undoes the display when the webview closes.
            webviewFeedback.transform.SetAsLastSibling();
            webviewFeedback.SetActive(true);
            _webviewManager.Show(_webviewManager.LinkContact, webViewRectTrans, true, false, false, OnCloseFeedbackDialog, uiCamera);
            if (dialogPause != null)
            {
                dialogPause.AllowShowAds = false;
            }

            OnEnableIconLoading(true);
        }

        // The open sound plays in both branches, including the no-internet case.
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    private void OnCloseFeedbackDialog()
    {
        // Reverses OpenFeedbackDialog: hides the webview and the loading icon, plays the close
        // sound, and lets the pause dialog show ads again.
        if (webviewFeedback != null)
        {
            webviewFeedback.SetActive(false);
        }

        OnEnableIconLoading(false);

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CLOSE);
        }

        if (dialogPause != null)
        {
            dialogPause.AllowShowAds = true;
        }
    }

    void OnSaveCompletedAndGoMainMenu(string data = null)
    {
        if(dialogPause != null)
        {
            // Turns off ads on the pause dialog before leaving for MainMenu, as _OnClickQuit does.
            dialogPause.AllowShowAds = false;
        }

        sceneOpener.OpenScene("MainMenu");
    }

    void onSaveCompleted(string data = null)
    {
        // Closes the save dialog and all loading dialogs before the result is shown.
        sceneController.CurrentGameScene.CloseCurrentDialog(string.Empty);
        GameManager.CloseAllLoadingDialogs("onSaveCompleted");
        PhoenixDebug.LogError("SAVELOAD", "SAVE COMEPLETED - DATA = " + data);

        // Compared case-insensitively: "true" shows a success confirmation whose close runs the
        // rate-us check, "false" shows an error, and any other value shows nothing.
        if (data.ToLower() == "true")
        {
            PhoenixDebug.LogError("SAVELOAD", "SAVE SUCCESS");
            dialogConfirmation = gameManager.CreateConfirmationDialog(string.Empty,
                MyLocalizationManager.LoadKey("_SAVE_COMPLETE"),
                MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SIGNED_IN_SUCCESS"),
                CheckAndShowRateUsDialog);
            dialogConfirmation.ClosePreviousDialogs = true;
        }
        else if (data.ToLower() == "false")
        {
            PhoenixDebug.LogError("SAVELOAD", "SAVE FAILED");
            dialogConfirmation = gameManager.CreateConfirmationDialog(string.Empty,
                MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_ERROR"),
                MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_SYNCING_ERROR") ,
                null);
        }

        // Set after every result, so the next Resume skips the interstitial.
        skipShowingAdOnResume = true;
    }

    void OnLoadingAdCanceled(string data = null)
    {
        // Clears the loading dialogs left by the cancelled ad, then offers the rate-us dialog.
        GameManager.CloseAllLoadingDialogs("OnLoadingAdCanceled");
        CheckAndShowRateUsDialog();
    }

    void OnButtonSaveCompletePressed(string data = null)
    {
        CloseAllDialog(dialogConfirmation, string.Empty);
        CheckAndShowRateUsDialog();
    }

    void CheckAndShowRateUsDialog(string data = null)
    {
        PhoenixDebug.Log("SAVELOAD", "CheckAndShowRateUsDialog");
        // The rate-us dialog appears only when the game manager allows the CloudSave placement.
        // Its actions are gameManager.OpenAppStore_Review and OpenFeedbackDialog.
        if (gameManager.ShouldShowRateUsDialog(GameManager.RateUsPlacement.CloudSave))
        {
            Dialog2Buttons dialog = gameManager.CreateRateUsDialog(gameManager.OpenAppStore_Review, OpenFeedbackDialog, null);
            dialog.forceCloseAllDialogsWhenClose = false;
        }
    }

    //CALL BACK EVENT FOR WEBVIEW
  
    private void OnEnableIconLoading(bool status)
    {
        // Start also installs this as WebviewManager.onEnableIconLoading, so the webview and this
        // scene's feedback methods toggle the same icon.
        webViewIconLoading.SetActive(status);
    }

    private void OnDisable()
    {
        // Resets the GameSave cheat flag and clears the ad manager's banner-loaded callback when
        // the scene is disabled.
        GameSave.Instance.CheatEnabled = false;

         _adManager.onActionBannerLoadedEvent = null;
    }

    private void OnDestroy()
    {
        // Switches touch controls off and removes the online listeners before the pause-menu
        // banner loaded in Start is destroyed.
        touchManagerEnabled = false;
        TouchManager.ControlsEnabled = false;

        UnRegisterMultiplayerOnlineEventHandleInternal();
		_adManager.DestroyBanner(AdsManager.NATIVE_ADS_PAUSE_MENU_INDEX);
    }
    //==========multiplayer online================
    PhoenixMultiEventHandle phoenixMultiEventHandle;
    void RegisterMultiplayerOnlineEventHandleInternal()
    {
        // The handle receives connection events through one handler and player pause, resume and
        // leave events through the other. Its being non-null is what
        // SendMultiplayerOnlineEventInternal and the unregister step check.
        phoenixMultiEventHandle = new PhoenixMultiEventHandle(MultiplayerManager.Instance);
        MultiplayerManager.Instance.addListeners(phoenixMultiEventHandle.OnMultiConnectionEvent,
                                        MultiEvent.CONNECTING,
                                        MultiEvent.CONNECTION_SUCCESS,
                                        MultiEvent.CONNECTION_FAILED,
                                        MultiEvent.CONNECTION_LOST,
                                        MultiEvent.LOGIN_FAILED,
                                        MultiEvent.STATUS_CHANGED
                                        );
        MultiplayerManager.Instance.addListeners(phoenixMultiEventHandle.OnMultiInterruptionEvent,
                                        MultiEvent.PLAYER_PAUSED,
                                        MultiEvent.PLAYER_RESUMED,
                                        MultiEvent.PLAYER_LEAVE
                                        );
    }
    void UnRegisterMultiplayerOnlineEventHandleInternal()
    {
        // Does nothing when no handle was registered, as in modes other than online multiplayer.
        if (phoenixMultiEventHandle != null)
        {
            MultiplayerManager.Instance.removeListener(phoenixMultiEventHandle.OnMultiConnectionEvent);
            MultiplayerManager.Instance.removeListener(phoenixMultiEventHandle.OnMultiInterruptionEvent);
            phoenixMultiEventHandle = null;
        }
    }
    void SendMultiplayerOnlineEventInternal(MenuEvent menuEvent)
    {
        // Menu events are forwarded only while the online handle exists; in other modes they are
        // dropped.
        if (phoenixMultiEventHandle != null)
            phoenixMultiEventHandle.SendRequest(menuEvent);
    }
}
