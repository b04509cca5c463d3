/*
 * Builds the settings dialog and routes each button to its action: sound, cloud save and
 * notification toggles, sub-dialogs opened through the dialog opener, an invite share intent,
 * purchase restore, and a contact webview. Start decides which buttons are visible from the
 * current scene, the GDPR region and the account's age state. OnEnable and Update together keep
 * the labels current: the sound and cloud labels are rebuilt once a second, and the scroll view is
 * reset shortly after the dialog opens. Preconfigure, called by whoever opens the dialog, supplies
 * the scene and music clip that the sound and restore handlers need. Network-dependent handlers
 * register themselves as the retry callback before showing a no-internet dialog.
 */
using static EnumCollection;
using CaldeZa;
using MyClasses;
using System.Collections.Generic;
using GoLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class DialogSettings : BaseGameDialog
{
    public delegate void OnBtnFBInviteClicked(GameObject sender);

    public Button btnClose;

    public DialogControls mPrefabDialogControl;

    public DialogControllerMapping mPrefabDialogControllerMapping;

    public DialogInformation mPrefabDialogInformation;

    public DialogSendMessage mPrefabDialogSendMessage;

    public DialogGraphicsSettings mPrefabDialogGraphicSettings;

    public DialogSelectGameVersion mPrefabDialogSelectGameVersion;

    public DialogAgeGate mPrefabDialogAgeGate;

    public DialogWithdrawConsent mPrefabDialogWithdrawConsent;

    public GameObject mBtnGooglePlus;

    public GameObject mBtnGameCenter;

    public GameObject mBtnRestorePurchase;

    public GameObject mBtnControlSettings;

    public GameObject mBtnGraphicSettings;

    public GameObject mBtnFilter;

    public GameObject mBtnEditAge;

    public GameObject mBtnGameVersion;

    public GameObject mBtnInvite;

    public GameObject mBtnSendMessage;

    public GameObject mBtnInformation;

    public GameObject mBtnNotification;

    public GameObject mBtnWithdrawConsent;

    /// <summary>
    /// If this is not assigned in the Inspector, Start searches for it under the root "Canvas"
    /// object.
    /// </summary>
    public GameObject mWebviewDorbetor;

    private RectTransform mWebviewRectTrans;

    private GameObject mIconLoading;

    public MyUGUIScrollView mScrollView;

    public Transform mGroupButton;

    public Text mTxtCloud;

    public Text mTxtSound;

    public Text mTxtGraphicFilter;

    public Text mTxtNotification;

    public OnBtnFBInviteClicked onBtnFBInvitedClicked;

    private MediaPlayerCtrl mMediaPlayerCtrl;

    private BaseGameScene mCurScene;

    private AudioClip mCurAudioClip;

    /// <summary>
    /// Countdown in seconds until the scroll view is moved back to its start; OnEnable sets it to
    /// 0.1.
    /// </summary>
    private float mTimeScroll;

    /// <summary>
    /// Countdown in seconds until the next _Refresh; Update resets it to 1 each time it runs out.
    /// </summary>
    private float mTimeRefresh;

    [Inject]
    private PhoenixSDK Sdk;
    /// <summary>
    /// Set on the first Update so the navigation handler is told about this dialog only once.
    /// </summary>
    private bool issetnavigation;

    private void Start()
    {
        mBtnGooglePlus.SetActive(true);
        mBtnGameCenter.SetActive(false);
        // Selects the first button so controller or keyboard navigation has a starting point.
        EventSystem.current.SetSelectedGameObject(mBtnGooglePlus);
        // The control settings button stays visible only when there is no main menu scene and a
        // play scene exists. Unity runs OnEnable before Start on the first activation, so this
        // choice holds until the dialog is re-enabled, when OnEnable hides the button again.
        if ((bool)gameManager.MainMenuScene)
        {
            mBtnControlSettings.SetActive(false);
        }
        else if ((bool)gameManager.PlayGameScene)
        {
            mBtnControlSettings.SetActive(true);
        }

        this.mBtnGameVersion.SetActive(false);

        // There are three cases: outside the GDPR region both buttons are hidden, an adult inside
        // the region gets withdraw consent, and an under-age user inside the region gets edit age.
        if (!GameConfigs.IsInGDPRRegion)
        {
            mBtnEditAge.SetActive(false);
            mBtnWithdrawConsent.SetActive(false);
        } else if (GameConfigs.IsInGDPRRegion && !AccountManager.Instance.IsUnderAge)
        {
            mBtnEditAge.SetActive(false);
            mBtnWithdrawConsent.SetActive(true);
            mBtnWithdrawConsent.GetComponentInChildren<Text>().text = mBtnWithdrawConsent.GetComponentInChildren<Text>().text.ToUpper();
        }
        else
        {

            mBtnEditAge.SetActive(true);
            mBtnEditAge.GetComponentInChildren<Text>().text = mBtnEditAge.GetComponentInChildren<Text>().text.ToUpper();
            mBtnWithdrawConsent.SetActive(false);
        }

        // The webview container must have "NewsWebview" and "IconLoading" children; the loading
        // icon starts hidden.
        if (mWebviewDorbetor == null)
        {
            mWebviewDorbetor = MyUtilities.FindChildObject(MyUtilities.FindRootObject("Canvas"), "WebviewDorbetor");
            mWebviewRectTrans = MyUtilities.FindChildObject(mWebviewDorbetor, "NewsWebview").GetComponent<RectTransform>();
            mIconLoading = MyUtilities.FindChildObject(mWebviewDorbetor, "IconLoading");
            if (mIconLoading != null)
            {
                mIconLoading.SetActive(false);
            }
        }

        mBtnGraphicSettings.SetActive(true);

        mBtnFilter.SetActive(false);

        if (AccountManager.Instance.IsUnderAge)
        {
            //Hide button
            mBtnNotification.SetActive(false);
        } else
        {
            // The label shows whether push notifications are currently enabled.
            mTxtNotification.text = MyLocalizationManager.LoadKey(PushNotificationManager.IsNotificationEnabled ? "_SETTINGS_NOTIFICATION_ON" : "_SETTINGS_NOTIFICATION_OFF");
        }

        mBtnInvite.SetActive(false);
    }

    private void OnEnable()
    {
        if (mMediaPlayerCtrl == null)
        {
            mMediaPlayerCtrl = Object.FindObjectOfType<MediaPlayerCtrl>();
        }
        _Refresh();
        mTimeScroll = 0.1f;
        mTimeRefresh = 1f;
        mBtnControlSettings.SetActive(false);
    }
    private void Update()
    {
        if (!issetnavigation)
        {
            issetnavigation = true;
            ControlNavigationHandler.Instance.SetNewStateName(this.gameObject);
        }
        if (mTimeScroll > 0f)
        {
            // Time.deltaTime is subtracted each frame, so at 60 fps the 0.1 s delay ends after
            // about six frames; the scroll then takes 0.2 s.
            mTimeScroll -= Time.deltaTime;
            if (mTimeScroll <= 0f)
            {
                mScrollView.MoveToStart(0.2f);
            }
        }
        if (mTimeRefresh > 0f)
        {
            mTimeRefresh -= Time.deltaTime;
            if (mTimeRefresh <= 0f)
            {
                // The timer goes back to a full 1 second and does not carry over the overshoot, so
                // refreshes come a little more than one second apart.
                mTimeRefresh = 1f;
                _Refresh();
            }
        }
    }

    public void Preconfigure(BaseGameScene curGameScene, AudioClip curAudioClip, string dialogTitle, List<SettingsType> settingsTypeActiveList = null)
    {
        mCurScene = curGameScene;
        mCurAudioClip = curAudioClip;
        foreach (SettingsType value in System.Enum.GetValues(typeof(SettingsType)))
        {
            // Each SettingsType value is used as a child index of mGroupButton, so the enum order
            // has to match the child order: the value 2 maps to the third child, and mGroupButton
            // needs more children than the largest enum value.
            GameObject button = mGroupButton.GetChild((int)value).gameObject;
            if (button != null)
            {
                // A null list shows every button; otherwise only the listed types are shown.
                button.SetActive(settingsTypeActiveList == null || settingsTypeActiveList.Contains(value));
                if (value == SettingsType.CloudSave)
                {
                    // Cloud save is hidden no matter what the list says.
                    button.SetActive(false);
                }
            }
        }
    }

    public void _Refresh()
    {
        if (gameManager == null)
        {
            // The game manager is found by the name of its instantiated object when it has not
            // been set yet.
            gameManager = GameObject.Find("GameCore(Clone)").GetComponent<GameManager>();
        }
        // The cloud label reads ON only when the user is authenticated and cloud save is turned
        // on.
        mTxtCloud.text = MyLocalizationManager.LoadKey(((AccountManager.Instance.IsAuthenticated && AccountManager.Instance.IsCloudSave) ? "_SETTINGS_CLOUD_ON" : "_SETTINGS_CLOUD_OFF"));
        mTxtSound.text = MyLocalizationManager.LoadKey((gameManager.SOUND_ENABLE ? "_SETTINGS_MUSIC_ON" : "_SETTINGS_MUSIC_OFF"));
    }

    public void OnClickClose()
    {
        OnCloseClicked("true", BUTTON_ACTION_CLOSE);
    }

    /// <summary>
    /// The bool parameter is not read; it lets this method be stored as NetworkManager's retry
    /// callback and called again once the connection comes back.
    /// </summary>
    public void OnClickInvite(bool isConnected)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            NetworkManager.Instance.onRetryCallback = OnClickInvite;
            gameManager.CreateNoInternetSignInRequiredDialog(NetworkManager.Instance.OnConnectionRetry, null, "SignInFB", true);
        }
        else
        {
            OnInviteClick(string.Empty);
        }
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    /// <summary>
    /// Shares the SDK's invite link as plain text through an Android ACTION_SEND intent started
    /// from Unity's current activity, so it depends on the Android Java bridge.
    /// </summary>
    private void OnInviteClick(string data)
    {
        string link = Sdk.GenerateLinkInviteFriend();
        AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
        AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
        intentObject.Call<AndroidJavaObject>("setAction", new object[] { intentClass.GetStatic<string>("ACTION_SEND") });
        intentObject.Call<AndroidJavaObject>("setType", new object[] { "text/plain" });
        intentObject.Call<AndroidJavaObject>("putExtra", new object[]{
            intentClass.GetStatic<string>("EXTRA_TEXT"),
            link
        });
        var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        currentActivity.Call("startActivity", intentObject);
    }

    public void OnClickCloud()
    {
        // The toggle needs both a signed-in account and a valid access token. If either is
        // missing, an offline user gets the retry dialog and an online user gets the sign-in
        // prompt.
        if ((AccountManager.Instance.IsAuthenticated && ServicesManager.Instance.isAccessTokenValid()))
        {
            AccountManager.Instance.IsCloudSave = !AccountManager.Instance.IsCloudSave;
            _Refresh();
        }
        else if (!NetworkManager.Instance.IsConnect)
        {
            // The lambda adapts this parameterless method to the retry callback's bool signature.
            NetworkManager.Instance.onRetryCallback = isConnected => OnClickCloud();
            gameManager.CreateNoInternetSignInRequiredDialog(NetworkManager.Instance.OnConnectionRetry, null);
        }
        else
        {
            ServicesManager.Instance.ShowRequiredSignIn();
        }
    }

    public void OnClickSound()
    {
        // The new sound state is saved first, so every read of SOUND_ENABLE below sees the value
        // after the toggle.
        gameManager.SaveSoundSetting(!gameManager.SOUND_ENABLE);
        mTxtSound.text = MyLocalizationManager.LoadKey((gameManager.SOUND_ENABLE ? "_SETTINGS_MUSIC_ON" : "_SETTINGS_MUSIC_OFF"));
        // When the sound is turned back on, music only resumes if Preconfigure supplied a clip.
        if (mCurScene != null)
        {
            if (!gameManager.SOUND_ENABLE)
            {
                mCurScene.StopMusic();
            }
            else if (mCurAudioClip != null)
            {
                mCurScene.PlayMusic(mCurAudioClip);
            }
        }
        if (mMediaPlayerCtrl != null)
        {
            // Video playback is muted or unmuted to match, at full volume or zero.
            mMediaPlayerCtrl.SetVolume(gameManager.SOUND_ENABLE ? 1f : 0f);
        }
        _Refresh();
    }

    public void OnButtonGraphicsSettingsPressed()
    {
        gameManager.DIALOG_OPENER.OpenDialog(mPrefabDialogGraphicSettings, null);
    }

    public void OnClickRestore(bool isConnected)
    {
        // Checks run in order: if no-ads is already owned, an info dialog is shown; if offline,
        // the retry dialog is shown; otherwise the restore starts. Without a scene from
        // Preconfigure the last step does nothing.
        bool isNoAdsVersion_All = AccountManager.Instance.IsNoAdsVersion_All;
        if (isNoAdsVersion_All)
        {
            string titleData = MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_NO_ADS_ALREADY");
            string contentData = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_NO_ADS_ALREADY");
            gameManager.CreateConfirmationDialog(string.Empty, titleData, contentData);
        }
        else if (!NetworkManager.Instance.IsConnect)
        {
            NetworkManager.Instance.onRetryCallback = OnClickRestore;
            gameManager.CreateNoInternetSignInRequiredDialog(NetworkManager.Instance.OnConnectionRetry, null);
        }
        else if (mCurScene != null && mCurScene.GameSceneComponent != null)
        {
            if ((bool)gameManager.PlayGameScene)
            {
                // The play scene's skipShowingAdOnResume flag is set before the restore starts.
                gameManager.PlayGameScene.skipShowingAdOnResume = true;
            }

            mCurScene.GameSceneComponent.RestorePurchase();
        }
    }

    public void OnClickControl()
    {
        // Touch players get the controls dialog; a physical controller gets the controller
        // mapping dialog.
        if (GameInputController.currentInputMode == GameInputController.InputMode.TOUCH)
        {
            gameManager.DIALOG_OPENER.OpenDialog(mPrefabDialogControl,null);
        }
        else
        {
            gameManager.DIALOG_OPENER.OpenDialog(mPrefabDialogControllerMapping,null);
        }
    }

    public void OnClickInformation(bool isConnected)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            NetworkManager.Instance.onRetryCallback = OnClickInformation;
            gameManager.CreateNoInternetDialog(string.Empty, NetworkManager.Instance.OnConnectionRetry);
            return;
        }

        gameManager.DIALOG_OPENER.OpenDialog(mPrefabDialogInformation, null);
    }

    public void OnClickSendMessage(bool isConnected)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            NetworkManager.Instance.onRetryCallback = OnClickSendMessage;
            gameManager.CreateNoInternetDialog(string.Empty, NetworkManager.Instance.OnConnectionRetry);
        }
        else
        {
            WebviewManager webviewLinks = GameObject.FindObjectOfType<WebviewManager>();
            PhoenixDebug.Log("WEBVIEW", "REQUESTED LINK: " + webviewLinks.LinkContact);
            // Moving the container to the last sibling makes it draw above the other children of
            // its parent.
            mWebviewDorbetor.transform.SetAsLastSibling();
            mWebviewDorbetor.SetActive(true);
            // The webview is drawn inside the NewsWebview rect, and closing it calls
            // OnCloseWebview, which hides the container and the loading icon again.
            webviewLinks.Show(webviewLinks.LinkContact, mWebviewRectTrans, true, false, false, () => OnCloseWebview(), null);
            OnEnableIconLoading(true);
        }

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    private void OnCloseWebview()
    {
        if (mWebviewDorbetor != null)
        {
            mWebviewDorbetor.SetActive(false);
        }
        OnEnableIconLoading(false);

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CLOSE);
        }
    }

    private void OnEnableIconLoading(bool status)
    {
        if (mIconLoading != null)
        {
            mIconLoading.SetActive(status);
        }
    }

    public void OnClickChangeAge()
    {
        // The opened dialog is cast to its concrete type so its close flags can be set; with both
        // false, neither the back button nor an indirect close dismisses it.
        DialogAgeGate dialogAgeGate = (DialogAgeGate)gameManager.DIALOG_OPENER.OpenDialog(mPrefabDialogAgeGate, null);
        dialogAgeGate.CanBeClosedByPhysicalBackBtn = false;
        dialogAgeGate.CanBeClosedIndirectly = false;
    }

    public void OnClickWithdrawConsent()
    {
        DialogWithdrawConsent dialogWithdrawConsent = (DialogWithdrawConsent)gameManager.DIALOG_OPENER.OpenDialog(mPrefabDialogWithdrawConsent, null);
        dialogWithdrawConsent.CanBeClosedByPhysicalBackBtn = false;
        dialogWithdrawConsent.CanBeClosedIndirectly = false;
    }

    public void OnGameVersionButtonSelected()
    {
        GameManager.DIALOG_OPENER.OpenDialog(mPrefabDialogSelectGameVersion, null);
    }

    public void OnNotificationTogglePressed()
    {
        // The flag is flipped first, and the branch below then follows the new value.
        PushNotificationManager.IsNotificationEnabled = !PushNotificationManager.IsNotificationEnabled;

        if (!PushNotificationManager.IsNotificationEnabled)
        {
            GameManager.FirebaseManager.ClearToken();
            // The coroutine is started on the FirebaseManager object, not on this dialog, so it
            // keeps running after this dialog is closed or disabled.
            GameManager.FirebaseManager.StartCoroutine(GameManager.FirebaseManager.UnsubscribeAll());
        }
        else
        {
            GameManager.FirebaseManager.SetToken();
            GameManager.FirebaseManager.StartCoroutine(GameManager.FirebaseManager.SubscribeTopics());
        }
        mTxtNotification.text = MyLocalizationManager.LoadKey(PushNotificationManager.IsNotificationEnabled ? "_SETTINGS_NOTIFICATION_ON" : "_SETTINGS_NOTIFICATION_OFF");
    }

    public void OnClickDorbetorShopButton()
    {
        string dorbetorShopLink = string.Empty;

        // The link is fixed and opens in the device's external browser.
        dorbetorShopLink = "https://shop.example/#utm_medium=Banner&utm_campaign=shining_bundle";

        Application.OpenURL(dorbetorShopLink);

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }
}
