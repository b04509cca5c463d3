/*
 * Drives the first scene. On enable it registers with the game manager, reads the stored
 * location-permission flag and, unless consent is still pending in a GDPR region, starts ads after
 * a short delay. Start begins the legal and regulation checks, registers push notifications
 * outside the GDPR region, marks the game as loaded, caches the location permission and plays the
 * intro video. The intro and location dialogs lead to ContinueToMainMenu, which opens the game
 * chooser or, for GDPR users without current consent, the age gate.
 */
using UnityEngine;
using Zenject;
using System;
using MyClasses;

public class SplashScene : BaseGameScene
{
    [Inject]
    protected AdsManager _adManager;

    const string key_game_loaded = "key_game_loaded";

    public override bool IsGame
    {
        get
        {
            return false;
        }
    }
    static Action bdn;

    private bool shouldAskForLocationPermission = true;

    public AudioClip clip;
    public VideoPlayerHandler videoPlayerHandler;

    bool locationAccessGranted;

    public GameObject showLog;

    public bool IsGameLoaded
    {
        get
        {
            // Stored as 1 or 0, and any positive value reads as loaded. Before Start first sets
            // it, the default 0 reads false.
            return PlayerPrefs.GetInt(key_game_loaded, 0) > 0;
        }
        set
        {
            PlayerPrefs.SetInt(key_game_loaded, value ? 1 : 0);
        }
    }

    void OnEnable()
    {
        PhoenixDebug.Initialise();
        gameManager.SplashScene = (this);
        // A missing key defaults to 1, so the dialog is offered until the stored flag becomes
        // something other than 1.
        shouldAskForLocationPermission = PlayerPrefs.GetInt("KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION", 1) == 1;
        showLog.SetActive(false);
        // Ads start outside the GDPR region, or inside it only after the first launch once consent
        // is accepted.
        if (!GameConfigs.IsInGDPRRegion || (!GameConfigs.FirstLaunch && GameConfigs.IsInGDPRRegion && GameConfigs.ConsentAccepted))
        {
            CallActionDelay(() =>
            {
                InitialiseAds();
            }, 0.05f);
        }
    }

    void Start()
    {
        
        if (NetworkManager.Instance.IsConnect)
        {
            ServicesManager.Instance.CheckForLegalReferenceUpdate();
            ServicesManager.Instance.DownloadCountryRegulationIndex();
        }
        CallActionDelay(() =>
        {
            ServicesManager.Instance.CheckForCountryRegulationUpdate();

            // The inner delay is scheduled only when the outer one fires, so registration waits
            // for both, 0.3 and then 0.4.
            CallActionDelay(() =>
            {
                if (!GameConfigs.IsInGDPRRegion)
                {
                    FindObjectOfType<PushNotificationManager>().RegisterForNotification();
                }
            }, 0.4f);
        }, 0.3f);
        IsGameLoaded = true;


        // Read once here. CheckForLocationPermission later uses this cached value.
        locationAccessGranted = AndroidPermissionGranter.IsPermissionGranted(AndroidPermissionGranter.Permission.ACCESS_COARSE_LOCATION);
        videoPlayerHandler.PlayVideo();

        ServicesManager.Instance.CheckForLegalReferenceUpdate();
    }

    public void InitialiseAds()
    {
        // The inited flag keeps a second call, from OnEnable or elsewhere, from initialising
        // again. The cross-promotion load is skipped on first launch.
        if (!_adManager.IsAdsManagerInited)
        {
            _adManager.InitAndPreload();
            if (!GameConfigs.FirstLaunch)
            {
                CallActionDelay(() =>
                {
                    _adManager.LoadXPromotion();
                }, 0.05f);
            }
        }
    }

    public void CheckForLocationPermission()
    {
        PhoenixDebug.Log("PERMISSION", "LOCATION ACCESS GRANTED = " + locationAccessGranted);
        if (!locationAccessGranted && shouldAskForLocationPermission)
        {
            StartCoroutine(ShowDialogLocationAccessDeclaration());
        }
        else
        {
            ContinueToMainMenu();
        }
    }

    public void ShowLocationSettingsInstruction()
    {
        PhoenixDebug.Log("PERMISSION", "SHOW INSTRUCTION");
        // The localized text takes the product name into its first placeholder. Confirming the
        // dialog continues to the main menu.
        string mes = string.Format(MyLocalizationManager.LoadKey("_LOCATION_ENABLE_PERMISSIONS"), Application.productName);

        gameManager.CreateConfirmationDialog(string.Empty, mes, false, ContinueToMainMenu);
    }

    public void StartScene(string data = "")
    {
        
    }

    public void ContinueToMainMenu(string data = "")
    {
        string nextScene = string.Empty;
        nextScene = "ChooseGame";

        // Outside the GDPR region the game chooser always opens. Inside it, an updated legal
        // reference or missing consent sends the player to the age gate first. The data argument
        // is not used.
        if (!GameConfigs.IsInGDPRRegion)
        {
            FindObjectOfType<SceneOpener>().OpenScene(nextScene);
        }
        else
        {
            if (GameConfigs.LegalReferenceUpdated || !GameConfigs.ConsentAccepted)
            {
                FindObjectOfType<SceneOpener>().OpenScene("AgeGate");
            }
            else
            {
                FindObjectOfType<SceneOpener>().OpenScene(nextScene);
            }
        }   
    }

}
