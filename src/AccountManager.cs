/*
 * Connects the game to a back-office SDK, covering sign-in, purchase entitlements and cloud saves,
 * and exposes the account state through a static Instance. Sign-in through a Google Play auth code
 * or Game Center leads to _OnLoginSuccessful. That method fetches the user id and then the cloud
 * cell list, and SyncSave downloads every local slot whose checksum differs. Restoring purchases
 * runs as coroutines that set restorePurchaseVerifyServer before each server check and wait until
 * a callback clears it. Remove-ads ownership is kept as per-SKU PlayerPrefs flags. Update ticks
 * three optional timers (sync timeout, delayed save upload, restore-purchase timeout) and starts a
 * one-time version check once the game config has loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using CaldeZa;
using OnePF;
using Zenject;

using BestHTTP;

using GooglePlayGames;
using MyClasses;
public class AccountManager : MonoBehaviour
{
    /// <summary>
    /// Result handed to the failure callback registered with RegisterSaveSyncingCallback. FAILED is
    /// set when a download returns no file or the cell list refresh fails. TIMEOUT is set by Update
    /// when the sync timer runs out. _SetSaveSyncingSuccess resets the value to NONE.
    /// </summary>
    public enum ESaveSyncingError
    {
        NONE = 0,
        SDK_NOT_AUTHENTICATED,
        FAILED,
        TIMEOUT
    }

    /// <summary>
    /// Filled through Zenject field injection. mPhoenixSDK is called from Start and from the
    /// getters without a null check, so injection must happen before then.
    /// </summary>
    [Inject]
    private PhoenixSDK mPhoenixSDK;

    [Inject]
    private GameManager mGameManager;

    [Inject]
    private AnalyticsManager mAnalyticsManager;

    [Inject]
    private WebviewManager mWebviewManager;

    [Inject]
    private IAPManager iapManager;
    [Inject]
    private AdsManager adsManager;

    [NonSerialized]
    public static bool[] isProductionAllowed = null;

    private const bool DEBUG_MODE = false;

    /// <summary>
    /// Passed to mPhoenixSDK.Setup at the start of Start.
    /// </summary>
    private const string GAME_INFO_ID = "YOUR_GAME_INFO_ID";

    [NonSerialized]
    private DialogConfirmation mDialogLoginSuccess = null;

    private ControllerConfig mControllerConfig = null;
    /// <summary>
    /// Cloud location of the controller config. LoadControllerConfig reuses it only while its
    /// gameDataId matches the SDK's current one, and every successful login clears it.
    /// </summary>
    private CloudControllerConfigResult mCloudControllerConfig = null;
    private GameSave mGameSave = null;
    /// <summary>
    /// Cloud save cells for the signed-in account. The value is null until the first cell list
    /// arrives after login, and SyncSave, filterCell and the upload scheduling in
    /// _OnSaveGameComplete all depend on it being set.
    /// </summary>
    private List<GameCellDownloadDTO> mListCell = null;

    /// <summary>
    /// Each timer is ticked by Update only while it is non-null, so assigning null cancels it.
    /// </summary>
    private MyClasses.MyTimer mTimerSyncTimeout = null;
    private MyClasses.MyTimer mTimerUploadSave = null;
    private MyClasses.MyTimer mTimerRestorePurchase = null;
    /// <summary>
    /// One-shot callbacks: each is set to null right after it is invoked, so a registration fires
    /// at most once.
    /// </summary>
    private Action<bool> mOnSaveCompleted = null;
    private Action<bool> mOnUploadLocalSaveCompleted = null;
    private Action mOnSaveSyncingSuccessed = null;
    private Action<ESaveSyncingError> mOnSaveSyncingFailed = null;
    private ESaveSyncingError mSaveSyncingError = ESaveSyncingError.NONE;
    /// <summary>
    /// Slot used by the last SaveGame call; -1 is the local reconnect slot used when offline.
    /// </summary>
    private int mSaveSlotIndex = -1;
    /// <summary>
    /// One flag per save slot, created in Start with GameSave.Instance.totalSlot entries and
    /// indexed as romIndex * GameSave.MAX_SLOT + position. IsSaveSyncing is true while any flag is
    /// set.
    /// </summary>
    private bool[] mIsDownloadingSaves = null;
    /// <summary>
    /// Set by SyncSave when at least one download starts, so the last finished download fetches the
    /// cell list once more to refresh slot metadata.
    /// </summary>
    private bool mIsNeedUpdateCellList = false;
    /// <summary>
    /// Holds mIsCloudSave from before _ShowLoading forced it on, so _OnLoginError can put it back.
    /// </summary>
    private bool mIsCloudSaveOriginalState = false;
    private bool mIsCloudSave = false;
    private string mPremiumPrice = "$1.99";
    private bool mIsLocalSaveForReconnect = false;

    private bool mIsInRestrictedAgeRange = false;

    [NonSerialized]
    public bool IsReadyToPromptForCloudSaveTransfer = false;

    /// <summary>
    /// Cached SKU details of the remove-ads item of this game
    /// </summary>
    public CachedSKUDetails removeAdsThisGameCachedDetails;

    /// <summary>
    /// Whether the subscription purchase is also verified when restoring purchases
    /// </summary>
    [System.NonSerialized]
    public bool isSubscriptionAllowed = false;

    /// <summary>
    /// Whether the remove-ads purchase starts after the login is confirmed
    /// </summary>
    [System.NonSerialized]
    public bool buyAfterLogin = false;

    /// <summary>
    /// True while a server verification for restoring purchases is pending. Coroutines wait on it
    /// through IsServerConnecting. ClampUserRoleCallback, the error path of _OnCheckPayment and
    /// RestorePurchaseNoInternet clear it.
    /// </summary>
    private bool restorePurchaseVerifyServer = false;

    /// <summary>
    /// Set on a verification error or a lost connection so the restore coroutines end early. Each
    /// coroutine resets it when it acts on it, so the next restore starts clean.
    /// </summary>
    private bool forceStopRestoringPurchase = false;

    [System.NonSerialized]
    public int numberOfSavesToUpload;

    /// <summary>
    /// Refetched from the SDK on every call to GetAdBlockedStatusByRegion.
    /// </summary>
    private List<string> blockedRegions = null;

    private string gameTitle = null;


    /// <summary>
    /// Length in seconds of the restore-purchase timer. OnApplicationPause also resets every
    /// running timer to this value.
    /// </summary>
    private readonly float timeCountDown = 15f;

    /// <summary>
    /// Re-attempts left for _UploadFileSave after a response that reports the save as not uploaded.
    /// It is reset to 3 before each new upload.
    /// </summary>
    private int retries = 3;

    #region Getters

    /// <summary>
    /// Created lazily on first access, so callers never get null.
    /// </summary>
    public ControllerConfig ControllerConfigManager
    {
        get {
            if (mControllerConfig == null) {
                mControllerConfig = new ControllerConfig();
            }
            return mControllerConfig;
        }
    }

    public GameSave GameSaveManager {
        get {
            if (mGameSave == null) {
                mGameSave = new GameSave();
            }
            return mGameSave;
        }
    }

    public string PremiumPrice {
        get { return mPremiumPrice; }
    }

    public string GameDataID {
        get {
            return mPhoenixSDK.GameDataID;
        }
    }

    public bool IsAuthenticated {
        get {
            return mPhoenixSDK.IsAuthenticated;
        }
    }



    /// <summary>
    /// IsPaidUser goes through IsPremiumUser to the same PlayerPrefs flag that IsLocalPaidUser
    /// reads. All of these reduce to getKeyIsEnableLocalIAP(index) == 1.
    /// </summary>
    public bool IsNoAdsVersion(int indexIPASku = 0)
    {
        return IsPaidUser(indexIPASku) || IsLocalPaidUser(indexIPASku);
    }

    public bool IsLocalPaidUser(int indexIPASku = 0)
    {
        return getKeyIsEnableLocalIAP(indexIPASku) == 1;
    }

    public bool IsPaidUser(int indexIPASku = 0)
    {
        return IsPremiumUser(indexIPASku);
    }

    public bool IsPremiumUser(int indexIPASku = 0)
    {
        return getKeyIsEnableLocalIAP(indexIPASku) == 1;
    }


    /// <summary>
    /// The key is a fixed prefix followed by the index, so index 2 reads the prefix plus "2". A
    /// missing key reads as 0, meaning not purchased.
    /// </summary>
    public int getKeyIsEnableLocalIAP(int indexIPASku)
    {
        string key = string.Empty;
        key = "KEY_IS_ENABLE_ANDROID_LOCAL_IAP" + indexIPASku.ToString();
        return PlayerPrefs.GetInt(key, 0);
    }
    /// <summary>
    /// PlayerPrefs.Save writes the flag to disk at once instead of waiting for the application to
    /// quit.
    /// </summary>
    public void setKeyIsEnableLocalIAP(int indexIPASku, bool value)
    {
        string key = string.Empty;
        key = "KEY_IS_ENABLE_ANDROID_LOCAL_IAP" + indexIPASku.ToString();
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Uses its own key family built on IS_LOCAL_PREMIUM_USER. The premium and no-ads checks above
    /// read only the KEY_IS_ENABLE_ANDROID_LOCAL_IAP flags.
    /// </summary>
    public int getKeyIsLocalPremiumUser(int indexIPASku)
    {
        string key = IS_LOCAL_PREMIUM_USER + indexIPASku.ToString();
        return PlayerPrefs.GetInt(key, 0);
    }
    public void setKeyIsLocalPremiumUser(int indexIPASku, bool value)
    {
        string key = IS_LOCAL_PREMIUM_USER + indexIPASku.ToString();
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// True if the flag of the last SKU (the all-games item) is set. With more than one SKU it is
    /// also true when every flag is set. With three SKUs, flags 1,1,0 give false and flags 1,1,1
    /// give true. With one SKU only index 0 matters.
    /// </summary>
    public bool IsNoAdsVersion_All
    {
        get
        {
            bool result = false;
            result = getKeyIsEnableLocalIAP(IAPManager.SKU_REMOVEADS_ITEM.Length - 1) == 1;
            if (!result)
            {
                if (IAPManager.SKU_REMOVEADS_ITEM.Length > 1)
                {
                    bool allTrue = true;
                    for (int i = 0; i < IAPManager.SKU_REMOVEADS_ITEM.Length; i++)
                    {
                        if (getKeyIsEnableLocalIAP(i) == 0)
                        {
                            allTrue = false;
                            break;
                        }

                    }
                    if (allTrue)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

    }

    /// <summary>
    /// Any index other than the current game returns false without reading the array.
    /// </summary>
    public bool getProductionAllowed(int indexGame)
    {
        if (GameConfigs.indexGame == indexGame)
        {
            return isProductionAllowed[indexGame];
        }
        return false;
    }

    /// <summary>
    /// The role comes from the SDK's integer UserRole, cast to PLAYER_ROLE by GetUserRole.
    /// </summary>
    public bool IsSubscribeUser {
        get {
            return GetUserRole() == PLAYER_ROLE.SUBSCRIBE_ALL_APP_USER;
        }
    }

    public bool HasEmailCollected {
        // Stored as 0 or 1. No Save call is made, so the value is written on PlayerPrefs' normal
        // flush.
        get { return PlayerPrefs.GetInt("email_filled", 0) > 0; }
        set { PlayerPrefs.SetInt("email_filled", value ? 1 : 0); }
    }

    public bool HasRequestedToHideSubscribeDialog {
        get { return PlayerPrefs.GetInt("HideSubscribeDialog", 0) > 0; }
        set { PlayerPrefs.SetInt("HideSubscribeDialog", value ? 1 : 0); }
    }

    public int UserAge {
        // -1 means the age is unknown and is also what OnLogOut resets it to.
        get { return PlayerPrefs.GetInt("KEY_USER_AGE", -1); }
        set { PlayerPrefs.SetInt("KEY_USER_AGE", value); }
    }

    /// <summary>
    /// Always false outside the GDPR region. An unset age (-1) never counts, so only a known age
    /// below AgeGatePolicy.RESTRICTED_AGE returns true.
    /// </summary>
    public bool IsUnderAge {
        get {
            if(!GameConfigs.IsInGDPRRegion) { return false; }
            return UserAge < AgeGatePolicy.RESTRICTED_AGE && UserAge > -1;
        }
    }

    public bool IsInAdBlockedRegion {
        // Computed on every access, which queries the SDK's blocked region list again.
        get { return GetAdBlockedStatusByRegion(); }
    }

    public string GameTitle() {
        return mPhoenixSDK.GetGameTitle();
    }

    

    #endregion

    #region Proerties

    //Get COuntry User Code
    public string Country {
        get { return MyLocalizationManager.CountryCode; }
    }

    //Get Language User Code
    public string Language {
        get { return MyLocalizationManager.LanguageCode; }
    }

    private const string SHOW_ADS_ON_START_UP = "show_ads_on_startup";

    /// <summary>
    /// A missing key reads as 1, so the startup cross-promotion is on until it is turned off.
    /// </summary>
    public bool ShowCrossPromotionOnStartUp {
        get {
            return PlayerPrefs.GetInt(SHOW_ADS_ON_START_UP, 1) >= 1;
        }

        set {
            PlayerPrefs.SetInt(SHOW_ADS_ON_START_UP, value ? 1 : 0);
        }
    }

    /// <summary>
    /// The backing field is loaded in Start and written back in OnDisable under the "CloudSave"
    /// key.
    /// </summary>
    public bool IsCloudSave
    {
        get
        {
            return mIsCloudSave;
        }
        set
        {
            mIsCloudSave = value;
        }
    }

    private const string IS_LOCAL_PREMIUM_USER = "is_local_premium_user";
    private const string HAS_LOCAL_SAVE_FOR_RECONNECT = "has_local_save_for_reconnect";


    /// <summary>
    /// Needs both the stored flag and an existing save file in slot -1. The flag alone is not
    /// enough.
    /// </summary>
    public bool HasLocalSaveForReconnect
    {
        get
        {
            return PlayerPrefs.GetInt(HAS_LOCAL_SAVE_FOR_RECONNECT, 0) == 1 && this.GameSaveManager.IsExist(-1);
        }
        set
        {
            PlayerPrefs.SetInt(HAS_LOCAL_SAVE_FOR_RECONNECT, value ? 1 : 0);
        }
    }
    /// <summary>
    /// mIsDownloadingSaves is created in Start, so this property can only be read after Start has
    /// run.
    /// </summary>
    public bool IsSaveSyncing
    {
        get
        {
            for (int i = 0; i < mIsDownloadingSaves.Length; i++)
            {
                if (mIsDownloadingSaves[i])
                {
                    return true;
                }
            }
            return false;
        }
        // Setting false clears every download flag. Setting true has no effect.
        set
        {
            if (value == false)
            {
                for (int i = 0; i < this.mIsDownloadingSaves.Length; i++)
                {
                    this.mIsDownloadingSaves[i] = false;
                }
            }
        }
    }

    public bool IsNewNews {
        // The two stored strings have different defaults, so a fresh install reports news until
        // IsNewNews is set to false. Setting false copies the newest marker into the last-seen
        // one, and setting true does nothing.
        get { return this.NewsLastDay != this.NewsNewDay; }
        set { if (value == false) { this.NewsLastDay = this.NewsNewDay; } }
    }

    private string NewsLastDay
    {
        get { return PlayerPrefs.GetString("news_last_day", "last"); }
        set { PlayerPrefs.SetString("news_last_day", value); }
    }

    private string NewsNewDay
    {
        get { return PlayerPrefs.GetString("news_new_day", "new"); }
        set { PlayerPrefs.SetString("news_new_day", value); }
    }

    /// <summary>
    /// Returns the live mListCell reference, which is null before the first cell list has been
    /// fetched.
    /// </summary>
    public List<global::CaldeZa.GameCellDownloadDTO> ListCloudSaveInfo {
        get { return mListCell; }
    }

  

    #endregion

    #region Singleton

    private static AccountManager mInstance = null;
    /// <summary>
    /// Assigned in Awake, so it stays null until this component has awakened. If several exist, the
    /// last one to wake wins.
    /// </summary>
    public static AccountManager Instance
    {
        get { return mInstance; }
    }

    private void Awake()
    {
        mInstance = this;
    }

    #endregion

    #region MonoBehaviour Methods

    /// <summary>
    /// The SDK is set up before anything else calls it. A ServicesManager is added if this object
    /// lacks one. The download flags are sized to the slot count, cloud save defaults to on when no
    /// preference exists, and the game config is then requested from the server.
    /// </summary>
    void Start()
    {
        mPhoenixSDK.Setup(GAME_INFO_ID);

        if (GetComponent<ServicesManager>() == null)
            gameObject.AddComponent<ServicesManager>();

        mIsDownloadingSaves = new bool[GameSave.Instance.totalSlot];
        mIsCloudSave = PlayerPrefs.GetInt("CloudSave", 1) == 1;

        

        mSaveSlotIndex = -1;

        mPhoenixSDK.DownloadGameConfigFromServer();
    }

    /// <summary>
    /// Persists the cloud save preference whenever the component is disabled.
    /// </summary>
    void OnDisable()
    {
        PlayerPrefs.SetInt("CloudSave", mIsCloudSave ? 1 : 0);
        PlayerPrefs.Save();
    }

    void Update()
    {
        // The sync timer resolves in one of two ways. If it runs out first, a TIMEOUT error is
        // reported. If no slot is still downloading before that, success is reported. Either
        // result clears the timer, so each registration is resolved once.
        if (mTimerSyncTimeout != null)
        {
            mTimerSyncTimeout.Update(Time.deltaTime);
            if (mTimerSyncTimeout.IsDone())
            {
                mTimerSyncTimeout = null;
                _SetSaveSyncingError(ESaveSyncingError.TIMEOUT);
            }
            else if (!IsSaveSyncing)
            {
                mTimerSyncTimeout = null;
                _SetSaveSyncingSuccess();
            }
        }

        // Scheduled by _OnSaveGameComplete with a 0.1 s delay. When it fires, it uploads slot
        // mSaveSlotIndex to the same cloud index with playtime 0 and the slot's stored metadata.
        if (mTimerUploadSave != null)
        {
            mTimerUploadSave.Update(Time.deltaTime);
            if (mTimerUploadSave.IsDone())
            {
                mTimerUploadSave = null;
                retries = 3;
                _UploadFileSave(mSaveSlotIndex, mSaveSlotIndex, 0, GameSaveManager.GetSlotModifyTime(mSaveSlotIndex),
                    GameSaveManager.GetSlotLanguage(mSaveSlotIndex), GameSaveManager.GetSlotCheatStatus(mSaveSlotIndex));
            }
        }

        if (mTimerRestorePurchase != null)
        {   
            // After a resume, waitSomeFrame is 2. It counts 2→1→0→-1 over three frames, and only
            // then does the restore timer tick again.
            if(waitSomeFrame < 0)
            {
                mTimerRestorePurchase.Update(Time.deltaTime);
                if (mTimerRestorePurchase.IsDone())
                {
                    // The restore check timed out before any callback cleared the timer, so the
                    // waiting dialog is closed and the restore error dialog is shown.
                    mTimerRestorePurchase = null;
                    if (mGameManager.mLoadingWaitingDialog != null)
                    {
                        mGameManager.mLoadingWaitingDialog.FinishedLoading(string.Empty);
                    }
                    mGameManager.CreateConfirmationDialog(string.Empty,
                                                          MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_ERROR"),
                                                          MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_ERROR"), null);
                }
            }else {
            	waitSomeFrame--;
            }
           
        }

        // Runs once, after GameConfigs.configLoaded. isCheckingNewVersion blocks a second request
        // while one is pending, and both outcomes set newVersionChecked, so the check is not
        // repeated in this session. The platform is always reported as Android.
        if (isCheckingNewVersion == false && newVersionChecked == false)
        {
            if (GameConfigs.configLoaded == true)
            {
                PhoenixSDK.PlatformOS currentPlatform = PhoenixSDK.PlatformOS.Android;

                CheckingForceUpdateNewVersion(GameConfigs.gameKey, GameConfigs.GameClientVersion, currentPlatform);
            }
        }
			
    }
	//Frames to skip before the restore purchase timer runs again after the app is resumed
    private int waitSomeFrame =-1;
    /// <summary>
    /// On pause, each running timer is reset to timeCountDown (15 s). On resume, only the
    /// restore-purchase timer is held back for a few frames through waitSomeFrame.
    /// </summary>
    void OnApplicationPause(bool pause)
    {
        Debug.LogError("accountmanager pause is "+pause);
		if(pause)
        {
            if (mTimerRestorePurchase != null)
            {
                mTimerRestorePurchase.SetTime(timeCountDown);
            }
            if (mTimerSyncTimeout != null)
            {
                mTimerSyncTimeout.SetTime(timeCountDown);
            }
            if (mTimerUploadSave != null)
            {
                mTimerUploadSave.SetTime(timeCountDown);
            }
        }else {
        	waitSomeFrame =2;
        }
    }

    #endregion

    #region Game New Updates

    public void LoadNewsUpdate() {
        StartCoroutine(_CheckNewNews());
    }

    #endregion

    #region COROUTINES
    //Auto check new news when finish start first splash screen
    private IEnumerator _CheckNewNews() {
        while (!NetworkManager.Instance.IsConnect) {
            yield return new WaitForSeconds(1.0f);
        }

        HTTPRequest request = new HTTPRequest(new Uri(mWebviewManager.LinkCheckNews), delegate (HTTPRequest req, HTTPResponse resp) {
            if (!resp.IsSuccess) return;
            this.NewsNewDay = resp.DataAsText;

        });
        request.Send();
    }

    #endregion

    #region CaldeZa - Connecting From Back Office 
    /// <summary>
    /// An empty auth code returns before any loading dialog is shown. Otherwise _ShowLoading also
    /// forces cloud save on until the login result arrives.
    /// </summary>
    public void LoginGooglePlay(string authCode)
    {
        if (string.IsNullOrEmpty(authCode))
        {
            return;
        }
        _ShowLoading();
        mPhoenixSDK.AuthenticateGG(authCode,
               (TokenResult success) => {
                   _OnLoginSuccessful();
               },
               (int errorCode, string errorMessage) => {
                   _OnLoginError("LoginGooglePlay() - errorCode", errorMessage);
               });
    }

    /// <summary>
    /// Same flow as LoginGooglePlay. Success and failure go to the shared _OnLoginSuccessful and
    /// _OnLoginError handlers.
    /// </summary>
    public void LoginViaGameCenter(string publicKeyURL, string playerID, string bundleID, string timestamp, string salt, string signature,
                                   string picture, string playerName)
    {
        _ShowLoading();
        mPhoenixSDK.AuthenticateGameCenter(publicKeyURL, playerID, bundleID, timestamp, salt, signature, playerName,
                                           (TokenResult success) =>
                                           {
                                               _OnLoginSuccessful();
                                           },
                                           (int errorCode, string errorMessage) =>
                                           {
                                               _OnLoginError("LoginGameCenter() - errorCode", errorMessage);
                                           });
    }

    /// <summary>
    /// Only the SDK token is cleared. Purchase flags, saves and the cell list stay as they are.
    /// </summary>
    public void SignOutGenesis()
    {
        mPhoenixSDK.ClearToken();
    }
    /// <summary>
    /// Resets the age to unknown and re-evaluates AgeGatePolicy with -1, which updates the ad and
    /// social availability it logs. It also turns the startup cross-promotion back on.
    /// </summary>
    public void OnLogOut() {        
        UserAge = -1;

        AgeGatePolicy.IsValidAge(UserAge);
        PhoenixDebug.Log("PHX", "RESET" + "\n - ADS: " + AgeGatePolicy.IsAdsAvailable + "\n - SOCIAL: " + AgeGatePolicy.IsSocialNetworksAvailable);
        ShowCrossPromotionOnStartUp = true;


    }
    #endregion

    #region Method for CheckingPurchases
    /// <summary>
    /// Copies price, item type and currency from the store inventory into a new cache object. The
    /// inventory must already hold details for itemName.
    /// </summary>
    public void SetSKUDetails(string itemName)
    {
        removeAdsThisGameCachedDetails = new CachedSKUDetails();
        SkuDetails thisGameSkuDetails = IAPManager.getInventoryInstance().GetSkuDetails(itemName);

        removeAdsThisGameCachedDetails.Price = thisGameSkuDetails.Price;
        removeAdsThisGameCachedDetails.ItemType = thisGameSkuDetails.ItemType;
        removeAdsThisGameCachedDetails.CurrencyCode = thisGameSkuDetails.CurrencyCode;
        if (removeAdsThisGameCachedDetails != null)
        {
            PhoenixDebug.Log("IAP", "removeAdsThisGame stored" +
                "\n - Price: " + removeAdsThisGameCachedDetails.Price + "\n - Type: " + removeAdsThisGameCachedDetails.ItemType + "\n - Currency: " + removeAdsThisGameCachedDetails.CurrencyCode );
        }
    }

    /// <summary>
    /// Price, item type and currency of a remove-ads item, read from the store inventory
    /// </summary>
    public class CachedSKUDetails
    {
        public string Price;
        public string ItemType;
        public string CurrencyCode;
    }
    /// <summary>
    /// Starts the 15 s restore timer before calling the server, so Update shows the error dialog if
    /// no callback clears it. The store SKU is mapped by position: SKU_REMOVEADS_ITEM[i] becomes
    /// GameConfigs.Android_NoAdsItem[i], and skuID stays empty when nothing matches. Failures reach
    /// the callback as "ERROR:" plus the message, which _OnCheckPayment detects with Contains.
    /// </summary>
    public void VerifyGooglePayment(Purchase purchase, string currencyCode, Action<string> checkPaymentCallback, bool isSubscription = false)
    {
        mTimerRestorePurchase = new MyClasses.MyTimer(timeCountDown);
        string skuID = string.Empty;
        for (int listCount = 0; listCount < IAPManager.SKU_REMOVEADS_ITEM.Length; listCount++)
        {
            if (purchase.Sku.Equals(IAPManager.SKU_REMOVEADS_ITEM[listCount]))
            {
                skuID = GameConfigs.Android_NoAdsItem[listCount];
                break;
            }
        }
        PhoenixDebug.Log("IAP", "Receipt ID: " + purchase.OrderId);
        mPhoenixSDK.CheckPaymentGG(
        /* isSubscription */ isSubscription,
        /* packageName */    purchase.PackageName,
        /* skuID */          skuID,
        /* purchaseToken */  purchase.Token,
        /* orderId */        purchase.OrderId,
        /* currencyCode */   currencyCode,
        (string success) => {
            if (mAnalyticsManager != null)
                mAnalyticsManager.BuyNoAdsAfPurchase(purchase, skuID, purchase.OrderId);
            checkPaymentCallback(success);
        },
        (int errorCode, string errorMessage) => {
            Debug.Log("[" + typeof(AccountManager).Name + "] CheckPaymentGGSubscription() - errorCode=" + errorCode + " errorMessage=" + errorMessage);
            checkPaymentCallback("ERROR:" + errorMessage);
        });
    }
    /// <summary>
    /// Marks the purchased remove-ads items as enabled locally
    /// </summary>
    /// <param name="productInfos"></param>
    /// <param name="subscriptionInfo"></param>
    /// <param name="cb"></param>
    public void CheckPurchase(Purchase[] productInfos, Purchase subscriptionInfo, Action<bool> cb = null)
    {
        if (productInfos != null && productInfos.Length > 0)
        {
            Purchase info;
            bool purchaseResult = true;

            int nonNullSkuCount = productInfos.Length;
            for (int countarr = 0; countarr < productInfos.Length; countarr++)
            {
                info = productInfos[countarr];
                if (info == null)
                {
                    PhoenixDebug.LogFormat("restore purchase is null {0}", countarr);
                    nonNullSkuCount--;
                    continue;
                }
                if (info.Sku.Equals(IAPManager.SKU_REMOVEADS_ITEM[countarr]))
                {
                    if (Instance.getKeyIsEnableLocalIAP(countarr) == 0)
                    {
                        Instance.setKeyIsEnableLocalIAP(countarr, true);
                        PhoenixDebug.Log("IAP", "ClampUserRole:: Clamp User role successful . Congratulation !");
                    }
                    else
                    {
                        PhoenixDebug.Log("IAP", "ClampUserRole:: User is already a Premium User !");
                    }
                }

                if (info.Sku.Equals(IAPManager.SKU_REMOVEADS_ITEM[IAPManager.SKU_REMOVEADS_ITEM.Length - 1]))
                {
                    for (int i = 0; i < IAPManager.SKU_REMOVEADS_ITEM.Length; i++)
                    {
                        Instance.setKeyIsEnableLocalIAP(i, true);
                    }
                }
            }

            if (nonNullSkuCount <= 0)
            {
                PhoenixDebug.Log("no product is purchased before");
                purchaseResult = false;
            }

            if (cb != null)
                cb(purchaseResult);

        }
        else if (cb != null)
            cb(false);
    }
    /// <summary>
    /// Replaces any loading dialog with a processing one and verifies the one-time purchase. It
    /// then optionally verifies the subscription and shows the success dialog. A null purchase
    /// leaves restorePurchaseVerifyServer false, so the following wait passes at once.
    /// </summary>
    IEnumerator DoCheckAllPurchases(Purchase product, Purchase subscription)
    {
        if (GameManager.mLoadingDialog != null) {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }
        GameManager.mLoadingDialog = this.mGameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"), null);
        GameManager.mLoadingDialog.SetActiveButton(false);

        DoCheckingPurchase(product, false);

        // WaitWhile polls IsServerConnecting every frame until a verification callback or the
        // no-internet handler clears the flag.
        yield return new WaitWhile(IsServerConnecting);

        //If force stop , we do not need to retreive subscription user
        if (forceStopRestoringPurchase)
        {
            // Reset here so a later restore does not stop at its first check.
            forceStopRestoringPurchase = false;
            yield break;
        }


        if (isSubscriptionAllowed)
        {
            DoCheckingPurchase(subscription, true);
            yield return new WaitWhile(IsServerConnecting);

            if (forceStopRestoringPurchase)
            {
                forceStopRestoringPurchase = false;
                yield break;
            }
            else
            {
                if (GameManager.mLoadingDialog != null) {
                    GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                    GameManager.mLoadingDialog = null;
                }
            }
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_SUCCESS");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_SUCCESS");
            mGameManager.CreateConfirmationDialog(string.Empty, title, content, RestorePurchaseFinish);
        }
        else
        {
            if (GameManager.mLoadingDialog != null) {
                GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                GameManager.mLoadingDialog = null;
            }
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_SUCCESS");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_SUCCESS");
            mGameManager.CreateConfirmationDialog(string.Empty, title, content, RestorePurchaseFinish);

            yield return null;
        }
    }




    /// <summary>
    /// Predicate handed to WaitWhile by the restore coroutines.
    /// </summary>
    bool IsServerConnecting()
    {
        return restorePurchaseVerifyServer;
    }

    /// <summary>
    /// The flag is raised before the request so the waiting coroutine cannot pass before the answer
    /// arrives. A null purchase leaves the flag untouched.
    /// </summary>
    void DoCheckingPurchase(Purchase info, bool isSubscription = false)
    {

        if (info != null)
        {
            restorePurchaseVerifyServer = true;

            checkPayment(info, isSubscription);

        }




    }

    /// <summary>
    /// Both branches read the currency code from IAPManager's details for this SKU and differ only
    /// in the subscription flag passed on. Results go to _OnCheckPayment.
    /// </summary>
    void checkPayment(Purchase info, bool isSupscription)
    {
        if (isSupscription)
        {

            VerifyGooglePayment(info, iapManager.GetCurrentPurchasingSkuDetails(info.Sku).CurrencyCode, _OnCheckPayment, true);



        }
        else
        {
            VerifyGooglePayment(info, iapManager.GetCurrentPurchasingSkuDetails(info.Sku).CurrencyCode, _OnCheckPayment, false);


        }
    }

    /// <summary>
    /// On an "ERROR:" message, the restore timer is cancelled, the waiting coroutine is released
    /// and told to stop, and the error dialog replaces the loading one. Otherwise the server's
    /// reply is used as the payment id for ClampUserRole, and the waiter stays blocked until
    /// ClampUserRoleCallback clears the flag.
    /// </summary>
    void _OnCheckPayment(string msg)
    {
        Debug.Log("_OnCheckPayment.datas: " + msg);

        if (msg.Contains("ERROR:"))
        {
            mTimerRestorePurchase = null;
            restorePurchaseVerifyServer = false;
            forceStopRestoringPurchase = true;
            if (GameManager.mLoadingDialog != null) {
                GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                GameManager.mLoadingDialog = null;
            }
            mGameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_ERROR"),
                                                  MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_ERROR"), null);

        }
        else
        {

            ClampUserRole(msg, ClampUserRoleCallback);
        }
    }

    /// <summary>
    /// Gathers the id of every restored iOS item and clamps them one after another in a coroutine.
    /// </summary>
    void _OnCheckRestoredPayment(List<IOSRestorePurchaseItemData> datas)
    {

        Debug.Log("_OnCheckRestoredPayment.datas: " + datas);

        List<string> paymentIDs = new List<string>();
        foreach (IOSRestorePurchaseItemData data in datas)
        {
            paymentIDs.Add(data.id);
        }

        StartCoroutine(ClampUserRoleWithPayments(paymentIDs.ToArray()));
    }

    /// <summary>
    /// Clamps one payment at a time, waiting for each callback to clear
    /// restorePurchaseVerifyServer. Once forceStopRestoringPurchase is set, the remaining ids are
    /// skipped. The closing dialog appears only when the loop ended with that flag set, and the
    /// flag is reset then.
    /// </summary>
    IEnumerator ClampUserRoleWithPayments(string[] paymentIDs)
    {
        forceStopRestoringPurchase = false;

        for (int i = 0; i < paymentIDs.Length; i++)
        {
            if (!forceStopRestoringPurchase)
            { restorePurchaseVerifyServer = true;
                ClampUserRole(paymentIDs[i], ClampUserRoleCallback);
                yield return new WaitWhile(IsServerConnecting);
            }
        }



        if (forceStopRestoringPurchase)
        {
            forceStopRestoringPurchase = false;
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_SUCCESS");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_SUCCESS");

            mGameManager.CreateConfirmationDialog(string.Empty, title, content, RestorePurchaseFinish);
        }
    }

    /// <summary>
    /// Every answer cancels the restore timer, releases waiting coroutines and closes the loading
    /// dialog. For errors, the code after the last colon is compared, so "ERROR:131" gives "131"
    /// and shows the already-used dialog. Other codes show nothing. On success the all-games text
    /// is chosen for subscribers or when IsNoAdsVersion_All holds; otherwise the this-game text is
    /// used.
    /// </summary>
    void ClampUserRoleCallback(string msg)
    {
        Debug.Log("ClampUserRoleCallback.msg: " + msg);
        mTimerRestorePurchase = null;
        restorePurchaseVerifyServer = false;
        if (GameManager.mLoadingDialog != null) {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }

        if (msg.Contains("ERROR:"))
        {
            string errorCode = msg.Substring(msg.LastIndexOf(":") + 1);
            if (errorCode.Equals("131"))
            {//User is already use this payment .  current payment user can not upgrade

                mGameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_TITLE_UPGRADE_USER_ERROR_ALREADY_USE")
                    , MyLocalizationManager.LoadKey("_DIALOG_CONTENT_UPDATE_USER_ERROR_ALREADY_USE"), null);


            }
        }
        else
        {

            string description = string.Empty;
            if (AccountManager.Instance.IsNoAdsVersion_All)
            {
                description = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
            }
            else {
                description = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME");
            }
                
            
            if (AccountManager.Instance.IsSubscribeUser)
            {
                description = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
            }
            this.mGameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_REMOVE_ADS_TITLE")
                    , description, RestorePurchaseFinish);



        }
    }

    /// <summary>
    /// When the connection is lost, the loading dialog is closed and the connection error is shown.
    /// Dismissing it runs RestorePurchaseNoInternet, which stops the restore.
    /// </summary>
    void CheckInternetError(bool isConnected)
    {
        if (!isConnected)
        {
            if (GameManager.mLoadingDialog != null) {
                GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                GameManager.mLoadingDialog = null;
            }
            ServicesManager.Instance.showConnectionError(RestorePurchaseNoInternet);
        }
    }

    /// <summary>
    /// Releases any coroutine waiting on the server and makes it stop at its next check.
    /// </summary>
    void RestorePurchaseNoInternet(string msg)
    {
        restorePurchaseVerifyServer = false;
        forceStopRestoringPurchase = true;

    }

    /// <summary>
    /// Closes the loading dialog, then refreshes the ad state and no-ads button when the active
    /// scene is "MainMenu". That scene must contain a MainMenuScene object.
    /// </summary>
    void RestorePurchaseFinish(string msg) {
        this._HideRestoreProcessing();

        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "MainMenu") {
            MainMenuScene mainmenuScene = FindObjectOfType<MainMenuScene>();
            GameSceneComponent gameSceneComp = mainmenuScene.GameSceneComponent;
            gameSceneComp.UpdateAds(false);
            gameSceneComp.UpdateNoAdsButton();
        }

    }

    #endregion

    #region Controller Config



    /// <summary>
    /// Serializes the config to JSON, writes it to the local file, and uploads that same file to
    /// the SDK's controller config id. Only upload failures are logged.
    /// </summary>
    public void SaveControllerConfig()
    {
        string data = MiniJSON.Json.Serialize(ControllerConfigManager.SaveJSON());
        _SaveFile(ControllerConfigManager.FILE_PATH, data);

        mPhoenixSDK.UploadControllerConfig(ControllerConfigManager.FILE_PATH, mPhoenixSDK.ControllerConfigID,
                                           (CloudControllerConfigUploadResult success) => {
                                               // no meaning to log this behaviour.
                                           },
                                           (int errorCode, string errorMessage) =>
                                           {
                                               Debug.Log("[" + typeof(AccountManager).Name + "] SaveControllerConfig() - errorCode=" + errorCode + " - errorMessage=" + errorMessage);
                                           });
        
    }

    /// <summary>
    /// Reuses the cached download URL while it belongs to the current game data id. Otherwise it
    /// fetches and caches the cloud info first. Error 147 uploads the local config so a cloud copy
    /// exists for later loads.
    /// </summary>
    public void LoadControllerConfig()
    {
        if (this.mCloudControllerConfig != null && this.mCloudControllerConfig.gameDataId == mPhoenixSDK.GameDataID) {
            StartCoroutine(_DownloadFile(ControllerConfigManager.FILE_PATH, mCloudControllerConfig.fileUrl, _OnDownloadControllerConfigComplete));
        } else {
            mPhoenixSDK.GetControllerCongifInfo(mPhoenixSDK.ControllerConfigID,
                (CloudControllerConfigResult success) => {
                this.mCloudControllerConfig = success;
                    StartCoroutine(_DownloadFile(ControllerConfigManager.FILE_PATH, mCloudControllerConfig.fileUrl, _OnDownloadControllerConfigComplete));
            },
            (int errorCode, string errorMessage) => {
                Debug.Log("[" + typeof(AccountManager).Name + "] LoadControllerConfig() - errorCode=" + errorCode + " - errorMessage=" + errorMessage);
                if (errorCode == 147) { //not found
                    this.SaveControllerConfig();
                }
            });
        }
    }

    #region Payment

    /// <summary>
    /// Stores the Play Games local user id under "previously_clamped_user" before calling the SDK.
    /// Failures reach the callback as "ERROR:" plus the numeric code, which ClampUserRoleCallback
    /// parses.
    /// </summary>
    public void ClampUserRole(string paymentID, Action<string> clampUserRoleCallback) {
        PlayerPrefs.SetString("previously_clamped_user", PlayGamesPlatform.Instance.localUser.id);

        mPhoenixSDK.ClampUserRole(paymentID,
            /* success */ (string success) => {
                clampUserRoleCallback(success);
            },
            /* failure */ (errorCode, errorMessage) => {
                Debug.Log("[" + typeof(AccountManager).Name + "] ClampUserRole() - errorCode=" + errorCode + " errorMessage=" + errorMessage);
                clampUserRoleCallback("ERROR:" + errorCode);
            });
    }

    public PLAYER_ROLE GetUserRole() {
        return (PLAYER_ROLE)mPhoenixSDK.UserRole;
    }

    #endregion

    /// <summary>
    /// Closes and clears the shared loading dialog; the argument is ignored so the method can serve
    /// as a dialog callback.
    /// </summary>
    void _HideRestoreProcessing(string data = null)
    {
        if (GameManager.mLoadingDialog != null) {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }  
    }
    #endregion

    #region Cloud Save

    /// <summary>
    /// Needs mListCell and does nothing while it is null. It clears the download flags first and
    /// then handles each ROM index in the bundle through its filtered cell list.
    /// </summary>
    public void SyncSave()
    {
        PhoenixDebug.Log("SAVELOAD", "[" + typeof(AccountManager).Name + "] SAVE SYNCING BEGIN");

        if (mListCell != null)
        {
            for (int i = 0; i < mIsDownloadingSaves.Length; i++)
            {
                mIsDownloadingSaves[i] = false;
            }

            for (int i = 0; i < GameConfigs.numberRomInBundle; i++)
            {
                List<GameCellDownloadDTO> gameCellsDownload = filterCell(i);
                PhoenixDebug.LogFormat("SAVELOAD", "rom index {0} - count = {1}", i,gameCellsDownload.Count);


                for (int j = 0; j < gameCellsDownload.Count; j++)
                {
                    // Cloud cell j of ROM i maps to local slot i * MAX_SLOT + j. With a MAX_SLOT
                    // of 3, for example, cell 2 of ROM 1 goes to slot 5. Only slots whose checksum
                    // differs from the cloud are downloaded.
                    int slot = i * GameSave.MAX_SLOT + j;
                    if (GameSaveManager.GetSlotChecksum(slot) != gameCellsDownload[j].checksum)
                    {
                        PhoenixDebug.Log("SAVELOAD", "DOWNLOAD SAVE AT SLOT " + (slot) + " & " + gameCellsDownload[j].category);
                        mIsDownloadingSaves[slot] = true;
                        _DownloadFileSave(slot, gameCellsDownload[j], slot);
                    }
                }

                // Local slots past the number of cloud cells for this ROM are deleted, so the
                // local slots match the cloud list.
                for (int k = gameCellsDownload.Count; k < GameSave.MAX_SLOT; k++) {
                    GameSaveManager.Delete(k + i * GameSave.MAX_SLOT);
                }
            }
            // Each download finishes in a coroutine that first yields on its request, so this flag
            // is set before any completion handler runs.
            for (int i = 0; i < mIsDownloadingSaves.Length; i++) {
                if (mIsDownloadingSaves[i]) {
                    mIsNeedUpdateCellList = true;
                }
            }
        }
    }


    /// <summary>
    /// Replaces any earlier callbacks and starts the timeout. Update then reports success as soon
    /// as no slot is downloading, or TIMEOUT when the timer ends first.
    /// </summary>
    public void RegisterSaveSyncingCallback(Action onSuccess, Action<ESaveSyncingError> onFail, float timeout = 15.0f)
    {
        mOnSaveSyncingSuccessed = onSuccess;
        mOnSaveSyncingFailed = onFail;
        mTimerSyncTimeout = new MyClasses.MyTimer(timeout);
    }

    public void SaveGame(int slotIndex, Action<bool> onSaveCompletedCallback)
    {
        // Slots of the current game run from start up to end, exclusive. The first empty slot
        // below the requested index is used instead of it. With a MAX_SLOT of 3 and game 1, asking
        // for slot 5 while slot 3 is empty saves to slot 3.
        int start = GameConfigs.indexGame*GameSave.MAX_SLOT;
        int end = start + GameSave.MAX_SLOT;
        for (int i = start; i < end; i++) {
            if(i < slotIndex) {
                if (!GameSaveManager.IsExist(i)) {
                    slotIndex = i;
                    break;
                }
            }
        }


        // Offline saves go to the local reconnect slot -1. Online saves first delete that local
        // copy.
        if (!NetworkManager.Instance.IsConnect)
        {
            slotIndex = -1;
        }
        else
        {
            GameSaveManager.Delete(-1);
        }

        PhoenixDebug.Log("SAVELOAD", "[" + typeof(AccountManager).Name + "] SaveGame() - save to " + ((slotIndex == -1) ? "local slot (-1)" : "slot " + slotIndex));

        // Stored before the asynchronous save so _OnSaveGameComplete and the upload timer know
        // which slot was written.
        mSaveSlotIndex = slotIndex;
        mOnSaveCompleted = onSaveCompletedCallback;
        GameSaveManager.Save(slotIndex, new SaveStateCompleted(_OnSaveGameComplete));
    }

    /// <summary>
    /// Uploads the local reconnect slot -1 into cloud position slotIndex with a fresh retry budget.
    /// The cheat status is read from slot mSaveSlotIndex. On success _UploadFileSave also copies
    /// slot -1 into slotIndex.
    /// </summary>
    public void UploadLocalSave(int slotIndex, Action<bool> onUploadGameSaveCompletedCallback)
    {
        PhoenixDebug.Log("SAVELOAD", "[" + typeof(AccountManager).Name + "] UploadLocalSave() - slotIndex=" + slotIndex);
        mOnUploadLocalSaveCompleted = onUploadGameSaveCompletedCallback;
        retries = 3;
        _UploadFileSave(-1, slotIndex, 0, GameSaveManager.GetSlotModifyTime(-1), GameSaveManager.GetSlotLanguage(-1), GameSaveManager.GetSlotCheatStatus(mSaveSlotIndex));
    }

	/// <summary>
	/// Appended to the login dialog's confirm chain when buyAfterLogin was set. It sets
	/// hideDorbetorForever on the main menu and starts the remove-ads purchase for the current
	/// game.
	/// </summary>
	private void BuyNoAdsAfterLoggingIn(string data)
    {
        MainMenuScene mainmenuScene = FindObjectOfType<MainMenuScene>();
		mainmenuScene.hideDorbetorForever = true;
		mainmenuScene.RemoveAdsThisGame(GameConfigs.indexGame);
	}

    /// <summary>
    /// Clears the server sign-in flag and records the signed-in state. It then drops the cached
    /// controller config and chains user id, analytics, cell list and SyncSave. The login dialog is
    /// shown at once, without waiting for that chain.
    /// </summary>
    private void _OnLoginSuccessful()
    {
        PhoenixDebug.Log("PHX", "[" + typeof(AccountManager).Name + "] _OnLoginSuccessful()");
        if (ServicesManager.Instance.isSigningServer) {
            ServicesManager.Instance.isSigningServer = false;
        }

        ServicesManager.Instance.SetSignInStatus(true);

        this.mCloudControllerConfig = null;
        mPhoenixSDK.GetUserID_New(
            /* success */ (string id) => {
             
            PhoenixDebug.Log("[" + typeof(AccountManager).Name + "] _OnLoginSuccessful() - GetUserID_New() - userId=" + id + " - userRole=" + mPhoenixSDK.UserRole);
            mAnalyticsManager.UpdateUserProperties(userID: id);
            mPhoenixSDK.GetGameCellList_New(
            /* success */ (IList<GameCellDownloadDTO> cellList) =>
            {
                if (cellList != null)
                {
                    string log = "[" + typeof(AccountManager).Name + "] _OnLoginSuccessful() - GetGameCellList_New() - countCell=" + cellList.Count + "\n";
                    for (int i = 0; i < cellList.Count; i++)
                    {
                        log += " -> cell[" + i + "] | id = " + cellList[i].gameCellId + " | date = " + cellList[i].dateUpdate + " | lang = " + cellList[i].lang +" | cheat = "
                            + cellList[i].cheat + " | cat = " + cellList[i].category + "\n";
                    }
                    PhoenixDebug.Log("SAVELOAD", log);
                    // A copy is kept so later edits by filterCell and uploads do not touch the
                    // list the SDK returned.
                    mListCell = new List<GameCellDownloadDTO>(cellList);
                    SyncSave();
                }
            },
            /* failure */ (int errorCode, string errorMessage) => {
				// Without a cell list there is nothing to sync, so the loading dialog and login
				// dialog reference are released here.
				Debug.Log("PHX - #SAVE - ["+ typeof(AccountManager).Name+"] _OnLoginSuccessful() - GetGameCellList_New() - errorCode=" + errorCode + " - errorMessage=" + errorMessage);
				HideLoadingAfterLoginConfirm(string.Empty);
            }
            );
            
        },
            /* failure */ (errorCode, errorMessage) => {
                Debug.Log("[" + typeof(AccountManager).Name + "] _OnLoginSuccessful() - GetUserID_New() - errorCode=" + errorCode + " - errorMessage=" + errorMessage);
            });


        if (ServicesManager.Instance.updateButtonStatusAction != null) {
            ServicesManager.Instance.updateButtonStatusAction(true);
        }



		// GameConfigs.indexGame is passed as the SKU index. If that item is already owned, the
		// pending purchase request is dropped.
		if (this.IsNoAdsVersion(GameConfigs.indexGame) && buyAfterLogin)
        {
            buyAfterLogin = false;
        }

        PhoenixDebug.Log("ACCOUNT", "[" + typeof(AccountManager).Name + "] _OnLoginSuccessful() - sign in gameserver");
        string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_GAME_SERVER");
        string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SIGNED_IN_SUCCESS");
        mDialogLoginSuccess = mGameManager.CreateConfirmationDialog(string.Empty,
                                                                    title,
                                                                    content,
                                                                    OnUserLoginConfirmedAction);

        if (mDialogLoginSuccess != null)
        {
            // Assigned with = rather than +=, so the chain begins with
            // HideLoadingAfterLoginConfirm. The optional purchase comes next, and
            // OnUserLoginConfirmedAction runs last.
            mDialogLoginSuccess.confirmAction = HideLoadingAfterLoginConfirm;
            PhoenixDebug.Log("PHX", "CHECK BUY AFTER LOG IN");
            if (buyAfterLogin)//add login dialog onComplete to buyAfterLogin
            {
                PhoenixDebug.Log("PHX", "WILL BUY AFTER LOG IN");
                mDialogLoginSuccess.confirmAction += BuyNoAdsAfterLoggingIn;
                buyAfterLogin = false;
            }
            mDialogLoginSuccess.confirmAction += OnUserLoginConfirmedAction;//add on user login confirmed
        }
    }

    /// <summary>
    /// Allows the cloud save transfer prompt, then refreshes the main menu's ad state and no-ads
    /// button when that scene is loaded.
    /// </summary>
    void OnUserLoginConfirmedAction(string data)
    {
        IsReadyToPromptForCloudSaveTransfer = true;
        if (mGameManager.MainMenuScene != null)
        {
            this.mGameManager.MainMenuScene.GameSceneComponent.UpdateAds(false);
            this.mGameManager.MainMenuScene.GameSceneComponent.UpdateNoAdsButton();
        }
    }

    /// <summary>
    /// Undoes the sign-in state. The cloud-save setting recorded by _ShowLoading is restored,
    /// loading is closed, a pending purchase is dropped, and the button listener is told sign-in
    /// failed.
    /// </summary>
    private void _OnLoginError(string prefix, string error)
    {
        if (ServicesManager.Instance.isSigningServer)
        {
            ServicesManager.Instance.isSigningServer = false;
        }
		mIsCloudSave = mIsCloudSaveOriginalState;
		_HideLoading();
        string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_ERROR");
        string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_SIGN_IN_ERROR_GAME_SERVER");
        mGameManager.CreateConfirmationDialog(string.Empty, title,
                                              content, null);

        buyAfterLogin = false;
        if (ServicesManager.Instance.updateButtonStatusAction != null) {
            ServicesManager.Instance.updateButtonStatusAction(false);
        }
    }

    /// <summary>
    /// Null or empty data leaves the current config as it is. Otherwise the text must deserialize
    /// to a JSON object, which is loaded into the config.
    /// </summary>
    private void _OnDownloadControllerConfigComplete(string fileData, string customData)
    {
        if (!string.IsNullOrEmpty(fileData))
        {
            Dictionary<string, object> jsonData = (Dictionary<string, object>)MiniJSON.Json.Deserialize(fileData);
            ControllerConfigManager.LoadJSON(jsonData);
        }
    }

    /// <summary>
    /// customData carries the slot index as text, set by _DownloadFileSave. A null file means the
    /// download failed and reports FAILED through the one-shot failure callback. The rest runs only
    /// once the last pending download has finished.
    /// </summary>
    private void _OnDownloadSaveComplete(string file, string customData)
    {
        int slotIndex = int.Parse(customData);
        mIsDownloadingSaves[slotIndex] = false;
        if (file == null)
        {
            _SetSaveSyncingError(ESaveSyncingError.FAILED);
        }

        if (!IsSaveSyncing)
        {
            if (mIsNeedUpdateCellList)
            {
                mIsNeedUpdateCellList = false;
                // Refreshes the cell list once after downloads. For every slot that exists
                // locally, the server metadata is copied in: date, a zeroed playtime, language and
                // lowercased cheat status. The method then returns, and success comes from
                // Update's timer, which only checks the download flags.
                mPhoenixSDK.GetGameCellList_New(
                    /* success */ (IList<GameCellDownloadDTO> cellList) =>
                {
                    if (cellList != null)
                    {
                        mListCell = new List<GameCellDownloadDTO>();
                        mListCell.AddRange(cellList);
                        PhoenixDebug.Log("SAVELOAD", "_OnDownloadSaveComplete() - mPhoenixSDK.GetGameCellList_New - mListCell.Count = " + mListCell.Count);
                        for (int i = 0; i < GameConfigs.numberRomInBundle; ++i)
                        {
                            List<GameCellDownloadDTO> gameCellsDownload = filterCell(i);
                            for (int j = 0; j < gameCellsDownload.Count; ++j) {
                                int slot = i * GameSave.MAX_SLOT + j;
                                if (GameSaveManager.IsExist(slot))
                                {
                                    // The server date has the form "dd/MM/yyyy HH:mm:ss" and is
                                    // parsed culture-independently, then stored as Unix time.
                                    DateTime dt = DateTime.ParseExact(gameCellsDownload[j].dateUpdate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                    GameSaveManager.SetSlotModifyTime(slot, MyClasses.MyTime.ConvertDateTimeToUnixTime(dt));
                                    GameSaveManager.SetSlotPlaytime(slot, 0);
                                    GameSaveManager.SetSlotLanguage(slot, gameCellsDownload[j].lang);
                                    if(gameCellsDownload[j].cheat != null) GameSaveManager.SetSlotCheatStatus(slot, gameCellsDownload[j].cheat.ToLower());
                                }
                            }
                        }
                    }
                },
                    /* failure */ (int errorCode, string errorMessage) => {
						Debug.Log("PHX - #SAVE - ["+ typeof(AccountManager).Name+"] _OnSyncSaveConplete() - errorCode=" + errorCode + " - errorMessage=" + errorMessage);
						_SetSaveSyncingError(ESaveSyncingError.FAILED);
					}
                );
                return;
            }
            else {
                Debug.Log("PHX - #SAVE- NEED UPDATE CELL LIST: " + mIsNeedUpdateCellList);
            }

            PhoenixDebug.LogError("SAVELOAD", "[" + typeof(AccountManager).Name + "] SAVE SYNCING DONE");
            // Reached only when no refresh was needed. The success callback fires only if no
            // download reported an error, and the sync timer is cancelled too.
            if (mSaveSyncingError == ESaveSyncingError.NONE && mOnSaveSyncingSuccessed != null)
            {
                mOnSaveSyncingSuccessed.Invoke();
                mOnSaveSyncingSuccessed = null;
                mTimerSyncTimeout = null;
            }
        }
    }

    /// <summary>
    /// Cancels any pending upload, then stamps the saved slot with the current time, language and
    /// cheat status. A save to slot -1 marks the reconnect copy. A cloud slot is uploaded 0.1 s
    /// later, but only when signed in and the cell list is loaded.
    /// </summary>
    private void _OnSaveGameComplete(bool result)
    {
        PhoenixDebug.LogFormat("SAVELOAD", "[" + typeof(AccountManager).Name + "] _OnSaveGameComplete() - result = " + result + " - IsAuthenticated = " + IsAuthenticated + "mListCell != null = " + (mListCell != null));
        mTimerUploadSave = null;

        if (result)
        {
            GameSaveManager.SetSlotModifyTime(mSaveSlotIndex, MyClasses.MyTime.CurrentUnixTime);
            GameSaveManager.SetSlotLanguage(mSaveSlotIndex, GameSave.Instance.CurrentSaveLanguage);
            GameSaveManager.SetSlotCheatStatus(mSaveSlotIndex, GameSave.Instance.CheatEnabled.ToString().ToLower());
            
                
                
            if (mSaveSlotIndex == -1)
            {
                HasLocalSaveForReconnect = true;
            }
            else if (IsAuthenticated && mListCell != null)
            {
                mTimerUploadSave = new MyClasses.MyTimer(0.1f);
            }
            PhoenixDebug.LogFormat("SAVELOAD", "_OnSaveGameComplete - IsAuthenticated = " + IsAuthenticated +
                                   "mListCell != null = " + (mListCell != null));
            mAnalyticsManager.CountSave();
        }

        // When an upload was scheduled, its result reaches mOnSaveCompleted instead. Here, users
        // without the no-ads flag for the current game always get false, whatever the save result.
        if (mTimerUploadSave == null && mOnSaveCompleted != null)
        {
            if (IsPaidUser(GameConfigs.indexGame)) {
                mOnSaveCompleted(result);
            } else {
                mOnSaveCompleted(false);
            }
            mOnSaveCompleted = null;
        }
    }

    /// <summary>
    /// Reuses an open loading dialog by retitling it, or creates one, and disables its button. It
    /// records the cloud-save setting and forces it on for the sign-in attempt.
    /// </summary>
    void _ShowLoading()
    {
        PhoenixDebug.Log("ACCOUNT", "AccountManager - _ShowLoading");
        if (GameManager.mLoadingDialog != null)
        {
            PhoenixDebug.Log("ACCOUNT", "AccountManager - GameManager.mLoadingDialog!=null");
            GameManager.mLoadingDialog.txtTitle.text = MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_GAME_SERVER");
        }
        else
        {
            PhoenixDebug.Log("ACCOUNT", "AccountManager - GameManager.mLoadingDialog==null");
            GameManager.mLoadingDialog = mGameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_TITLE_SIGN_IN_GAME_SERVER"), null);
        }
        GameManager.mLoadingDialog.SetActiveButton(false);

        mIsCloudSaveOriginalState = mIsCloudSave;
        mIsCloudSave = true;
    }

    void _HideLoading(string data = null)
    {
        if (GameManager.mLoadingDialog != null) {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }
    }
    /// <summary>
    /// Used as the login dialog's first confirm action and after a cell list failure. It drops the
    /// dialog reference and closes the loading dialog.
    /// </summary>
    private void HideLoadingAfterLoginConfirm(string msg = "")
    {
        if (mDialogLoginSuccess != null)
        {
            mDialogLoginSuccess = null;
        }
        
       
        _HideLoading();
    }


    void CloseSaveDialogOnError(string data)
    {
        
    }
    /// <summary>
    /// Returns the cells of one ROM index in list order; mListCell must be set. Null entries are
    /// skipped. A cell with an empty category is set to "0" in place and returned for the current
    /// call. Later calls then match it only through the "0" equality check, that is, for gameIndex
    /// 0.
    /// </summary>
    List<GameCellDownloadDTO> filterCell(int gameIndex) {
        List<GameCellDownloadDTO> cloudSaveItems = new List<GameCellDownloadDTO>();
        for (int i = 0; i < mListCell.Count; i++)
        {
            if (mListCell[i] == null)
            {
                PhoenixDebug.LogErrorFormat("SAVELOAD", "mListCell i = null {0}", i);
                continue;
            }
            if (string.IsNullOrEmpty(mListCell[i].category))
            {
                PhoenixDebug.LogFormat("SAVELOAD", "category = null with i = {0} , gameIndex = {1}", i,gameIndex);
                mListCell[i].category = "0";
                cloudSaveItems.Add(mListCell[i]);
                continue;
            }
            else
            {
                // A category starting with GameConfigs.GameCode is matched by its ending, numbered
                // from 1: gameIndex 0 matches a category ending in "1".
                if (mListCell[i].category.StartsWith(GameConfigs.GameCode))
                {
                    if (mListCell[i].category.EndsWith( (gameIndex+1).ToString() ) )
                    {
                        PhoenixDebug.LogFormat("SAVELOAD", "category = {2} with i = {0} , gameIndex = {1}", i, gameIndex, mListCell[i].category);
                        cloudSaveItems.Add(mListCell[i]);
                        continue;
                    }
                }
                // Plain numeric categories are numbered from 0, so "0" belongs to gameIndex 0.
                if (mListCell[i].category.Equals(gameIndex.ToString()))
                {

                    PhoenixDebug.LogFormat("SAVELOAD", "i = {0} , gameIndex = {1}, cat = {2}", i, gameIndex, mListCell[i].category);
                    cloudSaveItems.Add(mListCell[i]);

                }
                else
                {
                    PhoenixDebug.LogErrorFormat("SAVELOAD", "no case found with index = {0} , cat = {1} , gameIndex= {2}", i, mListCell[i].gameCellId, gameIndex);
                }

            }
        }
        return cloudSaveItems;
    }

    /// <summary>
    /// Sends the local slot file with its checksum to the cell id resolved for cloudIndex. A null
    /// reply or a NOT_UPLOADED status sends the same upload again while retries is above 0,
    /// decrementing retries after each one. Once retries is 0, the next such reply reports false to
    /// the pending callback.
    /// </summary>
    private void _UploadFileSave(int localIndex, int cloudIndex, int playtime, long dateUpdate, string language,bool cheat)
    {
        PhoenixDebug.Log("SAVELOAD", "_UploadFileSave() - localIndex=" + localIndex + " - cloudIndex=" + cloudIndex + " - LANG=" + language);
        mPhoenixSDK.UploadSave_New(GameSaveManager.GetSlotPath(localIndex), _GetCellID(cloudIndex), GameSaveManager.GetSlotChecksum(localIndex),
                                   playtime, dateUpdate, language, cheat, _GetPlatform(),
                                   /* success */ (GameCellDTO cloudSaveUploadResult) =>
            {
                if (cloudSaveUploadResult == null || cloudSaveUploadResult.status.Equals(PhoenixSDK.NOT_UPLOADED))
                {
                    if (retries > 0)
                    {
                        _UploadFileSave(localIndex, cloudIndex, playtime, dateUpdate, language, cheat);
                    }
                    else if (localIndex == -1 && mOnUploadLocalSaveCompleted != null)
                    {
                        mOnUploadLocalSaveCompleted(false);
                        mOnUploadLocalSaveCompleted = null;
                    }
                    else if (mOnSaveCompleted != null)
                    {
                        mOnSaveCompleted(false);
                        mOnSaveCompleted = null;
                    }
                    retries--;
                    return;
                }
                PhoenixDebug.Log("SAVELOAD", " _UploadFileSave() - uploaded " +
                    "\n- cloudIndex=" + cloudIndex + " - localIndex=" + localIndex +
                    " - lang=" + cloudSaveUploadResult.lang +
                    " - cheat=" + cloudSaveUploadResult.cheat +
                    " - cat=" + cloudSaveUploadResult.category +
                    " - mListCell =" + (mListCell != null ? mListCell.Count : 0)
                    );
                if (mListCell == null) {
                    mListCell = new List<GameCellDownloadDTO>();
                }
                // The list is padded with empty cells until cloudIndex is a valid position, so the
                // upload result can be stored there.
                while (cloudIndex >= mListCell.Count) {
                    mListCell.Add(new GameCellDownloadDTO());
                }
                if (cloudIndex < mListCell.Count)
                {
                    mListCell[cloudIndex].gameCellId = cloudSaveUploadResult.gameCellId;
                    mListCell[cloudIndex].checksum = cloudSaveUploadResult.checksum;
                    mListCell[cloudIndex].dateUpdate = cloudSaveUploadResult.dateUpdate;
                    mListCell[cloudIndex].lang = cloudSaveUploadResult.lang;
                    mListCell[cloudIndex].cheat = cloudSaveUploadResult.cheat;
                    // An empty server category is stored as "0", matching the way filterCell
                    // normalizes categories.
                    mListCell[cloudIndex].category = string.IsNullOrEmpty(cloudSaveUploadResult.category) ? "0" : cloudSaveUploadResult.category;
                    DateTime dt = DateTime.ParseExact(cloudSaveUploadResult.dateUpdate, "dd/MM/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    GameSaveManager.SetSlotModifyTime(cloudIndex, MyClasses.MyTime.ConvertDateTimeToUnixTime(dt));
                    GameSaveManager.SetSlotLanguage(cloudIndex, cloudSaveUploadResult.lang);
                    if(cloudSaveUploadResult.cheat != null) GameSaveManager.SetSlotCheatStatus(cloudIndex, cloudSaveUploadResult.cheat.ToLower());
                }

                // A reconnect upload also copies the local slot -1 file into slot cloudIndex
                // before reporting success.
                if (localIndex == -1 && mOnUploadLocalSaveCompleted != null)
                {
                    GameSaveManager.Copy(-1, cloudIndex);
                    mOnUploadLocalSaveCompleted(true);
                    mOnUploadLocalSaveCompleted = null;
                }

                if (mOnSaveCompleted != null)
                {
                    mOnSaveCompleted(true);
                    mOnSaveCompleted = null;
                }
            },
            /* failure */ (int errorCode, string errorMessage) => {
                // A hard SDK failure is not retried: both pending callbacks get false at once.
                PhoenixDebug.Log("SAVELOAD", "[" + typeof(AccountManager).Name + "] _UploadFileSave() - errorCode=" + errorCode + " - errorMessage=" + errorMessage);

                if (localIndex == -1 && mOnUploadLocalSaveCompleted != null)
                {
                    mOnUploadLocalSaveCompleted(false);
                    mOnUploadLocalSaveCompleted = null;
                }

                if (mOnSaveCompleted != null)
                {
                    mOnSaveCompleted(false);
                    mOnSaveCompleted = null;
                }
            });
    }

    /// <summary>
    /// The slot's save file is overwritten with the cell's download. syncIndex travels as text in
    /// customData so _OnDownloadSaveComplete can clear the matching download flag.
    /// </summary>
    private void _DownloadFileSave(int slotIndex, GameCellDownloadDTO cellData, int syncIndex = 0)
    {
        if (cellData == null)
        {
            return;
        }
        PhoenixDebug.Log("SAVELOAD", "[" + typeof(AccountManager).Name + "]_DownloadFileSave() - slotIndex=" + slotIndex + " - cellID=" + cellData.gameCellId+ " - lang=" + cellData.lang + " - cheat=" + cellData.cheat);

        StartCoroutine(_DownloadFile(GameSaveManager.GetSlotPath(slotIndex), cellData.url, _OnDownloadSaveComplete, syncIndex.ToString()));
    }

    /// <summary>
    /// A null cell id returns at once. Both outcomes of the delete request are only logged.
    /// </summary>
    private void _DeleteFileSave(string cellID)
    {
        if (cellID == null)
        {
            return;
        }
        PhoenixDebug.Log("SAVELOAD", "[" + typeof(AccountManager).Name + "] _DeleteFileSave() - cellID=" + cellID);

        mPhoenixSDK.DeleteSave_New(cellID,
            /* success */ (GameCellDTO success) => {
                PhoenixDebug.Log("SAVELOAD", "[" + typeof(AccountManager).Name + "] _DeleteFileSave() - delete successful (cellID=" + cellID + ")");
            },
            /* failure */ (int errorCode, string errorMessage) => {
                PhoenixDebug.Log("SAVELOAD", "[" + typeof(AccountManager).Name + "] _DeleteFileSave() - errorCode=" + errorCode + " - errorMessage=" + errorMessage);
            }
        );
    }

    /// <summary>
    /// Clears both callbacks after invoking success, so a later timeout or error does not fire for
    /// the same registration.
    /// </summary>
    private void _SetSaveSyncingSuccess()
    {
        mSaveSyncingError = ESaveSyncingError.NONE;

        if (mOnSaveSyncingSuccessed != null)
        {
            mOnSaveSyncingSuccessed();

            mOnSaveSyncingSuccessed = null;
            mOnSaveSyncingFailed = null;
        }
    }

    /// <summary>
    /// Records the error even when no callback is registered, so _OnDownloadSaveComplete can see it
    /// later. It clears both callbacks after invoking failure.
    /// </summary>
    private void _SetSaveSyncingError(ESaveSyncingError error)
    {
        mSaveSyncingError = error;

        if (mOnSaveSyncingFailed != null)
        {
            mOnSaveSyncingFailed(mSaveSyncingError);

            mOnSaveSyncingFailed = null;
            mOnSaveSyncingSuccessed = null;
        }
    }

    #endregion
    #region Files manipulation

    /// <summary>
    /// Creates the file when missing and then replaces its whole contents.
    /// </summary>
    private void _SaveFile(string path, string data)
    {
        if (!File.Exists(path))
        {
            File.Create(path).Close();
        }
        File.WriteAllText(path, data);
    }

    /// <summary>
    /// Returns null when the file does not exist.
    /// </summary>
    private string _LoadFile(string path)
    {
        if (File.Exists(path))
        {
            return File.ReadAllText(path);
        }
        return null;
    }

    /// <summary>
    /// Waits for the request. On success the bytes overwrite path, and the callback gets the file's
    /// text read back from disk. On error the file is left untouched and the callback gets null,
    /// with customData passed through either way.
    /// </summary>
    private IEnumerator _DownloadFile(string path, string url, Action<string, string> callback, string customData = null)
    {
        PhoenixDebug.LogError("SAVELOAD", "[" + typeof(AccountManager).Name + "] _DownloadFile() - path=" + path + " - url=" + url);

        WWW www = new WWW(url);
        yield return www;
        if (string.IsNullOrEmpty(www.error))
        {
            File.WriteAllBytes(path, www.bytes);
        }

        if (callback != null)
        {
            callback(string.IsNullOrEmpty(www.error) ? _LoadFile(path) : null, customData);
        }
    }
    #endregion

    #region Toolbox

    /// <summary>
    /// Returns null when the list is not loaded or the index is past its end.
    /// </summary>
    GameCellDownloadDTO _GetCell(int index)
    {
        if (mListCell != null && index < mListCell.Count)
        {
            return mListCell[index];
        }
        return null;
    }

    /// <summary>
    /// The global slot index is reduced to a position within the current game's filtered cells.
    /// With a MAX_SLOT of 3, slot 4 becomes position 1, the second cell. Null is returned when that
    /// many cells do not exist.
    /// </summary>
    string _GetCellID(int index)
    {
        int localIndex = index % GameSave.MAX_SLOT;
        List<GameCellDownloadDTO> listCell = filterCell(GameConfigs.indexGame);
        if (listCell != null && localIndex < listCell.Count)
        {
            PhoenixDebug.LogFormat("SAVELOAD", "_GetCellID at cell {0} has cellid {1} with index {2}", localIndex, listCell[localIndex].gameCellId, index);
            return listCell[localIndex].gameCellId;
        }
        PhoenixDebug.LogErrorFormat("SAVELOAD", "_GetCellID no cell found with index {0} - mListCell = {1} - listCell{2}", index, mListCell.Count, listCell.Count);
        return null;
    }

    /// <summary>
    /// tvOS maps to UNKNOWN, and every platform not listed, including the editor, maps to PC.
    /// </summary>
    PhoenixSDK.PlatformOS _GetPlatform()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return PhoenixSDK.PlatformOS.Android;
            case RuntimePlatform.IPhonePlayer:
                return PhoenixSDK.PlatformOS.iOS;
            case RuntimePlatform.tvOS:
                return PhoenixSDK.PlatformOS.UNKNOWN;

            default:
                return PhoenixSDK.PlatformOS.PC;
        }
    }

    /// <summary>
    /// Compares the device country with every region from the SDK, ignoring case. The loop does not
    /// stop early, and any match makes the result true.
    /// </summary>
    public bool GetAdBlockedStatusByRegion()
    {
        bool isBlocked = false;

        blockedRegions = mPhoenixSDK.GetUnderAgeAdBlockedRegions();
        for (int i = 0; i < blockedRegions.Count; i++)
        {
            PhoenixDebug.Log("Blocked Countries: " + blockedRegions[i] + " | Device: " + Country);
            if (Country.ToLower().Equals(blockedRegions[i].ToLower()))
            {
                isBlocked = true;
            }
        }


        return isBlocked;
    }

    public string GetGameTitle() {
        return mPhoenixSDK.GetGameTitle();
    }

    /// <summary>
    /// Country code from the Android detector, independent of the localization country used by
    /// Country.
    /// </summary>
    public string GetDeviceCountry()
    {
        return CountryDetectorAndroid.GetCountryCode();
    }

    #endregion

    #region AgeGate
    /// <summary>
    /// Sends the age to the server and only logs the outcome. The locally stored UserAge is not
    /// changed here.
    /// </summary>
    public void UpdateUserAge(int userAge) {
        mPhoenixSDK.UpdateUserAge(userAge,
        /* success */(int age) => {
            PhoenixDebug.Log("AGEGATE", "[" + typeof(AccountManager).Name + "] UpdateUserAge() - SUCCESS");
        },
        /* failure */(int errorCode, string errorMessage) => {
            PhoenixDebug.Log("AGEGATE", "[" + typeof(AccountManager).Name + "] UpdateUserAge() - errorCode=" + errorCode + " - errorMessage=" + errorMessage);
        });
    }

    #endregion

    #region ForceUpdate

    private bool isCheckingNewVersion = false;
    private bool newVersionChecked = false;
    /// <summary>
    /// A supported version clears the stored update flag and URL. An unsupported one stores flag 1
    /// and the download URL for other code to read. Errors also mark the check done, so it is not
    /// retried this session.
    /// </summary>
    void CheckingForceUpdateNewVersion(string gameKey, int version, PhoenixSDK.PlatformOS os)
    {
        isCheckingNewVersion = true;
        mPhoenixSDK.onCheckNewVersionAvaiable(gameKey, version, os,
        /* success */(ForceUpdateResponse response) => {            
            isCheckingNewVersion = false;
            PhoenixDebug.Log("CheckingForceUpdateNewVersion :: gameKey=" + gameKey + "-result=" + response.supported + "-url=" + response.downloadUrl);
            if (response.supported)
            {
                PlayerPrefs.SetInt("IS_NEW_VERSION_AVAILABLE", 0);
                PlayerPrefs.SetString("KEY_URL_NEW_VERSION", string.Empty);
                PhoenixDebug.Log("ForceUpdate:: CheckingForceUpdateNewVersion: Your version is still supported by GameServer. Enjoy!!!");
            }
            else
            {
                PlayerPrefs.SetInt("IS_NEW_VERSION_AVAILABLE", 1);
                PlayerPrefs.SetString("KEY_URL_NEW_VERSION", response.downloadUrl);
                PhoenixDebug.Log("ForceUpdate:: CheckingForceUpdateNewVersion: FORCE UPDATE NEW VERSION!!!");
            }
            newVersionChecked = true;
        },
        /* failure */ (int errorCode, string errorMessage) => {
            isCheckingNewVersion = false;
            newVersionChecked = true;
            PhoenixDebug.Log("[" + typeof(AccountManager).Name + "] CheckingForceUpdateNewVersion() - errorCode=" + errorCode + " - errorMessage=" + errorMessage);
        });
    }
    #endregion

    #region set local purchase verify

    /// <summary>
    /// Enables the flag of the first SKU whose id appears anywhere in paymentID. If that SKU is the
    /// last entry of Android_NoAdsItem and there is more than one, every flag is enabled. The two
    /// SKU arrays must have the same length for the last index to mean the same item.
    /// </summary>
    public void setKeyIsEnableLocalIAP(string paymentID, Action<string> ClampUserRoleCallback)
    {
        for (int i = 0; i < IAPManager.SKU_REMOVEADS_ITEM.Length; i++)
        {
            if (paymentID.Contains(IAPManager.SKU_REMOVEADS_ITEM[i]))
            {
                if (Instance.getKeyIsEnableLocalIAP(i) == 0)
                {
                    Instance.setKeyIsEnableLocalIAP(i, true);
                    PhoenixDebug.Log("IAP_ ClampUserRole:: Clamp User role successful . Congratulation !");
                }
                else
                {
                    PhoenixDebug.Log("IAP_ ClampUserRole:: User is already a Premium User !");
                }

                if (i == GameConfigs.Android_NoAdsItem.Length - 1 && GameConfigs.Android_NoAdsItem.Length >1)
                {
                    for (int j = 0; j < GameConfigs.Android_NoAdsItem.Length; j++)
                    {
                        Instance.setKeyIsEnableLocalIAP(j, true);
                    }
                }
                break;
            }
        }
    }
    #endregion
	
}
