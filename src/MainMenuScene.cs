using static CaldeZa.PhoenixSDK;
using MyClasses;
using OnePF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Zenject;
using UnityEngine;
using UnityEngine.UI;

#if UNITY_ANDROID
using GooglePlayGames;
using GooglePlayGames.BasicApi;
#endif

public class MainMenuScene : BaseGameScene
{
    #region Constants
    private const string key_game_loaded = "key_game_loaded";
    private const string key_age_avaliable = "key_age_avaliable";
    private const string key_email_filled = GameConfigs.KEY_EMAIL_FILLED;
    #endregion

    #region Variables

    [Inject]
    protected AnalyticsManager _analyticsManager;
    [Inject]
    protected AdsManager _adManager;
    [Inject]
    protected AccountManager _accManager;
    [Inject]
    protected WebviewManager _webviewManager;
    [Inject]
    protected FacebookManager _facebookManager;
    [Inject]
    protected GameInputController _inputController;

    protected ServicesManager _servicesManager;

    public BaseGameDialog prefabAgeGate;
    public BaseGameDialog prefabSetting;
    public BaseGameDialog prefabEmail;
    public BaseGameDialog prefabLeaderBoard;
    public BaseGameDialog prefabStartGame;
    public BaseGameDialog prefabSaveLoad;
    public BaseGameDialog prefabSignIn;
    public BaseGameDialog prefabRemoveAds;
    public BaseGameDialog prefabRemoveAdsInBundle;
    public BaseGameDialog prefabDorbetorForever;
    public BaseGameDialog prefabSubscribeNews;
    public BaseGameDialog prefabDialogControl;
    public BaseGameDialog prefabDialogControllerMapping;
    public BaseGameDialog prefabDialogGraphicSettings;
    public BaseGameDialog prefabDialogCredits;

    public SceneOpener sceneOpener;

    [NonSerialized]
    public bool hideDorbetorForever = false;
    public bool isShowingNativeBanner = false;
    public bool lockAllButtons = false;
    public bool isReadyToShowXPromo = false;

    public GameObject webviewNews;
    public GameObject signUpButton;
    public GameObject gridXPromoButton;

    public Button btnXPromoButton;
    public Image leaderboardIcon;
    public Text settingsText;
    public Text leaderboardText;

    public GameObject alertNoAds;
    public GameObject alertNews;
    public Text noAdText;
    public Text newsText;

    public GameObject goBackButtonOnScene;

    public Button btnNoAds;

    private DialogDorbetorForever dialogDorbetorForever;
    private GameObject webViewIconLoading;
    private RectTransform webViewRectTrans;
    private DialogLoading dialogLoadingSync;
    private DialogConfirmation dialogNoAdsPurchaseSuccess;
    private DialogConfirmation dialogRemoveAdConfirmed;
    private List<EnumCollection.SettingsType> enabledSettingsTypeList = null;
    private GameObject ageGatePanel;
    private DialogRemoveAds dialogRemoveAds;

    private bool isLastSocialAvailable = false;
    private float timeUpdateAlert = 0;

    public bool IsGameLoaded
    {
        get
        {
            return PlayerPrefs.GetInt(key_game_loaded, 0) > 0;
        }
        set
        {
            PlayerPrefs.SetInt(key_game_loaded, (value == true ? 1 : 0));
        }
    }

    public bool IsAgeAvaliable {
        get
        {
            return PlayerPrefs.GetInt(key_age_avaliable, 0) > 0;
        }
        set
        {
            PlayerPrefs.SetInt(key_age_avaliable, (value == true ? 1 : 0));
        }
    }

    public bool IsNoAdsAlert
    {
        get
        {
            return PlayerPrefs.GetInt("no_ads_alert", 1) > 0;
        }
        set
        {
            PlayerPrefs.SetInt("no_ads_alert", (value == true ? 1 : 0));
        }
    }
    #endregion

    #region Properties

    #endregion

    #region Unity event functions

