/*
 * Runs the in-game pause menu: main menu, save, resume, share, options and rewards buttons, a
 * native banner ad, and, in online multiplayer, a countdown of seconds left to wait. Most buttons
 * hand off to delegate fields set by other code, and isLock drops repeated save, resume and close
 * taps until a delayed action clears it. The banner appears shortly after each enable, or after
 * the tutorial steps when a tutorial runs, is reloaded about every ten seconds while shown, and is
 * hidden on disable. Saving first waits for AccountManager's save sync, then retries or falls back
 * to the save dialog.
 */
using ICSharpCode.SharpZipLib.Zip;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

public class DialogPause : BaseGameDialog
{
    [Inject]
    AnalyticsManager _analyticsManager;

    [Inject]
    public AdsManager _adManager;

    [Inject]
    public GameManager _gameManager;

    /// <summary>
    /// Not injected; Awake takes it from the PlayGameScene found in the scene.
    /// </summary>
    public PhoenixManager _phoenixManager;

    public delegate void OnMainButtonClicked(GameObject sender);
    /// <summary>
    /// A plain Action&lt;string&gt;; OnMainClicked passes it "MainMenu".
    /// </summary>
    public System.Action<string> onMainButtonClicked;

    public delegate void OnSaveButtonClicked(GameObject sender);
    public OnSaveButtonClicked onSaveButtonClicked;

    public delegate void OnResumeButtonClicked(GameObject sender);
    public OnResumeButtonClicked onResumeButtonClicked;

    public delegate void OnShareButtonClicked(GameObject sender);
    public OnShareButtonClicked onShareButtonClicked;

    public delegate void OnOptionsButtonClicked(GameObject sender);
    public OnOptionsButtonClicked onOptionsButtonClicked;

    public DialogSaveLoad prefabDialogSave;
    public DialogRewards prefabDialogRewards;

    /// <summary>
    /// True from ShowNativeBanner until HideNativeBanner; the refresh coroutine waits on it and the
    /// close paths test it before hiding.
    /// </summary>
    public bool isShowingNativeBanner = false;

    GameObject m_Buttons;
    public GameObject shareButton;
    public GameObject obSaveGame;
    public GameObject btnOption;
    public GameObject btnRewards;
    public GameObject txtTimeOut;

    /// <summary>
    /// Countdown state for online play: startTime is the wall-clock tick count at Awake,
    /// MaxTimeWaiting the total seconds to wait, and timeSpent the whole seconds elapsed.
    /// </summary>
    private long timeSpent = 0;
    private long MaxTimeWaiting = 0;
    private long startTime = 0;
    private DialogLoading dialogLoading;

    /// <summary>
    /// Set by save, resume and close and cleared by a delayed action, so a second tap within that
    /// delay is dropped.
    /// </summary>
    private bool isLock = false;
    private bool allowShowAds = true;
    private string formatTimeOut = string.Empty; 
    /// <summary>
    /// Setting true shows the loaded banner at once; setting false only blocks later
    /// ShowNativeBanner calls and does not hide a banner already on screen.
    /// </summary>
    public bool AllowShowAds
    {
        get
        {
            return allowShowAds;
        }

        set
        {
            allowShowAds = value;
            if (allowShowAds)
            {
                this._adManager.ShowLoadedBanner(AdsManager.NATIVE_ADS_PAUSE_MENU_INDEX);
            }
        }
    }

    /// <summary>
    /// Falls back to the GameCore(Clone) object for each manager that Zenject did not inject.
    /// </summary>
    void Awake()
    {
        if (_analyticsManager == null)
        {
            var go = GameObject.Find("GameCore(Clone)");
            _analyticsManager = go.GetComponent<AnalyticsManager>();
        }

        if (_adManager == null)
        {
            var go = GameObject.Find("GameCore(Clone)");
            _adManager = go.GetComponent<AdsManager>();
        }

        if (_gameManager == null)
        {
            var go = GameObject.Find("GameCore(Clone)");
            _gameManager = go.GetComponent<GameManager>();
        }

        _phoenixManager = FindObjectOfType<PlayGameScene>().phoenixManager;
        if (_gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online)
        {
            txtTimeOut.SetActive(true);
            // The countdown starts in Awake rather than OnEnable, so re-enabling the menu keeps
            // the original start time.
            MaxTimeWaiting = MultiplayerManager.Instance.wattingSeconds;
            startTime = System.DateTime.Now.Ticks;
            timeSpent = 0;
            // The format keeps {0} for the seconds remaining, shown in a colored tag after the
            // localized text.
            formatTimeOut = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_WAITING_MULTI_CONTENT_WAITING_2") + "<color=#3FA3F7FF>(-{0}s)</color>";
        }
        else
        {
            txtTimeOut.SetActive(false);
        }
    }

