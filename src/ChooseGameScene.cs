using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;
using MyClasses;

using OnePF;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ChooseGameScene : BaseGameScene {
    [Inject]
    protected AnalyticsManager _analyticsManager;
    [Inject]
    protected AccountManager _accManager;
    protected ServicesManager _servicesManager;

    public BaseGameDialog prefabRemoveAllAds;
    public SceneOpener sceneOpener;
    public Text noAdText;

    [System.NonSerialized]
    public bool hideDorbetorForever;
    public bool lockAllButtons = false;       // Used to prevent all buttons pressed after Back button pressed

    // The dialog object to show DORBETOR Forever message
    private DialogDorbetorForever dialogDorbetorForever = null;

    // The object to show the web view is loading
    private GameObject webViewIconLoading = null;

    DialogLoading dialogLoadingSync;

    DialogConfirmation dialogNoAdsPurchaseSuccess;
    DialogConfirmation dialogRemoveAdConfirmed;

    private List<EnumCollection.SettingsType> enabledSettingsTypeList = null;

    public Transform content;
    public ScrollRect scrollRect;
    public GameObject prefabCoverGame;

    [Inject]
    IAPManager iapManager;
    public Button btnNoAds;

    DialogRemoveAllAds dialogRemoveAds;
    // Use this for initialization
    private void Start() {
        initCoverOfGame();

        if (PlayerPrefs.GetInt("IS_NEW_VERSION_AVAILABLE", 0) == 1 && !isCallingShowDialogUpdate) {
            StartCoroutine(ShowDialogUpdateNewVersion());
        } else {
            if (_servicesManager == null)
                _servicesManager = ServicesManager.Instance;
            if (this.GameSceneComponent == null)
                this.GameSceneComponent = new GameSceneComponent(this);
            this.GameSceneComponent.UpdateNoAdsButton();

            if (gameManager == null)
                gameManager = FindObjectOfType<GameManager>();
            if (_accManager == null)
                _accManager = AccountManager.Instance;
            if (PushNotificationManager.IsNotificationEnabled)
                this.GameManager.FirebaseManager.StartCoroutine(this.GameManager.FirebaseManager.SubscribeTopics());

            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            _accManager.IsReadyToPromptForCloudSaveTransfer = _accManager.IsAuthenticated;

            // Laucnh scene choose multipler on delay 2'
            Invoke("TriggerEventDeeplinking", 2);
            GameInputController.Instance.enabled = true;
            GameInputController.Instance.isEnableUpdate = true;
        }
    }

    void TriggerEventDeeplinking() {
        EventManager.TriggerEvent("StartJoinOnlineMultiplayer");
    }

    void initCoverOfGame() {
        for (int i = 0; i < GameConfigs.romNames.Length; i++) {
            GameObject item = Instantiate(prefabCoverGame, content.transform);
            item.GetComponent<MyImageLoader>().m_Path = string.Format("Cover/Cover{0}", i + 1);
            item.GetComponent<MyImageLoader>().Refresh();
            int indexGame = i;
            item.GetComponent<Button>().onClick.AddListener(() => {
                chooseGame(indexGame);
            });
            item.transform.SetParent(content);
            item.transform.localScale = Vector3.one;
        }
        scrollRect.horizontal = GameConfigs.romNames.Length > 3 ? true : false;
        ControlNavigationHandler.Instance.SetNewStateName(gameObject);
    }



    private void OnEnable() {
        if(PhoenixDebug.tagsList == string.Empty){
			PhoenixDebug.Initialise();
        }

        if (gameManager == null) {
            gameManager = FindObjectOfType<GameManager>();
        }
        gameManager.ChooseGameScene = this;

        if (AccountManager.Instance.IsNoAdsVersion_All) {            
            btnNoAds.interactable = false;
        }
    }
    // Update is called once per frame
    void Update () {
        if (PlayerPrefs.GetInt("IS_NEW_VERSION_AVAILABLE", 0) == 1 && !isCallingShowDialogUpdate) {
            StartCoroutine(ShowDialogUpdateNewVersion());
        }

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetButtonDown ("Cancel")) {
            OnBackButtonPressed();
        }
    }

    private void OnDisable() {
    }

    public override void OnBackButtonPressed() {
        if (lockAllButtons) return;

        lockAllButtons = true;

        if (dialogForceUpdateNewVersion != null) {
            Application.Quit();
        }
        else if (IsForeground) {
            // Show confirm dialog exit the game
            string title = MyLocalizationManager.LoadKey("_DIALOG_TITLE_EXIT_GAME");
            string content = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_EXIT_GAME");
            string yesButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
            string noButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
            gameManager.CreateYesNoDialog(string.Empty, title, content, yesButton, noButton, onClickExit);
        }
        else {
            // Close the dialog which shows as foreground
            CloseCurrentDialog("BUTTON_ACTION_CLOSE");
        }

        CallActionDelay(() => {
            lockAllButtons = false;
        }, 0.2f);
    }

    private void onClickExit(string data) {
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call<bool>("moveTaskToBack", true);
        AndroidJavaObject process = new AndroidJavaClass("android.os.Process");
        int pid = process.CallStatic<int>("myPid");

        process.CallStatic("killProcess", pid);
    }

    public void OnNoAdsButtonClicked(string data) {
        if (lockAllButtons) return;

        if (sceneController.CurrentGameScene == null) return;

        // Handle IAP purchase
        if (!NetworkManager.Instance.IsConnect) {
            gameManager.CreateNoInternetSignInRequiredDialog(OnNoAdsButtonClicked, null, null, true);
            return;
        }
        int totalProductionAble = 0;
        for (int i = 0; i < AccountManager.isProductionAllowed.Length; i++) {
            if (AccountManager.isProductionAllowed[i]) {
                totalProductionAble++;
            }
        }
        if (totalProductionAble == 0) {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_IAP_ERROR_TITLE"), MyLocalizationManager.LoadKey("_IAP_ERROR_CONTENT"), null);
            return;
        }
        if (!AccountManager.Instance.IsNoAdsVersion_All) {
            dialogRemoveAds = (DialogRemoveAllAds)gameManager.DIALOG_OPENER.OpenDialog(prefabRemoveAllAds);
            dialogRemoveAds.setRemoveAdsAction(RemoveAdsSkuItem);
        }
    }

    #region ===================================== WEBVIEW FUNCTION =====================================
    /**
     * Internal function to enable/disable the web view icon loading
     * @param status true to show the icon loding, false to hide the icon loading
     */
    private void OnEnableIconLoading(bool status) {
        webViewIconLoading.SetActive(status);
    }

    #endregion
    #region ===================================== IAP FUNCTION =====================================

    /**
     * Internal function to handle touching RemoveAds button
     */
    private void RemoveAdsSkuItem(int indexSKUItem) {
        if (!NetworkManager.Instance.IsConnect) {
            gameManager.CreateNoInternetSignInRequiredDialog(OnNoAdsButtonClicked, null, null, true);
            return;
        }
        if (GameManager.mLoadingDialog == null ) {
            purchaseItem(IAPManager.SKU_REMOVEADS_ITEM[indexSKUItem]);
        }
    }

    public void purchaseItem(string productID, bool isSubscription = false) {
        PhoenixDebug.Log("IAP", "purchaseItem CALLED");
        if (GameManager.mLoadingDialog != null)
        {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }
        GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"), null);
        GameManager.mLoadingDialog.SetActiveButton(false);

        if (!isSubscription) {
            iapManager.purchaseProduct(productID, OnPurchaseSuccessed, OnPurchaseFailed);
        } else {
            iapManager.purchaseSubscription(productID, OnPurchaseSuccessed, OnPurchaseFailed);
        }
    }

    /**
     * Function calls when purchase successfully
     */
    void OnPurchaseSuccessed(Purchase purchaseInfo) {
        PhoenixDebug.Log("IAP", "OnPurchaseSuccess CALLED");
        PhoenixDebug.Log("IAP", "OnPurchaseSuccessed: " + (purchaseInfo != null ? purchaseInfo.Serialize() : "null"));
        if (GameManager.mLoadingDialog != null)
        {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }

        if (purchaseInfo != null) {
            GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"), null);
            GameManager.mLoadingDialog.SetActiveButton(false);
            FinishedPurchase(purchaseInfo);
        }
    }

    void FinishedPurchase(Purchase purchaseInfo)
    {
        if(_analyticsManager != null)
        {
            _analyticsManager.BuyNoAdsAfPurchase(purchaseInfo, purchaseInfo.Sku, purchaseInfo.OrderId);
        }
        this.GameManager.FirebaseManager.SubscribeUserPayingStatus();
        {
            string titleSuccess = MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS");
            string contentSuccess = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_SUCCESS");
            dialogNoAdsPurchaseSuccess = this.GameManager.CreateConfirmationDialog(string.Empty, titleSuccess, contentSuccess, null);
            dialogNoAdsPurchaseSuccess.confirmAction = ClampUserRole;
            dialogNoAdsPurchaseSuccess.closeAction = ClampUserRole;
            dialogNoAdsPurchaseSuccess.confirmData = purchaseInfo.Sku;
        }
    }

    void OnPurchaseFailed(int error, string message) {
        PhoenixDebug.LogError("IAP", "OnPurchaseFailed: eror: " + error + " ; message: " + message);
        if (GameManager.mLoadingDialog != null)
        {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }
        
        if (message.Contains("Item Already Owned")) {
            this.GameManager.CreateConfirmationDialog(
                string.Empty,
                MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
                MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_ERROR_ALREADY_OWNED"), 
                null
            );
        }
    }

    void _OnCheckPayment(string msg) {
        PhoenixDebug.Log("IAP", "_OnCheckPayment CALLED - PAYMENT ID: " + msg);
        iapManager.selectedSku = null;
        if (string.IsNullOrEmpty(msg)) {
            this.GameManager.CreateConfirmationDialog(
                string.Empty, 
                MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
                MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_ERROR_CANT_BUY"),
                null
                );
        } else if (msg.Contains("ERROR:")){ // CANNOT GET PAYMENT ID - CLIENT HAS LOST CONNECTION ? 
            this.GameManager.CreateConfirmationDialog(
                string.Empty,
                MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
                msg,
                null
                );
        } else {
            this.GameManager.FirebaseManager.SubscribeUserPayingStatus();
            {
                string titleSuccess =  MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS");
                string contentSuccess = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_SUCCESS");
                dialogNoAdsPurchaseSuccess = this.GameManager.CreateConfirmationDialog(string.Empty, titleSuccess, contentSuccess, null);
                dialogNoAdsPurchaseSuccess.confirmAction = ClampUserRole;
                dialogNoAdsPurchaseSuccess.closeAction = ClampUserRole;
                dialogNoAdsPurchaseSuccess.confirmData = msg;
            }
        }
    }

    void ClampUserRole(string paymentID) {
        PhoenixDebug.Log("IAP", "ClampUserRole: " + paymentID);
        if (GameManager.mLoadingDialog != null)
        {
            PhoenixDebug.Log("IAP", "ClampUserRole - GameManager.mLoadingDialog != null - CLOSING mLoadingDialog");
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }

        AccountManager.Instance.setKeyIsEnableLocalIAP(paymentID, ClampUserRoleCallback);
        string contentDialog = string.Empty;
        if (AccountManager.Instance.IsNoAdsVersion_All) {
            contentDialog = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
        } else {
            contentDialog = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME");
        }
        dialogRemoveAdConfirmed = this.GameManager.CreateConfirmationDialog(
            string.Empty,
            MyLocalizationManager.LoadKey("_REMOVE_ADS_TITLE"),
            contentDialog,
            CloseAllDialogsAfterBuyingNoAdsSuccess
            );

        PhoenixDebug.Log("IAP", "Show DialogRemoveAdConfirmed");
        /// Always save the Values;
        PlayerPrefs.Save();
        /// Simple Update state: 
        /// UPDATE STATE OF THE ADS
        this.GameSceneComponent.UpdateAds();
        /// UPDATE STATE OF THE BUTTON
        this.GameSceneComponent.UpdateNoAdsButton();
    }

    void ClampUserRoleCallback(string msg) {
        PhoenixDebug.Log("IAP", "ClampUserRoleCallback.msg: "+msg);
        if (msg.Contains("ERROR:")) {
            string errorCode = msg.Substring(msg.LastIndexOf(":") + 1);
            PhoenixDebug.Log("IAP", "Cannot upgrade User's Role");

            if (errorCode == "120")
            { // ALREADY USED BY OTHER ACC
                string titleDialog = MyLocalizationManager.LoadKey("_DIALOG_TITLE_UPDATE_USER_ERROR_ALREADY_USE");
                string contentDialog = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_UPDATE_USER_ERROR_ALREADY_USE");
                this.GameManager.CreateConfirmationDialog(string.Empty, titleDialog, contentDialog, null);
            }
            else
            { // FOR OTHER ERROR CHECK INTERNET FIRST, THEN SHOW RESTORE PURCHASE ERROR
                StartCoroutine(ServicesManager.Instance.checkInternetConnection(ClampUser_Error));
            }
        }
        else {
            string contentDialog = string.Empty;
            if (AccountManager.Instance.IsNoAdsVersion_All) {
                contentDialog = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
            } else {
                contentDialog = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME");
            }
            Purchase purchaseInfo = iapManager.GetPurchase(msg);
            if(purchaseInfo != null){
                PhoenixDebug.LogError("IAP", "COMSUME ITEM ON CLAIM");
                OpenIAB.consumeProduct(purchaseInfo);
            }
            dialogRemoveAdConfirmed = this.GameManager.CreateConfirmationDialog(
                string.Empty,
                MyLocalizationManager.LoadKey("_REMOVE_ADS_TITLE"),
                contentDialog,
                CloseAllDialogsAfterBuyingNoAdsSuccess
                );
            dialogRemoveAdConfirmed.ClosePreviousDialogs = true;
            this.GameSceneComponent.UpdateAds();
            this.GameSceneComponent.UpdateNoAdsButton();
        }
    }

    void CloseAllDialogsAfterBuyingNoAdsSuccess(string msg = "") {
        dialogRemoveAdConfirmed.OnCloseClicked("CLOSE_PREVIOUS_DIALOGS");
    }

    void ClampUser_Error(bool isConnected) {
        if (!isConnected) {
            ServicesManager.Instance.showConnectionError(null);
        } else {
            string titleError = MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_ERROR");
            string contentError = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_ERROR");
            this.GameManager.CreateConfirmationDialog(string.Empty, titleError, contentError, null);
        }
    }

    void NonPayerOffline(bool online) {
        if (!online && !NetworkManager.Instance.IsConnect) {
            this.GameManager.CreateConfirmationDialog(
                string.Empty,
                MyLocalizationManager.LoadKey("_BOOT_NO_INTERNET_TITLE"),
                MyLocalizationManager.LoadKey("_BOOT_NO_INTERNET_BODY"),
                null
            );
        }
    }
    #endregion

    #region =====================================   BASE_GAME_SCENE FUNCTION =====================================
    /**
     * @see BaseGameScene.onBecomeForeground()
     */
    public override void OnBecomeForeground() {
        base.OnBecomeForeground();
        if (AccountManager.Instance.IsNoAdsVersion_All) {
            this.GameSceneComponent.UpdateNoAdsButton();
        }

        Button[] listButtons = GetComponentsInChildren<Button>(true);
        foreach (Button button in listButtons) {
            button.enabled = true;
        }

        Selectable[] listSelectableAll = GetComponentsInChildren<Selectable>();
        foreach (Selectable selectable in listSelectableAll) {
            selectable.enabled = true;
        }
    }
    /**
     * @see BaseGameScene.onBecomeBackground()
     */
    public override void OnBecomeBackground() {
        base.OnBecomeBackground();
        Button[] listButtons = GetComponentsInChildren<Button>();
        foreach (Button button in listButtons) {
            button.enabled = false;
        }

        Selectable[] listSelectableAll = GetComponentsInChildren<Selectable>();
        foreach (Selectable selectable in listSelectableAll) {
            selectable.enabled = false;
        }
    }
    #endregion

    #region OTHER FUNCTIONS
    public void chooseGame(int indexGame) {
        if (lockAllButtons) return;
        lockAllButtons = true;

        GameConfigs.indexGame = indexGame;
        string rom = "ROMS/R_{0}" + GameConfigs.ROMLanguageCode;
        rom = string.Format(rom, indexGame + 1);
        GameConfigs.selectedRomName = rom;
        GameObject.FindObjectOfType<SceneOpener>().OpenScene("MainMenu");

        CallActionDelay(() => {
            lockAllButtons = false;
        }, 0.2f);
    }

    /// <summary>
    /// Execute when doing restore
    /// </summary>
    public void OnClickRestore(bool isConnected) {
        bool isNoAdsAllGame = AccountManager.Instance.IsNoAdsVersion_All;
        if (isNoAdsAllGame) {
            // Show dialog to announce user User purchased No Ads all games
            string titleStr = MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_NO_ADS_ALREADY");
            string contentStr = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_NO_ADS_ALREADY");
            gameManager.CreateConfirmationDialog(string.Empty, titleStr, contentStr, null);

            return;
        }
        if (!NetworkManager.Instance.IsConnect) {
            NetworkManager.Instance.onRetryCallback = OnClickRestore;
            gameManager.CreateNoInternetSignInRequiredDialog(NetworkManager.Instance.OnConnectionRetry, null, null, true);
            return;
        }
        if (this.GameSceneComponent != null) {
            this.GameSceneComponent.RestorePurchase();
        }
    }
    #endregion
}
