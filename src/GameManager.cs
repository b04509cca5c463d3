/*
 * Acts as an app-wide hub kept alive across scene loads: it holds the sound setting and the
 * rate-us and subscribe counters, and builds the game's common dialogs. Most Create methods look
 * up a DialogOpener on first use, open a prefab through it, then fill the returned dialog's texts
 * and callbacks. They return null when the opener refuses because the current scene is missing or
 * still loading. On enable the stored app version is compared with the running one, and after an
 * update the prompt counters are reset. Scene references are assigned from outside, and
 * CurrenetScene picks among them.
 */
using Firebase.Analytics;
using DragonU3DSDK;
using MyClasses;
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Zenject;
using Phoenix.IAP;

public class GameManager : MonoBehaviour
{
    public enum PlayingMode
    {
        None,
        Single,
        Multiplayer_Local,
        Multiplayer_Online,
    }

    /// <summary>
    /// Chooses the app-open rule in ShouldShowRateUsDialog: exactly 2 opens for MainMenu, 3 or more
    /// for CloudSave.
    /// </summary>
    public enum RateUsPlacement
    {
        MainMenu,
        CloudSave
    }

    [Inject]
    private AnalyticsManager mAnalyticsManager;

    private PlayingMode modePlay;
    private PhoenixManager phoenixManager;
    public static bool isPremiumUser;
    private string loadFilePath;

    public static bool usingCloudSave = true;
    public static bool usingCompression = true;

    private DialogOpener mDialogOpener;

    /// <summary>
    /// Set only by CheckIfGameHasBeenUpdated and never cleared here, so once true it stays true
    /// while this object lives.
    /// </summary>
    private bool hasJusBeenUpdated;

    private SplashScene splashScene;
    private ChooseGameScene chooseGameScene;
    private MainMenuScene mainMenuScene;
    private PlayGameScene playGameScene;

    private FirebaseManager firebaseManager;

    /// <summary>
    /// The dialog prefabs are handed to DialogOpener.OpenDialog, which instantiates a copy each
    /// time; these fields are never reassigned in this class.
    /// </summary>
    public DialogLoading mLoadingWaitingDialog;
    public static DialogLoading mLoadingDialog;
    /// <summary>
    /// Default two-button prefab; prefabDialog2Options replaces it only when CreateYesNoDialog
    /// receives the customData "usedialog2options".
    /// </summary>
    public Dialog2Buttons m2ButtonsDialog;
    public Dialog2Buttons prefabDialog2Options;
    public DialogConfirmation mConfirmDialog;
    public Dialog2Buttons mRewindAdsIAPDialog;

    public DialogSubscribeNews mSubscribeNewsDialog;

    public DialogSelectGameVersion mPrefabDialogGameVersion;