    void Update()
    {
        if (_gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online)
        {
            // Uses DateTime.Now rather than Unity time, so the countdown keeps running whatever
            // the game's time scale. Integer division drops the fraction: with MaxTimeWaiting 30
            // and 12.7 s elapsed, timeSpent is 12 and the text shows "(-18s)". Once timeSpent
            // reaches MaxTimeWaiting the text is no longer updated and keeps its last value.
            timeSpent = (System.DateTime.Now.Ticks - startTime) / System.TimeSpan.TicksPerSecond;  //tick to s
            if (timeSpent < MaxTimeWaiting)
            {
                txtTimeOut.GetComponent<Text>().text = string.Format(formatTimeOut, (MaxTimeWaiting - timeSpent).ToString());
            }
        }
    }

    void Start()
    {
        this._analyticsManager.PauseMenuOpen();

        // Looks for a direct child named "Buttons"; if none exists m_Buttons stays null.
        foreach (Transform t in transform)
        {
            if (t.gameObject.name == "Buttons")
                m_Buttons = t.gameObject;
        }

        // On screens shorter than 700 pixels the grid cells shrink to 80%, for example 200x100 to
        // 160x80, the group moves down 25 units, and every Text directly under a button moves up
        // 20 units.
        if (Screen.currentResolution.height < 700)
        {
            var cell = m_Buttons.GetComponent<GridLayoutGroup>().cellSize;
            m_Buttons.GetComponent<GridLayoutGroup>().cellSize = new Vector2(cell.x * 0.8f, cell.y * 0.8f);

            Vector3 pos = m_Buttons.transform.localPosition;
            pos.y -= 25;
            pos.z = 0;
            m_Buttons.transform.localPosition = pos;

            List<GameObject> labels = new List<GameObject>();
            foreach (Transform t in m_Buttons.transform)
            {
                foreach (Transform item in t.transform)
                {
                    if (item.GetComponent<Text>())
                    {
                        labels.Add(item.gameObject);
                    }
                }
            }

            for (int i = 0; i < labels.Count; i++)
            {
                GameObject label = labels[i];
                Vector3 labelPos = label.transform.localPosition;
                labelPos.y += 20;
                label.transform.localPosition = labelPos;
            }
        }

        // OnEnable runs before Start, so this cancels the banner OnEnable scheduled at 0.3 and
        // defers it until the tutorial chain reaches OnTutorialRewardsComplete.
        if (TutorialFlow.Instance != null)
        {
            CancelInvoke("ShowNativeBanner");
            PhoenixDebug.Log("ShowNativeBanner TutorialFlow.Instance != null");
            TutorialFlow.Instance.PlayAction(TUTORIALACTION.OPTIONBUTTON, btnOption, OnTutorialOptionComplete);
        }
    }
    /// <summary>
    /// The rewards step is skipped when btnRewards is inactive, which is its state after OnEnable
    /// unless other code shows it again.
    /// </summary>
    void OnTutorialOptionComplete()
    {
        if (btnRewards.activeSelf)
        {
            TutorialFlow.Instance.PlayAction(TUTORIALACTION.REWARDSBUTTON, btnRewards, OnTutorialRewardsComplete);
            PhoenixDebug.Log("ShowNativeBanner btnRewards.activeSelf == true");
        }
        else
        {
            OnTutorialRewardsComplete();
            PhoenixDebug.Log("ShowNativeBanner OnTutorialRewardsComplete");
        }
    }
    /// <summary>
    /// Last tutorial step: sets the navigation state to this dialog, then shows the banner after a
    /// 0.2 delay.
    /// </summary>
    void OnTutorialRewardsComplete()
    {
        ControlNavigationHandler.Instance.SetNewStateName(this.gameObject);
        PhoenixDebug.Log("ShowNativeBanner after REWARDSBUTTON tutorial");
        Invoke("ShowNativeBanner", 0.2f);
    }
    /// <summary>
    /// Polls once a second until a banner is showing, then waits 10 seconds and reloads it; the
    /// loop has no exit and runs until the coroutine is stopped.
    /// </summary>
    IEnumerator CRRefreshNativeAds()
    {
        while (true)
        {
            while (!this.isShowingNativeBanner)
            {
                yield return new WaitForSeconds(1);
            }

            yield return new WaitForSeconds(10);

            this.RefreshNativeBanner();
        }
    }
    void RefreshNativeBanner()
    {
        if (this.isShowingNativeBanner)
        {
            // The load callback is set before loading so that the loaded event shows the new
            // banner; onActionBannerLoadedEvent then clears itself, so it fires once per refresh.
            this._adManager.onActionBannerLoadedEvent = this.onActionBannerLoadedEvent;

            this.LoadNativeBanner();
        }
    }