    // Use this for initialization
    void Start () {
		leaderboardIcon.gameObject.SetActive(false);
		leaderboardText.text = MyLocalizationManager.LoadKey("_SETTINGS_CONTROL_SETTINGS");
		var rect = leaderboardText.gameObject.GetComponent<RectTransform>();
		rect.localPosition = new Vector2(0, rect.localPosition.y);

        if (PlayerPrefs.GetInt("IS_NEW_VERSION_AVAILABLE", 0) == 1 && !isCallingShowDialogUpdate)
        {
            StartCoroutine(ShowDialogUpdateNewVersion());
            return;
        }

        if(GameConfigs.FirstLaunch || !_adManager.IsAdsManagerInited)
        {
            InitialiseAds();            
        }

        if (_servicesManager == null)
        {
            _servicesManager = ServicesManager.Instance;
        }

        if(GameSceneComponent == null)
        {
            GameSceneComponent = new GameSceneComponent(this);
        }

        GameSceneComponent.UpdateNoAdsButton();
        GameSceneComponent.UpdateLeaderboardButton();

        RefreshAlert();
        StartCoroutine(CheckAdsInitBeforeLoadAds());
        isLastSocialAvailable = AgeGatePolicy.IsSocialNetworksAvailable;

        if (gameManager == null)
        {
            gameManager = FindObjectOfType<GameManager>();
        }

        if (_accManager == null) {
			_accManager = AccountManager.Instance;
		}
	    	
		if(webViewRectTrans == null)
		{
            webViewRectTrans = MyUtilities.FindChildObject(webviewNews, "NewsWebview").GetComponent<RectTransform>();
		}

		if(webViewIconLoading == null)
		{
            webViewIconLoading = MyUtilities.FindChildObject(webviewNews, "IconLoading");
		}

        if(_webviewManager != null) {
			_webviewManager.onEnableIconLoading = OnEnableIconLoading;
		}

        if (_servicesManager.SingleSignOn)
        {
            _servicesManager.SingleSignOn = false;
            _servicesManager.isSigningServer = true;
            StartCoroutine(WaitThenSignInGenesis());
        }

        PhoenixDebug.Log("TAPDAQ", "FIRST TIME LAUNCH GAME: " + GameConfigs.FirstLaunch);
        StartCoroutine(WaitThenLoadAllAds());

        UpdateSignUpButtonVisibility();

        if(PushNotificationManager.IsNotificationEnabled)
        {
            GameManager.FirebaseManager.StartCoroutine(GameManager.FirebaseManager.SubscribeTopics());
        }
       
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        _accManager.IsReadyToPromptForCloudSaveTransfer = _accManager.IsAuthenticated;
        Invoke("TriggerEventDeeplinking", 2f);
        GameInputController.Instance.enabled = true;
        GameInputController.Instance.isEnableUpdate = true;
        goBackButtonOnScene.SetActive(true);
    }

    IEnumerator CheckAdsInitBeforeLoadAds()
    {
        while (!_adManager.IsAdsManagerInited || !MoPubAndroid.IsSdkInitialized)
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (!GameConfigs.FirstLaunch && !_adManager.isTapdaqXPromoShown)
        {
            _adManager.LoadXPromotion();
        }
        _adManager.onActionBannerLoadedEvent = onActionBannerLoadedEvent;
        LoadNativeBanner();

        StartCoroutine(CRRefreshNativeAds());
    }

    private void SetSoundMute()
    {
        FindObjectOfType<MediaPlayerCtrl>().Pause();
    }

    public void InitialiseAds() {
        if (!_adManager.IsAdsManagerInited)
        {
            _adManager.InitAndPreload();
        }
    }

    void TriggerEventDeeplinking()
    {
        EventManager.TriggerEvent("StartJoinOnlineMultiplayer");
    }

	public void ChangeRomLanguage(string romCode = "none")
    {
        if (romCode != "none")
        {
            PlayerPrefs.SetString("key_rom_language", romCode);
            GameConfigs.selectedRomName = "ROMS/R_" + (GameConfigs.indexGame + 1) + romCode;
            GameSave.Instance.CurrentSaveLanguage = romCode;
            PhoenixDebug.LogError("ROM", "ChangeRomLanguage ROM: " + GameConfigs.selectedRomName + "-romCode=" + romCode);
        }
    }

    private IEnumerator CRRefreshNativeAds()
    {
        while(true)
        {
            while(!isShowingNativeBanner)
            {
                yield return new WaitForSeconds(1f);
            }
            yield return new WaitForSeconds(10f);
            RefreshBanner();
        }
    }

    void OnEnable()
    {
        if (PhoenixDebug.tagsList == string.Empty)
        {
            PhoenixDebug.Initialise();
        }
		_inputController.enabled = false;
		timeUpdateAlert = Time.time + 0.5f;
        gameManager.MainMenuScene = this;

        if (AccountManager.Instance.IsNoAdsVersion_All)
        {
            btnNoAds.interactable = false;
        }
        gridXPromoButton.SetActive(true);
    }