    /// <summary>
    /// Awake runs before OnEnable, so the sound setting and configuration are in place before the
    /// update check there. Config loading is skipped when GameConfigs.configLoaded is already true,
    /// and DontDestroyOnLoad keeps this object and its cached fields across scene loads.
    /// </summary>
    private void Awake()
    {
        loadFilePath = string.Empty;
        LoadSoundSetting();
        if (!GameConfigs.configLoaded)
        {
            GameConfigs.LoadConfig();
        }
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The update check must come first, because the resets below depend on the flag it sets. After
    /// an update, the subscribe count, rated flag, shown flag and rate-us count are zeroed, so both
    /// prompts can appear again for the new version.
    /// </summary>
    private void OnEnable()
    {
        CheckIfGameHasBeenUpdated();
        if (HasJustBeenUpdated)
        {
            DialogSubscribeShownCount = 0;
            HasRated = false;
            HasShowedRateUsDialog = false;
            RateUsCount = 0;
        }

        // Looked up only here, so the FirebaseManager property returns null if none existed when
        // this object was enabled.
        firebaseManager = FindObjectOfType<FirebaseManager>();
        ActiveController.LoadMappingData(false);
    }

    #region Audio Setting
    private bool soundSetting = true;

    /// <summary>
    /// PlayerPrefs key holding 1 for on and 0 for off; a missing key reads as 1, so sound starts
    /// enabled on a first run.
    /// </summary>
    private string soundPref = "SoundSetting";

    private void LoadSoundSetting()
    {
        int setting = PlayerPrefs.GetInt(soundPref, 1);
        // Any stored value other than 1, such as 2 or -1, counts as off.
        soundSetting = setting == 1 ? true : false;
        EnableAudioLib(soundSetting);
    }

    /// <summary>
    /// Updates the field, writes and saves PlayerPrefs at once, then applies the setting, so
    /// SOUND_ENABLE and storage agree immediately.
    /// </summary>
    public void SaveSoundSetting(bool enable)
    {
        soundSetting = enable;
        PlayerPrefs.SetInt(soundPref, soundSetting ? 1 : 0);
        PlayerPrefs.Save();
        EnableAudioLib(soundSetting);
    }

    private void EnableAudioLib(bool enable)
    {
    }

    public bool SOUND_ENABLE
    {
        get { return soundSetting; }
    }



    #endregion
    #region Dialog
    public string ACTIVE_GAME_LANGUAGE = "EN";

    /// <summary>
    /// Refreshes the cached opener after each scene load. If the new scene has none, the field
    /// becomes null and the Create methods search again on their next call.
    /// </summary>
    public void OnLevelWasLoaded(int level)
    {
        mDialogOpener = FindObjectOfType<DialogOpener>();
    }

    /// <summary>
    /// customData doubles as a prefab switch: only the exact string "usedialog2options" selects
    /// prefabDialog2Options, and whichever prefab is used gets the same string in OnOpen. A null
    /// callback leaves the dialog's existing action untouched. When OpenDialog returns null,
    /// nothing is filled in and null is returned.
    /// </summary>
    public Dialog2Buttons CreateYesNoDialog(string customData, string title, string content, string PositiveButtonName, string NegativeButtonName, System.Action<string> onPositiveButtonClicked = null, System.Action<string> onNegativeButtonClicked = null, bool showCloseButton = true, bool closeWithEscape = true, System.Action<string> onCloseButtonClicked = null)
    {
        if (mDialogOpener == null)
        {
            mDialogOpener = FindObjectOfType<DialogOpener>();
        }
        Dialog2Buttons dialog = null;
        if (customData == "usedialog2options")
        {
            dialog = (Dialog2Buttons)mDialogOpener.OpenDialog(prefabDialog2Options, customData);
        }
        else
        {
            dialog = (Dialog2Buttons)mDialogOpener.OpenDialog(m2ButtonsDialog, customData);
        }
        if (dialog != null)
        {
            // Back-button closing is turned off while the fields are filled, and it is set from
            // closeWithEscape as the last step.
            dialog.CanBeClosedByPhysicalBackBtn = false;
            dialog.txtTitle.text = title;
            dialog.txtContent.text = content;
            dialog.txtButtonNamePositive.text = PositiveButtonName;
            dialog.txtButtonNameNegative.text = NegativeButtonName;

            if (onPositiveButtonClicked != null)
            {
                dialog.positiveAction = onPositiveButtonClicked;
            }

            if (onNegativeButtonClicked != null)
            {
                dialog.negativeAction = onNegativeButtonClicked;
            }

            if (onCloseButtonClicked != null)
            {
                dialog.closeAction = onCloseButtonClicked;
            }

            dialog.ActiveCloseButton(showCloseButton);
            dialog.CanBeClosedByPhysicalBackBtn = closeWithEscape;
        }
        return dialog;
    }

    /// <summary>
    /// Texts come from localization keys, not arguments. The negative callback is also installed as
    /// the close callback, so the close button, which is always shown, acts like Cancel.
    /// </summary>
    public Dialog2Buttons CreateNoInternetDialog(string customData, System.Action<string> onPositiveButtonClicked = null, System.Action<string> onNegativeButtonClicked = null, bool closeWithEscape = true)
    {
        if (mDialogOpener == null)
        {
            mDialogOpener = FindObjectOfType<DialogOpener>();
        }
        Dialog2Buttons dialog = (Dialog2Buttons)mDialogOpener.OpenDialog(m2ButtonsDialog, customData);
        if (dialog != null)
        {
            dialog.CanBeClosedByPhysicalBackBtn = false;
            dialog.txtTitle.text = MyLocalizationManager.LoadKey("_DIALOG_TITLE_NO_INTERNET");
            dialog.txtContent.text = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NO_INTERNET");
            dialog.txtButtonNameNegative.text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");
            dialog.txtButtonNamePositive.text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_TRY_AGAIN");

            if (onPositiveButtonClicked != null)
            {
                dialog.positiveAction = onPositiveButtonClicked;
            }

            if (onNegativeButtonClicked != null)
            {
                dialog.negativeAction = onNegativeButtonClicked;
                dialog.closeAction = onNegativeButtonClicked;
            }
            dialog.ActiveCloseButton(true);
            dialog.CanBeClosedByPhysicalBackBtn = closeWithEscape;
        }
        return dialog;
    }

    /// <summary>
    /// Single-button variant on mConfirmDialog with empty data. A missing opener and a refused open
    /// are each logged as errors, and both return null.
    /// </summary>
    public DialogConfirmation CreateNoInternetDialog(System.Action<string> confirmAction = null)
    {
        if (mDialogOpener == null)
        {
            mDialogOpener = FindObjectOfType<DialogOpener>();
        }
        if (mDialogOpener != null)
        {
            DialogConfirmation confirmation = (DialogConfirmation)mDialogOpener.OpenDialog(mConfirmDialog, string.Empty);
            if (confirmation != null)
            {
                confirmation.txtTitle.text = MyLocalizationManager.LoadKey("_DIALOG_TITLE_NO_INTERNET");
                confirmation.txtContent.text = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NO_INTERNET");
                confirmation.txtPositiveButton.text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_TRY_AGAIN");
                if (confirmAction != null)
                {
                    confirmation.confirmAction = confirmAction;
                }
                return confirmation;
            }
            else
            {
                Debug.LogError("Dialog is null");
            }
        }
        else
        {
            Debug.LogError("Dialog Opener is null");
        }
        return null;
    }

    /// <summary>
    /// "SignInFB" and "OnlyInternetRequired" select their own body text; null or any other
    /// customData falls back to the Android text. As in CreateNoInternetDialog, Cancel and the
    /// close button share one callback.
    /// </summary>
    public Dialog2Buttons CreateNoInternetSignInRequiredDialog(System.Action<string> onPositiveButtonClicked = null, System.Action<string> onNegativeButtonClicked = null, string customData = null, bool closeWithEscape = true)
    {
        if (mDialogOpener == null)
        {
            mDialogOpener = FindObjectOfType<DialogOpener>();
        }
        Dialog2Buttons dialog = (Dialog2Buttons)mDialogOpener.OpenDialog(m2ButtonsDialog, customData);
        if (dialog != null)
        {
            dialog.CanBeClosedByPhysicalBackBtn = false;
            dialog.txtTitle.text = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NO_INTERNET_SIGN_IN_REQUIRED");
            if (customData != null && customData.Equals("SignInFB"))
                dialog.txtContent.text = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NO_INTERNET_SIGN_IN_REQUIRED_FB");
            else if (customData != null && customData.Equals("OnlyInternetRequired"))
                dialog.txtContent.text = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NO_INTERNET_SIGN_IN_REQUIRED_IOS");
            else
                dialog.txtContent.text = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NO_INTERNET_SIGN_IN_REQUIRED_ANDROID");
            dialog.txtButtonNameNegative.text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");
            dialog.txtButtonNamePositive.text = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_TRY_AGAIN");

            if (onPositiveButtonClicked != null)
            {
                dialog.positiveAction = onPositiveButtonClicked;
            }

            if (onNegativeButtonClicked != null)
            {
                dialog.negativeAction = onNegativeButtonClicked;
                dialog.closeAction = onNegativeButtonClicked;
            }
            dialog.ActiveCloseButton(true);
            dialog.CanBeClosedByPhysicalBackBtn = closeWithEscape;
        }
        return dialog;
    }


    /// <summary>
    /// Loading dialogs never close with the back button, and the optional cancel callback goes to
    /// loadingCancelAction. CloseAllLoadingDialogs closes every open one.
    /// </summary>
    public DialogLoading CreateLoadingDialog(string customData, string title, System.Action<string> onCancelAction = null)
    {
        if (mDialogOpener == null)
        {
            mDialogOpener = FindObjectOfType<DialogOpener>();
        }
        DialogLoading dialog = (DialogLoading)mDialogOpener.OpenDialog(mLoadingWaitingDialog, customData);
        if (dialog != null)
        {
            dialog.CanBeClosedByPhysicalBackBtn = false;
            dialog.txtTitle.text = title;
            if (onCancelAction != null)
            {
                dialog.loadingCancelAction = onCancelAction;
            }
            return dialog;
        }
        return null;
    }

    /// <summary>
    /// A missing opener and a refused open are logged separately; either way null is returned and
    /// confirmAction is not stored.
    /// </summary>
    public DialogConfirmation CreateConfirmationDialog(string customData, string title, string content, System.Action<string> confirmAction = null)
    {
        if (mDialogOpener == null)
        {
            mDialogOpener = FindObjectOfType<DialogOpener>();
        }
        if (mDialogOpener != null)
        {
            DialogConfirmation confirmation = (DialogConfirmation)mDialogOpener.OpenDialog(mConfirmDialog, customData);
            if (confirmation != null)
            {
                confirmation.txtTitle.text = title;
                confirmation.txtContent.text = content;
                if (confirmAction != null)
                {
                    confirmation.confirmAction = confirmAction;
                }
                return confirmation;
            }
            else
            {
                Debug.LogError("Dialog is null");
            }
        }
        else
        {
            Debug.LogError("Dialog Opener is null");
        }
        return null;
    }

    /// <summary>
    /// Same flow as CreateConfirmationDialog, plus a visible close button wired to closeAction;
    /// failures return null without a log entry.
    /// </summary>
    public DialogConfirmation CreateConfirmationDialogWithCloseButton(string customData, string title, string content, System.Action<string> confirmAction, System.Action<string> closeAction)
    {
        if (mDialogOpener == null)
        {
            mDialogOpener = FindObjectOfType<DialogOpener>();
        }
        if (mDialogOpener != null)
        {
            DialogConfirmation confirmation = (DialogConfirmation)mDialogOpener.OpenDialog(mConfirmDialog, customData);
            if (confirmation != null)
            {
                confirmation.ActiveCloseButton(true);
                confirmation.txtTitle.text = title;
                confirmation.txtContent.text = content;
                if (confirmAction != null) {
                    confirmation.confirmAction = confirmAction;
                }

                if (closeAction != null) {
                    confirmation.closeAction = closeAction;
                }
                return confirmation;
            }
        }
        return null;
    }

    /// <summary>
    /// The header is hidden only when showHeader is false; no title text is set in either case.
    /// </summary>
    public DialogConfirmation CreateConfirmationDialog(string customData, string content, bool showHeader, System.Action<string> confirmAction = null)
    {
        if (mDialogOpener == null)
        {
            mDialogOpener = FindObjectOfType<DialogOpener>();
        }
        if (mDialogOpener != null)
        {
            DialogConfirmation confirmation = (DialogConfirmation)mDialogOpener.OpenDialog(mConfirmDialog, customData);
            if (confirmation != null)
            {
                if (!showHeader)
                {
                    confirmation.SetHeaderVisibility(false);
                }
                confirmation.txtContent.text = content;
                if (confirmAction != null)
                {
                    confirmation.confirmAction = confirmAction;
                }
                return confirmation;
            }
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Get the parent Dialog this game uses
    /// </summary>
    public DialogOpener DIALOG_OPENER
    {
        // Shares the cache used by the Create methods and fills it on first access; it is still
        // null when the scene has no DialogOpener.
        get
        {
            if (mDialogOpener == null)
            {
                mDialogOpener = FindObjectOfType<DialogOpener>();
            }
            return mDialogOpener;
        }
    }

    public PlayingMode ModePlay
    {
        get
        {
            return modePlay;
        }
        set
        {
            modePlay = value;
        }
    }

    public string LoadFilePath
    {
        get
        {
            return loadFilePath;
        }
        set
        {
            loadFilePath = value;
        }
    }

    public bool HasJustBeenUpdated
    {
        get
        {
            return hasJusBeenUpdated;
        }
    }

    public SplashScene SplashScene
    {
        get
        {
            return splashScene;
        }
        set
        {
            splashScene = value;
        }
    }

    public ChooseGameScene ChooseGameScene
    {
        get
        {
            return chooseGameScene;
        }
        set
        {
            chooseGameScene = value;
        }
    }

    public MainMenuScene MainMenuScene
    {
        get
        {
            return mainMenuScene;
        }
        set
        {
            mainMenuScene = value;
        }
    }

    public PlayGameScene PlayGameScene
    {
        get
        {
            return playGameScene;
        }
        set
        {
            playGameScene = value;
        }
    }

    /// <summary>
    /// Order of preference is ChooseGameScene, then MainMenuScene, then PlayGameScene, which is
    /// returned even when null. Because != null uses Unity's object comparison, a destroyed scene
    /// component counts as missing. Example: ChooseGameScene null with MainMenuScene and
    /// PlayGameScene set gives MainMenuScene.
    /// </summary>
    public BaseGameScene CurrenetScene
    {
        get
        {
            if (chooseGameScene != null)
            {
                return chooseGameScene;
            }
            else if (mainMenuScene != null)
            {
                return mainMenuScene;
            }
            else
            {
                return playGameScene;
            }
        }
    }

    public FirebaseManager FirebaseManager
    {
        get
        {
            return firebaseManager;
        }
    }

    /// <summary>
    /// Backed by PlayerPrefs, so every read and write goes to storage. It is incremented by
    /// CreateRateUsDialog and zeroed after an update.
    /// </summary>
    public int RateUsCount
    {
        get { return PlayerPrefs.GetInt("RateUsCount", 0); }
        set { PlayerPrefs.SetInt("RateUsCount", value); }
    }

    /// <summary>
    /// Stored as 1 or 0, and any positive stored value reads as true. Set by OpenAppStore_Review
    /// and cleared after an update.
    /// </summary>
    public bool HasRated
    {
        get { return PlayerPrefs.GetInt("HasRated", 0) > 0; }
        set { PlayerPrefs.SetInt("HasRated", (value ? 1 : 0)); }
    }

    /// <summary>
    /// Held in memory only, unlike the flags around it, so it starts false on every launch. Once
    /// CreateRateUsDialog sets it, ShouldShowRateUsDialog refuses for the rest of the run.
    /// </summary>
    public bool HasShowedRateUsDialog;

    /// <summary>
    /// Returns false once HasRated or HasShowedRateUsDialog is set. While RateUsCount is 0, more
    /// than 3 app opens passes at any placement; otherwise MainMenu needs exactly 2 opens and
    /// CloudSave 3 or more. Examples: count 0 and 5 opens gives true anywhere; count 1 and 5 opens
    /// gives false for MainMenu and true for CloudSave; count 0 and 2 opens gives true only for
    /// MainMenu.
    /// </summary>
    public bool ShouldShowRateUsDialog(RateUsPlacement placement)
    {
        if (HasRated || HasShowedRateUsDialog)
            return false;

        int appOpen = mAnalyticsManager.CacheCountAppOpen;
        if (RateUsCount == 0)
        {
            if (appOpen > 3)
            {
                return true;
            }
        }

        if (placement == RateUsPlacement.MainMenu && appOpen == 2)
        {
            return true;
        }

        if (placement == RateUsPlacement.CloudSave && appOpen >= 3)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Open the app store having this app Id (Product Id)
    /// </summary>
    public void OpenAppStore_Review(string data = null)
    {
        // Marked as rated before leaving for the store, so the prompt will not return even if no
        // review is written.
        HasRated = true;
        if (PlayGameScene)
        {
            PlayGameScene.skipShowingAdOnResume = true;
        }
        Application.OpenURL("market://details?id=" + Application.identifier);
    }

    /// <summary>
    /// The localized content is a format string whose {0} receives Application.productName. The
    /// count and shown flag advance before the dialog is created, so they change even if the opener
    /// refuses. The fixed JSON customData is not "usedialog2options", so m2ButtonsDialog is used
    /// and the JSON reaches the dialog through OnOpen.
    /// </summary>
    public Dialog2Buttons CreateRateUsDialog(System.Action<string> onRateButtonClicked, System.Action<string> onFeedbackButtonClicked, System.Action<string> onCloseButtonClicked)
    {
        string title = MyLocalizationManager.LoadKey("_RATE_APP_TITLE");
        string content = MyLocalizationManager.LoadKey("_RATE_APP_CONTENT_ANDROID");

        content = String.Format(content, Application.productName);

        string positiveButtonName = MyLocalizationManager.LoadKey("_RATE_APP_CONFIRM");
        string negativeButtonName = MyLocalizationManager.LoadKey("_RATE_APP_LEAVE_FEEDBACK");

        RateUsCount++;
        HasShowedRateUsDialog = true;
        return CreateYesNoDialog("{\"negativeColor\":\"Blue\"}", title, content, positiveButtonName, negativeButtonName, onRateButtonClicked, onFeedbackButtonClicked, true, true, onCloseButtonClicked);
    }

    /// <summary>
    /// Backed by PlayerPrefs. It is incremented by CreateSubscribeDialog and zeroed after an
    /// update, and ShouldShowSubscribeDialog stops showing the dialog at 3.
    /// </summary>
    public int DialogSubscribeShownCount
    {
        get { return PlayerPrefs.GetInt("KEY_EMAIL_COLLECTION_COUNT", 0); }
        set { PlayerPrefs.SetInt("KEY_EMAIL_COLLECTION_COUNT", value); }
    }

    /// <summary>
    /// Every check must pass: HasRequestedToHideSubscribeDialog and HasEmailCollected false, at
    /// least 3 app opens, a network connection, UserAge below EMAIL_COLLECTION_AGE and fewer than 3
    /// earlier shows. Example: 4 opens, connected and shown twice gives true; after the third show
    /// it gives false.
    /// </summary>
    public bool ShouldShowSubscribeDialog()
    {
        var appOpen = mAnalyticsManager.CacheCountAppOpen;

        if (AccountManager.Instance.HasRequestedToHideSubscribeDialog
            || AccountManager.Instance.HasEmailCollected
            || appOpen < 3
            || !NetworkManager.Instance.IsConnect
            || AccountManager.Instance.UserAge >= AgeGatePolicy.EMAIL_COLLECTION_AGE
            || DialogSubscribeShownCount >= 3)
            return false;
        return true;
    }

    /// <summary>
    /// Uses the cached mDialogOpener as it is, so it depends on an earlier lookup or on
    /// OnLevelWasLoaded having filled it.
    /// </summary>
    public DialogSubscribeNews CreateSubscribeDialog(string customData, System.Action<string> onSubscribeButtonClicked, System.Action<string> onCloseAction = null)
    {
        var dialog = (DialogSubscribeNews)mDialogOpener.OpenDialog(mSubscribeNewsDialog, customData);
        if (dialog != null && onSubscribeButtonClicked != null)
        {
            dialog.onSubscribe = onSubscribeButtonClicked;
        }
        if (dialog != null && onCloseAction != null)
        {
            dialog.closeAction = onCloseAction;
        }

        // Counted even when no dialog was created, so a refused open still uses one of the 3
        // allowed shows.
        DialogSubscribeShownCount++;

        return dialog;
    }

    /// <summary>
    /// Removes the dots and parses what is left: "1.2.3" gives 123, "1.10.0" gives 1100 and
    /// "1.0.10" gives 1010, while an empty string gives 1. A part with any non-digit character
    /// makes int.Parse throw.
    /// </summary>
    public int GetVersionInNumber(string v)
    {
        if (v != string.Empty)
        {
            string digits = string.Join(string.Empty, v.Split('.'));
            return int.Parse(digits);
        }
        else
        {
            return 1;
        }
    }

    /// <summary>
    /// With no stored version, "1.0.0" is assumed, so the first run of any higher version counts as
    /// an update. Versions are compared part by part, so "1.1.0" is newer than "1.0.10"; one that
    /// does not parse counts as no update. The stored version is only ever overwritten by a newer
    /// one. The flag is never cleared here.
    /// </summary>
    public void CheckIfGameHasBeenUpdated()
    {
        Version currentVersion, lastVersion;

        // Version.TryParse needs two to four numeric parts, so a value such as "1" or "1.0b" fails
        // and nothing changes.
        if (Version.TryParse(Application.version, out currentVersion)
            && Version.TryParse(PlayerPrefs.GetString("KEY_LAST_VERSION", "1.0.0"), out lastVersion)
            && currentVersion > lastVersion)
        {
            PhoenixDebug.LogFormat("PHX", "Current version is {0}, last version was {1}, game has just been updated ", currentVersion, lastVersion);
            PlayerPrefs.SetString("KEY_LAST_VERSION", Application.version);

            hasJusBeenUpdated = true;
        }
    }

    /// <summary>
    /// Finds every active DialogLoading in the loaded scenes and calls its close handler with empty
    /// data. source only labels the log line, which also records how many dialogs were found, 0
    /// included.
    /// </summary>
    public void CloseAllLoadingDialogs(string source = "")
    {
        var activeDialogs = FindObjectsOfType<DialogLoading>();
        PhoenixDebug.LogErrorFormat("SAVELOAD", "CloseAllLoadingDialogs - Closing {0} active loading dialogs. Called from {1}", activeDialogs.Length, source);
        foreach (DialogLoading dialog in activeDialogs)
        {
            dialog.OnCloseClicked(string.Empty);
        }
    }
}