    void onActionBannerLoadedEvent(string arg)
    {
        this._adManager.onActionBannerLoadedEvent = null;

        this.ShowNativeBanner();
    }


    void LoadNativeBanner()
    {
        this._adManager.LoadBanner(AdsManager.NATIVE_ADS_PAUSE_MENU_INDEX);
    }

    void ShowNativeBanner()
    {
        // Shows nothing when offline, for a no-ads account, or while AllowShowAds is false;
        // isShowingNativeBanner keeps its value in those cases.
        if (NetworkManager.Instance.IsConnect && !AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame) && this.allowShowAds)
        {   
            this.isShowingNativeBanner = true;
            this._adManager.ShowLoadedBanner(AdsManager.NATIVE_ADS_PAUSE_MENU_INDEX);
        }
    }

    void HideNativeBanner()
    {
        this.isShowingNativeBanner = false;
        this._adManager.HideLoadedBanner(AdsManager.NATIVE_ADS_PAUSE_MENU_INDEX);
    }

    void OnEnable()
    {
        Invoke("ShowNativeBanner", 0.3f);
        // Started on every enable: disabling the menu (a dialog opened over it) stops it.
        if (!AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
        {
            StartCoroutine(this.CRRefreshNativeAds());
        }
        // The rewards button starts hidden on each enable; OnTutorialOptionComplete reads this
        // state to decide whether to run the rewards step.
        btnRewards.SetActive(false);
    }

    /// <summary>
    /// Clears the pending load callback and any scheduled show so no banner appears while the menu
    /// is inactive.
    /// </summary>
    void OnDisable()
    {
        this._adManager.onActionBannerLoadedEvent = null;
        this.CancelInvoke("ShowNativeBanner");

        this.HideNativeBanner();
    }


    /// <summary>
    /// Re-finds the analytics manager if needed, and returns without logging the close when
    /// GameCore(Clone) no longer exists.
    /// </summary>
    void OnDestroy()
    {
        if (_analyticsManager == null)
        {
            GameObject go = GameObject.Find("GameCore(Clone)");
            if (go == null)
            {
                return;
            }
            _analyticsManager = go.GetComponent<AnalyticsManager>();
        }

        _analyticsManager.PauseMenuClose();

        if (this.isShowingNativeBanner)
        {
            this.HideNativeBanner();
        }
    }

    public override void OnOpen(string data)
    {
        base.OnOpen(data);
    }

    void SubmitScoreCallback(bool success)
    {
        PhoenixDebug.Log("SubmitScoreCallback " + success);
    }

    /// <summary>
    /// Notifies the listener first, then closes without a sound effect.
    /// </summary>
    public void OnMainClicked()
    {
        if (this.onMainButtonClicked != null)
        {
            this.onMainButtonClicked("MainMenu");
        }
        this.OnCloseClicked(NO_SFX);
    }
    /// <summary>
    /// While a save sync is running, it replaces any open loading dialog with one that has no
    /// button and waits for the sync callbacks, which call back into this method on success or
    /// offer a retry. Otherwise it locks, notifies the listener and saves through PlayGameScene,
    /// which closes when completed.
    /// </summary>
    public void OnSaveClicked()
    {
        if (this.isLock)
        {
            return;
        }

        if (AccountManager.Instance.IsSaveSyncing)
        {
            if (GameManager.mLoadingDialog != null) //close GameManager loading dialog
            {
                GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                GameManager.mLoadingDialog = null;
            }

            if (this.dialogLoading != null) //close Current loading dialog
            {
                this.dialogLoading.FinishedLoading(string.Empty);
            }

            AccountManager.Instance.RegisterSaveSyncingCallback(this._OnSaveSyncSuccess, this._OnSaveSyncFail);
            dialogLoading = this.gameManager.CreateLoadingDialog(string.Empty, MyClasses.MyLocalizationManager.LoadKey("_DIALOG_SAVE_SYNCING"));
            dialogLoading.SetActiveButton(false);
        }
        else
        {
            this.isLock = true;

            if (this.onSaveButtonClicked != null)
            {
                this.onSaveButtonClicked(this.gameObject);
            }

            gameManager.PlayGameScene.SaveAndCloseWhenCompleted();

            this.gameManager.PlayGameScene.CallActionDelay(() =>
            {
                this.isLock = false;
            }, 1);
        }
    }

    /// <summary>
    /// The banner is hidden before the lock check, so even a dropped repeat tap hides it. The
    /// dialog closes before the resume callback runs.
    /// </summary>
    public void OnResumeClicked()
    {
        if (this.isShowingNativeBanner)
        {
            this.HideNativeBanner();
        }

        if (this.isLock)
        {
            return;
        }

        this.isLock = true;

        this.OnCloseClicked("false");

        if (this.onResumeButtonClicked != null)
        {
            this.onResumeButtonClicked(this.gameObject);
        }

        this.gameManager.PlayGameScene.CallActionDelay(() =>
        {
            this.isLock = false;
        }, 1);
    }

    /// <summary>
    /// Same steps as OnResumeClicked without the resume callback.
    /// </summary>
    public void CloseDialog()
    {
        if (this.isShowingNativeBanner)
        {
            this.HideNativeBanner();
        }

        if (this.isLock)
        {
            return;
        }

        this.isLock = true;

        this.OnCloseClicked("false");

        this.gameManager.PlayGameScene.CallActionDelay(() =>
        {
            this.isLock = false;
        }, 1);
    }

    /// <summary>
    /// The isConnected argument is not read; the signature matches Action&lt;bool&gt; so the method
    /// can serve as its own retry callback after the no-internet dialog. The open sound plays
    /// whether or not sharing went ahead.
    /// </summary>
    public void OnShareClicked(bool isConnected)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            NetworkManager.Instance.onRetryCallback = new System.Action<bool>(OnShareClicked);
            this.gameManager.CreateNoInternetSignInRequiredDialog(NetworkManager.Instance.OnConnectionRetry, null, "SignInFB", true);
        }
        else if (this.onShareButtonClicked != null)
        {
            this.onShareButtonClicked(this.gameObject);
        }

        if (gameManager.SOUND_ENABLE)
            AudioController.PlaySfx(SFX_ID.OPEN);
    }

    public void OnOptionsClicked()
    {
        if (this.onOptionsButtonClicked != null)
        {
            this.onOptionsButtonClicked(this.gameObject);
        }
    }

    /// <summary>
    /// Offline, it shows the no-internet dialog with this method as the retry action; online, it
    /// opens the rewards dialog.
    /// </summary>
    public void OnRewardButtonClicked(string data = null)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            // Create no internet dialog
            this.gameManager.CreateNoInternetDialog(string.Empty, this.OnRewardButtonClicked, null, true);
        }
        else
        {
            this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogRewards, string.Empty);
        }
    }

    private void _OnClickTryAgainSync(string data)
    {
        this.OnSaveClicked();
    }

    /// <summary>
    /// The continue choice after a failed sync: clears the syncing flag and opens the save dialog
    /// in "save" mode, which cannot be closed indirectly.
    /// </summary>
    private void _ShowDialogSave(string data)
    {
        AccountManager.Instance.IsSaveSyncing = false;
        DialogSaveLoad dialog = (DialogSaveLoad)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogSave, "save");
        dialog.CanBeClosedIndirectly = false;
    }

    /// <summary>
    /// Closes the syncing dialog and runs the save again; the loading dialog created in
    /// OnSaveClicked must still exist when this runs.
    /// </summary>
    private void _OnSaveSyncSuccess()
    {
        PhoenixDebug.Log("SAVELOAD", "_OnSaveSyncSuccess "+ this.dialogLoading);
        this.dialogLoading.FinishedLoading(null);
        this.dialogLoading = null;
        this.OnSaveClicked();
    }

    /// <summary>
    /// Timeout and other errors differ only in their title and message keys; both offer try again,
    /// which re-runs OnSaveClicked, or continue, which goes to _ShowDialogSave.
    /// </summary>
    private void _OnSaveSyncFail(AccountManager.ESaveSyncingError error)
    {
        PhoenixDebug.Log("SAVELOAD", "_OnSaveSyncFail " + this.dialogLoading);
        this.dialogLoading.FinishedLoading(null);
        this.dialogLoading = null;

        string strTryAgain = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_TRY_AGAIN");
        string strContinue = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CONTINUE");

        if (error == AccountManager.ESaveSyncingError.TIMEOUT)
        {
            string strTitle = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_SAVE_SYNCING_TIMEOUT");
            string strMessage = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_SYNCING_TIMEOUT");

            this.gameManager.CreateYesNoDialog(string.Empty, strTitle, strMessage, strTryAgain, strContinue, this._OnClickTryAgainSync, this._ShowDialogSave);
        }
        else
        {
            string strTitle = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_TITLE_SAVE_SYNCING_ERROR");
            string strMessage = MyClasses.MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SAVE_SYNCING_ERROR");

            this.gameManager.CreateYesNoDialog(string.Empty, strTitle, strMessage, strTryAgain, strContinue, this._OnClickTryAgainSync, this._ShowDialogSave);
        }
    }
}