    // Update is called once per frame
    void Update () {

        if (PlayerPrefs.GetInt("IS_NEW_VERSION_AVAILABLE", 0) == 1 && !isCallingShowDialogUpdate)
        {
            StartCoroutine(ShowDialogUpdateNewVersion());
        }

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetButtonDown("Cancel"))
            OnBackButtonPressed();

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            var romLanguagesCount = GameConfigs.romLanguages.Length;
            string current_romlanguages = string.Empty;
            current_romlanguages = PlayerPrefs.GetString("key_rom_language", current_romlanguages);
            var index = 0;
            for (int i = 0; i < romLanguagesCount; i++)
            {
                if (GameConfigs.romLanguages[i].Equals(current_romlanguages))
                {
                    index = i;
                    index++;
                    if (index > romLanguagesCount - 1)
                    {
                        index = 0;
                    }

                    break;
                }
            }
            current_romlanguages = GameConfigs.romLanguages[index];
            Debug.LogError("ROM language = " + current_romlanguages);
            ChangeRomLanguage(current_romlanguages);
        }

        if (NetworkManager.Instance.IsConnect && _accManager.HasLocalSaveForReconnect && _accManager.IsAuthenticated && _accManager.IsPaidUser(GameConfigs.indexGame) && _accManager.IsReadyToPromptForCloudSaveTransfer && IsLoaded)
        {
            PhoenixDebug.Log("ACCOUNT", "MainMenuScene - CLOUD SAVE TRANSFER");
            _accManager.IsReadyToPromptForCloudSaveTransfer = false;
            string header = MyLocalizationManager.LoadKey("_DIALOG_TITLE_CONNECTION_DETECTED");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_CONNECTION_DETECTED");
            string confirmText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
            string cancelText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");

            gameManager.CreateYesNoDialog(string.Empty, header, content, confirmText, cancelText, onClickSyncSave, null, true, true);
        }


        if (isLastSocialAvailable != AgeGatePolicy.IsSocialNetworksAvailable)
        {
            if(GameSceneComponent == null)
            {
                GameSceneComponent = new GameSceneComponent(this);
            }
            GameSceneComponent.UpdateLeaderboardButton();
            isLastSocialAvailable = AgeGatePolicy.IsSocialNetworksAvailable;
        }

		if(Time.time > timeUpdateAlert && NetworkManager.Instance.IsConnect) {
			timeUpdateAlert = Time.time + 120f;
			AccountManager.Instance.LoadNewsUpdate();
		}

		RefreshAlert();
    }

    public override void OnBackButtonPressed()
    {
        if (isShowingXPromoFullScreen())
        {
            // Block back while the full screen XPromo is showing
            return;
        }

        if(lockAllButtons)
        {
            return;
        }

        lockAllButtons = true;

        CallActionDelay(() =>
        {
            lockAllButtons = false; 
        }, 0.2f);

        if (webviewNews != null && webviewNews.activeInHierarchy)
		{
			_webviewManager.Hide();
		} else if(dialogForceUpdateNewVersion != null)
		{
			Application.Quit();
		} else if (IsForeground)
		{
			if (isShowingXPromoFullScreen())
			{
				PTXPromo.m_fullScreenPlacement.CloseButtonClicked();
			}
			else
			{
				if(gameManager.SOUND_ENABLE)
				{
					this.AudioController.PlaySfx(SFX_ID.SELECT);
				}
				FindObjectOfType<SceneOpener>().OpenScene("ChooseGame");
			}
		} else 
		{
			CloseCurrentDialog("BUTTON_ACTION_CLOSE");
		}        
    }

    void OnDisable()
    {
        HideNativeBanner();

        _adManager.onActionBannerLoadedEvent = null;
        _adManager.DestroyBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            HideNativeBanner();
        }
        else
        {
            ShowNativeBanner();
        }
    }

    #endregion

    void onClickExit(string data)
    {
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call<bool>("moveTaskToBack", true);
        AndroidJavaObject process = new AndroidJavaClass("android.os.Process");
        int pid = process.CallStatic<int>("myPid");
        process.CallStatic("killProcess", pid);
    }

    void onClickSyncSave(string data)
    {
        if (ServicesManager.Instance.isAccessTokenValid(null))
        {
            gameManager.DIALOG_OPENER.OpenDialog(prefabSaveLoad, "uploadLocalSave");
        }
        else
        {
            PhoenixDebug.Log("ACCOUNT", "MainMenuScene - onClickSyncSave");
            ServicesManager.Instance.SignIn(ServicesManager.Instance.SelfSignInCallBack, true);
        }
    }

    public void OnNoAdsButtonClicked(string data)
    {
        if (isShowingXPromoFullScreen())
        {
            return;
        }
        IsNoAdsAlert = false;
        RefreshAlert();

        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetSignInRequiredDialog(OnNoAdsButtonClicked, null, null, true);
        }
        else
        {
            int countProductionSKU = 0;
            for (int i = 0; i < AccountManager.isProductionAllowed.Length; i++)
            {
                if (AccountManager.isProductionAllowed[i])
                {
                    countProductionSKU++;
                }
            }

            if (countProductionSKU == 0)
            {
                gameManager.CreateConfirmationDialog("", MyLocalizationManager.LoadKey("_IAP_ERROR_TITLE"), MyLocalizationManager.LoadKey("_IAP_ERROR_CONTENT"));
            }
            else
            {
                if (!AccountManager.Instance.IsNoAdsVersion_All)
                {
                    dialogRemoveAds = (DialogRemoveAds) gameManager.DIALOG_OPENER.OpenDialog(prefabRemoveAdsInBundle);

                    dialogRemoveAds.setRemoveAdsAction(RemoveAdsThisGame);
                    dialogRemoveAds.RemoveAdsAllGames = RemoveAdsAllGames;
                }
            }
        }                
    }

    public void OnBtnSettingsClicked() 
	{
        if (isShowingXPromoFullScreen())
        {
            return;
        }
		DialogSettings dialog = (DialogSettings)gameManager.DIALOG_OPENER.OpenDialog(prefabSetting);
        dialog.CanBeClosedIndirectly = false;
        if (dialog != null) {
			string headerText = MyLocalizationManager.LoadKey("_SETTINGS_TITLE");
			if(enabledSettingsTypeList == null) {
				enabledSettingsTypeList = new List<EnumCollection.SettingsType>();
				foreach (EnumCollection.SettingsType type in Enum.GetValues(typeof(EnumCollection.SettingsType)))
				{
					if (!enabledSettingsTypeList.Contains(type))
					{
						enabledSettingsTypeList.Add(type);
					}
				}
			}

            AudioClip clip = FindObjectOfType<MainMenuAnimator>().backgroundMusic;

			dialog.Preconfigure(this, clip, headerText, enabledSettingsTypeList);
			dialog.onBtnFBInvitedClicked = Invite_Social;
		}
        _analyticsManager.EmulationBoot();
    }

    public void OnBtnSocialClicked(string data) 
	{
		if (isShowingXPromoFullScreen())
		{
			return;
        }

        _analyticsManager.EmulationBoot();

        if (GameInputController.currentInputMode == GameInputController.InputMode.TOUCH)
        {
            gameManager.DIALOG_OPENER.OpenDialog(prefabDialogControl);
        }
        else
        {
            gameManager.DIALOG_OPENER.OpenDialog(prefabDialogControllerMapping);
        }
    }

    public void OnBtnEmailClicked() 
	{
        _analyticsManager.EmulationBoot();
        gameManager.DIALOG_OPENER.OpenDialog(prefabEmail);
    }

    public void OnBtnStartClicked() 
	{
		if (isShowingXPromoFullScreen())
		{
			return;
		}
        if (lockAllButtons)
        {
            return;
        }

        lockAllButtons = true;

        _analyticsManager.EmulationBoot();

        if (AccountManager.Instance.HasLocalSaveForReconnect && AccountManager.Instance.IsLocalPaidUser(GameConfigs.indexGame))
        { 
            string header = MyLocalizationManager.LoadKey("_DIALOG_TITLE_HAVE_LOCAL_SAVE_NO_INTERNET");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_HAVE_LOCAL_SAVE_NO_INTERNET");
            string confirmText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_RESUME");
            string cancelText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_START_OVER");

            gameManager.CreateYesNoDialog(string.Empty, header, content, confirmText, cancelText, ResumeLocalSave, StartOver, true, true);
        }
        else if(gameManager.ShouldShowRateUsDialog(GameManager.RateUsPlacement.MainMenu))
        {
            var dialog = gameManager.CreateRateUsDialog(OpenAppStoreAndStartPhoenix, OpenFeedbackDialog, GoToActionPhase);
            dialog.onClosePopDialogAction = CloseRateUsDialog;
        }
        else
        {
            GoToActionPhase();
        }

		if(gameManager.SOUND_ENABLE)
		{
			this.AudioController.PlaySfx(SFX_ID.SELECT);
		}
        
        CallActionDelay(()=>{
            lockAllButtons = false; 
        }, 0.2f);

        
    }

    void OpenAppStoreAndStartPhoenix(string data = null)
    {
        gameManager.OpenAppStore_Review();
        GoToActionPhase("skip_ads");
    }

    void CloseRateUsDialog(GameObject sender = null)
    {
        GoToActionPhase("from_rate_us_dialog");
    }

    void GoToActionPhase(string data = null)
    {
        if (GameSave.Instance.CountSave > 0)
        {
            gameManager.DIALOG_OPENER.OpenDialog(prefabStartGame, data);
        }
        else
        {
            StartNewGame(string.Empty);
        }
    }

    void StartNewGame(string data = "")
    {
        if (!NetworkManager.Instance.IsConnect 
            || AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame) 
            || data == "skip_ads")
        {
            gameManager.ModePlay = GameManager.PlayingMode.Single;
            StartPhoenix();
        }
        else
        {
            gameManager.ModePlay = GameManager.PlayingMode.Single;
            ShowNewGameInterstitialAd();
        }
    }

    public void ShowNewGameInterstitialAd(string data = null)
    {
        _adManager.onActionInterstitialDismissedEvent = __OnStartGameInterstitialClosed;
        _adManager.onActionInterstitialShownEvent = __OnInterstitialShown;

        if (_adManager.IsInterstitialLoaded)
        {
            _adManager.ShowInterstitial();
        }
        else
        {
            PhoenixDebug.Log("ADS", "MainMenu INTERSTITIAL NOT LOADED, START CALLING IN FOREGROUND");
            _adManager.LoadInterstitial(showLoadingDialog: true);
        }
    }

    public void __OnInterstitialShown(string data = null)
    {
        _adManager.onActionInterstitialShownEvent = null;
        _analyticsManager.sendAppsFlyerAdViewEvent("successful_view", "launch_game", string.Empty);
    }

    public void __OnStartGameInterstitialClosed(string data = null)
    {
        _adManager.onActionInterstitialShownEvent = null;
        _adManager.onActionInterstitialDismissedEvent = null;

        gameManager.ModePlay = GameManager.PlayingMode.Single;
        StartPhoenix();
    }

    void OpenFeedbackDialog(string data = null)
    {
        if(!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetDialog(string.Empty, OpenFeedbackDialog, null, true);
        }
        else
        {
            webviewNews.transform.SetAsLastSibling();
            webviewNews.SetActive(true);
            _webviewManager.Show(_webviewManager.LinkContact, webViewRectTrans, isActiveStencil: true, isActiveCloseButton: true, isShowExitButton: false, onCloseWebview: OnCloseFeedbackDialog);
            HideNativeBanner();
            OnEnableIconLoading(true);
        }

        if (gameManager.SOUND_ENABLE)
        {
            this.AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    void OnCloseFeedbackDialog()
    {
        if (webviewNews != null)
        {
            webviewNews.SetActive(false);
        }

        OnEnableIconLoading(false);

        if (gameManager.SOUND_ENABLE)
        {
            this.AudioController.PlaySfx(SFX_ID.CLOSE);
        }
        GoToActionPhase();
    }

    public void OnBtnSignUpPressed(string data = null)
    {
        if(isShowingXPromoFullScreen())
        {
            return;
        }

        if(lockAllButtons)
        {
            return;
        }
        if (!NetworkManager.Instance.IsConnect)
        {
            GameManager.CreateNoInternetDialog(string.Empty, OnBtnSignUpPressed, null, true);
        }
        else
        { 
            dialogSubscribe = GameManager.CreateSubscribeDialog(String.Empty, OnSubscribe);
        }

        CallActionDelay(() =>
        {
            lockAllButtons = false;
        }, 0.2f);
    }

    /// <summary>
    /// Sign up button only appears when user is not under age
    /// </summary>
    public void UpdateSignUpButtonVisibility()
    {
        if (AccountManager.Instance.IsUnderAge)
        {
            signUpButton.SetActive(false);
        }
        else
        {
            signUpButton.SetActive(true);
        }
    }

    public void OnBtnNewsClicked(string data) 
	{
        if (isShowingXPromoFullScreen())
        {
            return;
        }

        _analyticsManager.EmulationBoot();
        AccountManager.Instance.IsNewNews = false;
        RefreshAlert();

        Application.OpenURL(_webviewManager.LinkNews);

        if (gameManager.SOUND_ENABLE)
        {
            this.AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    public void StartPhoenix(string data = null)
    {
        PhoenixDebug.LogError("PHX", "START PHOENIX");
        StopMusic();
        HideNativeBanner();
        _adManager.onActionInterstitialDismissedEvent = null;        
        sceneOpener.OpenScene("Loading");
    }

    void StartOver(string data = null)
    {
        _accManager.HasLocalSaveForReconnect = false;
        GameSave.Instance.Delete(-1);
        GameSave.Instance.CurFilePath = null;
        gameManager.ModePlay = GameManager.PlayingMode.Single;
        StartPhoenix();
    }

    void ResumeLocalSave(string data = null)
    {
        _accManager.HasLocalSaveForReconnect = false;
        GameSave.Instance.CurFilePath = GameSave.Instance.GetSlotPath(-1);
        gameManager.ModePlay = GameManager.PlayingMode.Single;
        StartPhoenix();
    }

    public IEnumerator WaitThenSignInGenesis()
    {
        while (sceneController.CurrentGameScene == null)
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (!_servicesManager.hasSignedInBefore)
        {
            _servicesManager.isSigningServer = false;
        }
        else
        {
            _servicesManager.isAccessTokenValid(delegate (bool isValid)
            {
                if (isValid)
                {
                    _servicesManager.SignIn(_servicesManager.SelfSignInCallBack, true);
                }
                else
                {
                    _servicesManager.isSigningServer = false;
                }
            });
        }        
    }

    public IEnumerator WaitThenLoadAllAds()
    {
        while (sceneController.CurrentGameScene == null && _servicesManager.isSigningServer)
        {
            yield return new WaitForSeconds(0.2f);
        }

        if (GameConfigs.FirstLaunch)
        {
            yield return new WaitForSeconds(1f);
            GameConfigs.FirstLaunch = false;
            AgeGatePolicy.IsSocialNetworksAvailable = true;
            AgeGatePolicy.IsAdsAvailable = true;
            CallActionDelay(delegate {
                _adManager.isTapdaqXPromoShown = true;
            }, 0.2f);
        }
        else
        {
            if (!NetworkManager.Instance.IsConnect)
            {
                NetworkManager.Instance.CheckConnection(NonPayerOffline, 2.5f);
            }

            isReadyToShowXPromo = true;
            if (_adManager.MPXPromoReady && isReadyToShowXPromo && !_adManager.isTapdaqXPromoShown)
            {
                _adManager.ShowXPromotion("MainMenu");
            }
        }
    }

    void NonPayerOffline(bool online)
    {
        if(!online && !NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateConfirmationDialog("", MyLocalizationManager.LoadKey("_BOOT_NO_INTERNET_TITLE"), MyLocalizationManager.LoadKey("_BOOT_NO_INTERNET_BODY"));
        }
    }

    public void RefreshBanner()
    {
        if (isShowingNativeBanner)
        {
            _adManager.onActionBannerLoadedEvent = onActionBannerLoadedEvent;
            LoadNativeBanner();
        }
    }

    void onActionBannerLoadedEvent(string arg)
    {
        _adManager.onActionBannerLoadedEvent = null;

        if (IsForeground)
        {
            PhoenixDebug.LogFormat("Check Show Native Banner {0} with indexGame {1}", AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame), GameConfigs.indexGame);

            if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
            {
                HideNativeBanner();
            }
            else
            {
                ShowNativeBanner();
            }
        }
        else
        {
            HideNativeBanner();
        }
    }

    void OnCloseNews()
    {
        if (webviewNews != null)
		{
			webviewNews.gameObject.SetActive(false);

            if (!AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
            {
                ShowNativeBanner();
            }
		}

		OnEnableIconLoading(false);

		if(gameManager.SOUND_ENABLE)
		{
			this.AudioController.PlaySfx(SFX_ID.CLOSE);
		}
    }

    public override void OnBecomeForeground()
    {
        base.OnBecomeForeground();
        if (AccountManager.Instance.IsNoAdsVersion_All)
        {
            GameSceneComponent.UpdateNoAdsButton();
            HideNativeBanner();
        }
        else if (AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
        {
            PhoenixDebug.Log("Ads", "Show banner ads at mainmenu false");
            HideNativeBanner();
        }
        else
        {
            PhoenixDebug.Log("Ads", "Show banner ads at mainmenu true");
            ShowNativeBanner();
        }
        Button[] buttons = this.GetComponentsInChildren<Button>(true);
        foreach (var button in buttons)
        {
            button.enabled = true;
        }

        Selectable[] selectables = this.GetComponentsInChildren<Selectable>();
        foreach (var selectable in selectables)
        {
            selectable.enabled = true;
        }
    }

    public override void OnBecomeBackground()
    {        
        base.OnBecomeBackground();
        
        HideNativeBanner();
        Button[] buttons = this.GetComponentsInChildren<Button>();
        foreach (var button in buttons)
        {
            button.enabled = false;
        }
        Selectable[] selectables = this.GetComponentsInChildren<Selectable>();
        foreach (var selectable in selectables)
        {
            selectable.enabled = false;
        }
    }

    public void Invite_Social(GameObject sender = null)
	{
		if(_facebookManager == null)
		{			
			_facebookManager = GameObject.Find("GameCore(Clone)").GetComponent<FacebookManager>();
		}
		
		_facebookManager.OnInvite();
	}

	void OnEnableIconLoading(bool status)
	{
		webViewIconLoading.SetActive(status);
	}

    #region Remove Ads
    public void RemoveAdsThisGame(int gameIndex)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetSignInRequiredDialog(OnNoAdsButtonClicked, null, null, true);
        }
        else if (GameManager.mLoadingDialog == null)
        {
            string productId = IAPManager.SKU_REMOVEADS_ITEM[gameIndex];

            purchaseItem(productId); //-> pay
        }
    }

    public void RemoveAdsAllGames()
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetSignInRequiredDialog(OnNoAdsButtonClicked, null, null, true);
        }
        else if (GameManager.mLoadingDialog == null)
        {
            string productId = IAPManager.SKU_REMOVEADS_ITEM[IAPManager.SKU_REMOVEADS_ITEM.Length - 1];
            purchaseItem(productId); //-> pay
        }
    }

    /// <summary>
    /// PURCHASE ITEM SECTION
    /// </summary>             
    /// 
    [Inject]
    IAPManager iapManager;
    public void purchaseItem(string productID, bool isSubscription = false)
    {
        PhoenixDebug.Log("IAP", "purchaseItem CALLED");
		if (GameManager.mLoadingDialog != null)
		{
			GameManager.mLoadingDialog.FinishedLoading();
			GameManager.mLoadingDialog = null;
		}
        GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"));
        GameManager.mLoadingDialog.SetActiveButton(false);
        if (!isSubscription)
        {
            iapManager.purchaseProduct(productID, OnPurchaseSuccessed, OnPurchaseFailed);
        }
        else
        {
            iapManager.purchaseSubscription(productID, OnPurchaseSuccessed, OnPurchaseFailed);
        }
        
    }

    void OnPurchaseSuccessed(Purchase purchaseInfo)
    {
        PhoenixDebug.Log("IAP", "OnPurchaseSuccess CALLED");
        PhoenixDebug.Log("IAP", "OnPurchaseSuccessed: " + purchaseInfo);

		if (GameManager.mLoadingDialog != null)
		{
			GameManager.mLoadingDialog.FinishedLoading();
			GameManager.mLoadingDialog = null;
		}

        if (purchaseInfo != null)
        {
            GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"));
            GameManager.mLoadingDialog.SetActiveButton(false);
            FinishedPurchase(purchaseInfo);
        }
    }

    private void FinishedPurchase(Purchase purchaseInfo)
    {
		if (GameManager.mLoadingDialog != null)
		{
			GameManager.mLoadingDialog.FinishedLoading();
			GameManager.mLoadingDialog = null;
		}
        
		if (_analyticsManager != null)
		{
			_analyticsManager.BuyNoAdsAfPurchase(purchaseInfo,
                                                 purchaseInfo.Sku,
                                                 purchaseInfo.OrderId);
		}

		GameManager.FirebaseManager.SubscribeUserPayingStatus();
        
        string noAdsSuccessTitle = MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS");
        string noAdsSuccessContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_SUCCESS");
        dialogNoAdsPurchaseSuccess =  GameManager.CreateConfirmationDialog(string.Empty, noAdsSuccessTitle, noAdsSuccessContent);
        dialogNoAdsPurchaseSuccess.confirmAction = ClampUserRole;
        dialogNoAdsPurchaseSuccess.closeAction = ClampUserRole;
        dialogNoAdsPurchaseSuccess.confirmData = purchaseInfo.Sku;
    }

    private void OnPurchaseFailed(int error, string message)
    {
        PhoenixDebug.LogError("IAP", "OnPurchaseFailed: eror: " + error + " ; message: " + message);
		if (GameManager.mLoadingDialog != null)
		{
			GameManager.mLoadingDialog.FinishedLoading();
			GameManager.mLoadingDialog = null;
		}

        if (message.Contains("Item Already Owned"))
        {
            GameManager.CreateConfirmationDialog("",
                                                 MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
                                                 MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_ERROR_ALREADY_OWNED"));
        }
        else
        {
            gameManager.CreateConfirmationDialog("", MyLocalizationManager.LoadKey("_IAP_ERROR_TITLE"), MyLocalizationManager.LoadKey("_IAP_ERROR_CONTENT"));
        }

    }
    /// <summary>
    /// PURCHASE ITEM SECTION END
    /// </summary>

    #endregion

    void _OnCheckPayment(string msg)
    {
        PhoenixDebug.Log("IAP", "_OnCheckPayment CALLED - PAYMENT ID: " + msg);
		iapManager.selectedSku = null;
        
        if (string.IsNullOrEmpty(msg))
        {
            GameManager.CreateConfirmationDialog("",
                                                 MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
                                                 MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_ERROR_CANT_BUY"));
        }
        else if (msg.Contains("ERROR:"))
        {
            GameManager.CreateConfirmationDialog("",
                                                 MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
                                                 msg);
        }
        else
        {
            GameManager.FirebaseManager.SubscribeUserPayingStatus();
            string noAdsSuccessTitle = MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS");
            string noAdsSuccessContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_SUCCESS");
            dialogNoAdsPurchaseSuccess = GameManager.CreateConfirmationDialog(string.Empty, noAdsSuccessTitle, noAdsSuccessContent);
            dialogNoAdsPurchaseSuccess.confirmAction = ClampUserRole;
            dialogNoAdsPurchaseSuccess.closeAction = ClampUserRole;
            dialogNoAdsPurchaseSuccess.confirmData = msg;
        }
    }

      void ClampUserRole(string paymentID)
      {
          PhoenixDebug.Log("IAP", "ClampUserRole: " + paymentID);
          if (GameManager.mLoadingDialog != null)
          {
              PhoenixDebug.Log("IAP", "ClampUserRole - GameManager.mLoadingDialog != null - CLOSING mLoadingDialog");
             
              GameManager.mLoadingDialog.FinishedLoading();
              GameManager.mLoadingDialog = null;
          }
          AccountManager.Instance.setKeyIsEnableLocalIAP(paymentID, ClampUserRoleCallback);
          
          string removeAdsContent = string.Empty;

          if (AccountManager.Instance.IsNoAdsVersion_All)
          {
              removeAdsContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
          }
          else
          {
              removeAdsContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME");
          }

          dialogRemoveAdConfirmed = GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_REMOVE_ADS_TITLE"), removeAdsContent, CloseAllDialogsAfterBuyingNoAdsSuccess);
          PhoenixDebug.Log("IAP", "Show DialogRemoveAdConfirmed");

          PlayerPrefs.Save();
          GameSceneComponent.UpdateAds(false);
          GameSceneComponent.UpdateNoAdsButton();
          RefreshAlert();
      }

      private void ClampUserRoleCallback(string msg)
      {
          PhoenixDebug.Log("IAP", "ClampUserRoleCallback.msg: " + msg);
          if (msg.Contains("ERROR:"))
          {
              string compareMessage = msg.Substring(msg.LastIndexOf(":") + 1);
              PhoenixDebug.Log("IAP", "Cannot upgrade User's Role");
              if (compareMessage == "120")
              {
                  string header = MyLocalizationManager.LoadKey("_DIALOG_TITLE_UPDATE_USER_ERROR_ALREADY_USE");
                  string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_UPDATE_USER_ERROR_ALREADY_USE");
                  GameManager.CreateConfirmationDialog("",
                                                       header,
                                                       content);
              }
              else
              {
                  StartCoroutine(ServicesManager.Instance.checkInternetConnection(ClampUser_Error));
              }
          }
          else
          {
              string removeAdsContent = string.Empty;

              if (AccountManager.Instance.IsNoAdsVersion_All)
              {
                  removeAdsContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME");
              }
              else
              {
                  removeAdsContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
              }

              Purchase purchase = iapManager.GetPurchase(msg);
              if (purchase != null)
              {
                  PhoenixDebug.LogError("IAP", "COMSUME ITEM ON CLAIM");
                  OpenIAB.consumeProduct(purchase);
              }

              dialogRemoveAdConfirmed = GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_REMOVE_ADS_TITLE"), removeAdsContent, CloseAllDialogsAfterBuyingNoAdsSuccess);
              dialogRemoveAdConfirmed.ClosePreviousDialogs = true;

              GameSceneComponent.UpdateAds(false);
              GameSceneComponent.UpdateNoAdsButton();
              RefreshAlert();
          }
      }

      void CloseAllDialogsAfterBuyingNoAdsSuccess(string msg = "")
      {
          dialogRemoveAdConfirmed.OnCloseClicked("CLOSE_PREVIOUS_DIALOGS");
      }

      void ClampUser_Error(bool isConnected)
      {
          if (!isConnected)
          {
              ServicesManager.Instance.showConnectionError();
          }
          else
          {
              string header = MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_ERROR");
              string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_ERROR");
              GameManager.CreateConfirmationDialog("",
                                                   header,
                                                   content);
          }
        }

	public void RefreshAlert()  {
		alertNoAds.SetActive(btnNoAds.interactable && IsNoAdsAlert);
		alertNews.SetActive(AccountManager.Instance.IsNewNews);
	}

	private bool isShowingXPromoFullScreen()
	{
		return PTXPromo.m_fullScreenPlacement != null && PTXPromo.m_fullScreenPlacement.IsShowing == true;
	}

	#region Native ads section
	
	/// <summary>
	/// Check if (Can show ad):
	/// (1) - Connected
	/// (2) - Not payer
	/// </summary>
    public void ShowNativeBanner()
    {
        if (NetworkManager.Instance.IsConnect 
            && !AccountManager.Instance.IsNoAdsVersion(GameConfigs.indexGame))
        {
            PhoenixDebug.Log("ADS", "Show banner ads ShowNativeBanner");
            //If Tapdaq Xpromo has not been shown yet or is showing full screen, don't show native ads
            if (!_adManager.isTapdaqXPromoShown || isShowingXPromoFullScreen())
            {
                return;
            }

            PhoenixDebug.Log("ADS", "Show banner ads ShowNativeBanner isTapdaqXPromoShown");
            isShowingNativeBanner = true;
            _adManager.ShowLoadedBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
        }
    }

    public void HideNativeBanner()
    {
        isShowingNativeBanner = false;
        _adManager.HideLoadedBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
    }

    public void LoadNativeBanner()
    {
        _adManager.LoadBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
    }

    DialogSubscribeNews dialogSubscribe = null;

    /// <summary>
    /// Invoked after subcribe button on subscribe panel is pressed, receive email string from that dialog
    /// </summary>
    /// <param name="email"></param>
    void OnSubscribe(string email = null)
    {
        PlayerPrefs.SetInt(key_email_filled, 1);
        StartCoroutine(SubscribeNews(email));
    }

    IEnumerator SubscribeNews(string email)
    {        
        GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"));
        GameManager.mLoadingDialog.SetActiveButton(false);
        string basicAuthentication = string.Format("{0}:{1}", 
                                                   "anystring", 
                                                   "YOUR_MAILCHIMP_API_KEY");
        string url = string.Format("https://{0}.api.mailchimp.com/3.0/lists/{1}/members/",
                                   "us10",
                                   "YOUR_LIST_ID");
        WWWForm form = new WWWForm();
        form.AddField("email_address", email);
        form.AddField("status", "subscribed");

		string data = "{\"status\": \"subscribed\", \"email_address\": \"" + email + "\" }";

        PhoenixDebug.Log("Form data: " + data);
		Dictionary<string, string> headers = form.headers;
        headers["Authorization"] = "Basic " + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(basicAuthentication));

        WWW www = new WWW(url, System.Text.Encoding.ASCII.GetBytes(data), headers);

        while (!www.isDone)
        {
            yield return new WaitForSeconds(0.5f);
        }

        PhoenixDebug.Log(www.text);

        GameManager.mLoadingDialog.FinishedLoading();
        GameManager.mLoadingDialog = null;

        if (string.IsNullOrEmpty(www.error))
        {
            AccountManager.Instance.HasRequestedToHideSubscribeDialog = true;
            PhoenixDebug.Log(www.text);
            dialogSubscribe.OnCloseClicked(string.Empty);
        }
        else
        {
            gameManager.CreateConfirmationDialog(string.Empty, JsonUtility.FromJson<MailChimpResult>(www.text).title, false);
            PhoenixDebug.Log(www.error);
            PhoenixDebug.Log(www.text);
        }
    }

	[Serializable]
	public class MailChimpResult {
	    public string type;
	    public string title;
	    public string status;
	    public string detail;
	    public string instance;
	}

    #endregion
}
