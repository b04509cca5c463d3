/*
 * Wraps the ad SDK's Android calls for banners, interstitials, rewarded videos and cross-promo,
 * turning its static events into flags, analytics calls and public Action callbacks for other
 * code. Init must run first: it attaches the handlers, picks the normal or _COPPA unit IDs from
 * GameConfigs by the account's under-age flag, sets consent and starts the SDK, whose initialized
 * event loads the first banner and interstitial. Interstitial and cross-promo share the SDK's
 * interstitial events and are told apart by unit ID. Interstitial and rewarded-video loads share
 * one loading dialog, and each arms a 10 second timeout that goes through its own failure path.
 */
using System;
using UnityEngine;
using Zenject;
using MyClasses;

public class AdsManager : MonoBehaviour
{
	[Inject]
	private AnalyticsManager mAnalyticsManager;
	[Inject]
	protected GameManager gameManager;
	private bool isAdsManagerInited;
	public bool showXPromoOnMainMenuStart;
	public bool MPXPromoReady;

	/// <summary>
	/// Set when a banner or native ad is clicked or an interstitial is shown; this class only sets
	/// it, never clears or reads it. NonSerialized keeps Unity from saving it with the component.
	/// </summary>
	[NonSerialized]
	public bool skipShowingAdOnResume;

	/// <summary>
	/// The getter is true only when Init has finished and isAllowShowAds is true, so turning ads
	/// off through IsAllowShowAds makes the interstitial getters report false and ShowInterstitial
	/// and LoadInterstitial return early, without detaching any handler.
	/// </summary>
	public bool IsAdsManagerInited
	{
		get
		{
			return (this.isAdsManagerInited && this.isAllowShowAds);
		}
		set
		{
			this.isAdsManagerInited = value;
		}
	}

	public bool IsAllowShowAds
	{
		get
		{
			return this.isAllowShowAds;
		}
		set
		{
			this.isAllowShowAds = value;
		}
	}

	/// <summary>
	/// Both getters report false whenever IsAdsManagerInited is false, whatever the stored flags
	/// hold.
	/// </summary>
	public bool IsInterstitialLoaded
	{
		get
		{
			return (this.IsAdsManagerInited ? this.isInterstitialAvailable : false);
		}
	}

	public bool IsInterstitialShowing
	{
		get
		{
			return (this.IsAdsManagerInited ? this.isInterstitialShowing : false);
		}
	}

	public void InitAndPreload()
	{
		this.Init();
	}

	public void Init()
	{
		if (this.IsAdsManagerInited)
		{
			PhoenixDebug.LogError("ADS", "AdsManager already loaded");
			return;
		}
		// Handlers are attached before the SDK is started, so the SDK-initialized event, which
		// loads the first banner and interstitial, has a listener when it arrives.
		MoPubManager.OnSdkInitializedEvent += this.OnSdkInitalizedEvent;
		
		MoPubManager.OnAdLoadedEvent += this.OnAdLoadedEvent;
		MoPubManager.OnAdFailedEvent += this.OnAdFailedEvent;
		MoPubManager.OnAdClickedEvent += this.OnAdClickedEvent;

		//XPROMO
		MoPubManager.OnInterstitialLoadedEvent += this.OnXPromoLoadedCallback;
		// These and the interstitial handlers below subscribe to the same three SDK interstitial
		// events, so each handler receives every interstitial event and acts only on its own unit
		// ID at index [0].
		MoPubManager.OnInterstitialFailedEvent += this.OnXPromoFailedCallback;
		MoPubManager.OnInterstitialDismissedEvent += this.OnXPromoDismissedCallback;

		//INTERSTITIAL
		MoPubManager.OnInterstitialLoadedEvent += this.OnInterstitialLoadedEvent;
		MoPubManager.OnInterstitialFailedEvent += this.OnInterstitialFailedEvent;
		MoPubManager.OnInterstitialDismissedEvent += this.OnInterstitialDismissedEvent;
		
		//REWARD VIDEO
		MoPubManager.OnRewardedVideoLoadedEvent += this.OnRewardedVideoLoadedEvent;
		MoPubManager.OnRewardedVideoFailedEvent += this.OnRewardedVideoFailedEvent;
		MoPubManager.OnRewardedVideoShownEvent += this.OnRewardedVideoShownEvent;
		MoPubManager.OnRewardedVideoClickedEvent += this.OnRewardedVideoClickedEvent;
		MoPubManager.OnRewardedVideoFailedToPlayEvent += this.OnRewardedVideoFailedToPlayEvent;
		MoPubManager.OnRewardedVideoReceivedRewardEvent += this.OnRewardedVideoReceivedRewardEvent;
		MoPubManager.OnRewardedVideoClosedEvent += this.OnRewardedVideoClosedEvent;

		// Each array is taken whole from GameConfigs; banners are indexed by the caller's place,
		// which the static indices name 0 and 1, and the other three arrays are only read at [0].
		if (!AccountManager.Instance.IsUnderAge)
		{
			//AD ID BANNER
			this._bannerAdUnitsUsing = GameConfigs.Banner_ID;

			//AD ID INTERSTITIAL
			this._interstitialAdUnitsUsing = GameConfigs.Interstitial_ID;

			//AD ID XPROMO
			this._XPromoAdUnitsUsing = GameConfigs.XPromo_ID;

			//AD ID REWARD VIDEO
			this._RewardVideoAdUnitsUsing = GameConfigs.RewardVideo_ID;
		}
		else
		{
			//AD ID BANNER
			this._bannerAdUnitsUsing = GameConfigs.Banner_ID_COPPA;

			//AD ID INTERSTITIAL
			this._interstitialAdUnitsUsing = GameConfigs.Interstitial_ID_COPPA;

			//AD ID XPROMO
			this._XPromoAdUnitsUsing = GameConfigs.XPromo_ID_COPPA;

			//AD ID REWARD VIDEO
			this._RewardVideoAdUnitsUsing = GameConfigs.RewardVideo_ID_COPPA;
		}

		if (GameConfigs.IsInGDPRRegion)
		{
			MoPubAndroid.ForceGdprApplicable();
		}

		// Consent is revoked for under-age accounts and granted otherwise before the SDK starts,
		// and applied again in OnSdkInitalizedEvent once it has started.
		if (AccountManager.Instance.IsUnderAge)
		{
			MoPubAndroid.PartnerApi.RevokeConsent();
		}
		else
		{
			MoPubAndroid.PartnerApi.GrantConsent();
		}

		if (!AccountManager.Instance.IsUnderAge)
		{
			MoPubAndroid.InitializeSdk(this._bannerAdUnitsUsing[0]);
		}
		else
		{
			// Under-age accounts start the SDK with a configuration that also carries a mediation
			// setting; others pass the first banner unit ID alone. Both read
			// _bannerAdUnitsUsing[0], so that array must not be empty.
			MoPubAndroid.InitializeSdk(new MoPubBase.SdkConfiguration()
			{
				AdUnitId = this._bannerAdUnitsUsing[0],
				MediationSettings = new MoPubBase.MediationSetting.AdMob[]
				{
					new MoPubBase.MediationSetting.AdMob()
					{
						{ "npa", "1" }
					}
				}
			});
		}

		// All four arrays are handed to the SDK's plugin loading calls; the cross-promo units go
		// through the interstitial call, like ordinary interstitials.
		MoPubAndroid.LoadBannerPluginsForAdUnits(this._bannerAdUnitsUsing);
		MoPubAndroid.LoadInterstitialPluginsForAdUnits(this._XPromoAdUnitsUsing);
		MoPubAndroid.LoadInterstitialPluginsForAdUnits(this._interstitialAdUnitsUsing);
		MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(this._RewardVideoAdUnitsUsing);

		this.IsAdsManagerInited = true;

		this.mAnalyticsManager.AdInitialize();
	}

	/// <summary>
	/// Fired by the SDK once it has started: consent is reapplied, the main-menu banner at place 0
	/// is created, and a silent interstitial preload begins with no dialog and no timeout.
	/// </summary>
	private void OnSdkInitalizedEvent(string adUnitID)
	{
		if (AccountManager.Instance.IsUnderAge)
		{
			MoPubAndroid.PartnerApi.RevokeConsent();
		}
		else
		{
			MoPubAndroid.PartnerApi.GrantConsent();
		}
		PhoenixDebug.Log("ADS | OnSdkInitalizedEvent: " + adUnitID);
		this.LoadBanner(NATIVE_ADS_MAIN_MENU_INDEX);
		this.LoadInterstitial(false, false);
	}
	#region BANNER ADS
	/// <summary>
	/// The banner methods return quietly until the SDK reports it is initialized; place indexes
	/// _bannerAdUnitsUsing, so it must be below that array's length.
	/// </summary>
	public void RefreshBanner(int place)
	{
		if (!MoPubAndroid.IsSdkInitialized)
		{
			return;
		}
		PhoenixDebug.Log("ADS", "RefreshBanner");
		MoPubAndroid.RefreshBanner(this._bannerAdUnitsUsing[place], "Force");
	}

	public void ShowLoadedBanner(int place)
	{
		if (!MoPubAndroid.IsSdkInitialized)
		{
			return;
		}
		PhoenixDebug.Log("ADS", "ShowLoadedBanner");
		MoPubAndroid.ShowBanner(this._bannerAdUnitsUsing[place], true);
	}

	public void HideLoadedBanner(int place)
	{
		if (!MoPubAndroid.IsSdkInitialized)
		{
			return;
		}
		PhoenixDebug.Log("ADS", "HideLoadedBanner " + place);
		MoPubAndroid.ShowBanner(this._bannerAdUnitsUsing[place], false);
	}

	public void DestroyBanner(int place)
	{
		if (!MoPubAndroid.IsSdkInitialized)
		{
			return;
		}
		PhoenixDebug.Log("ADS", "DestroyBanner at " + place);
		MoPubAndroid.DestroyBanner(this._bannerAdUnitsUsing[place]);
	}

	public void LoadBanner(int place)
	{
		if (!MoPubAndroid.IsSdkInitialized)
		{
			return;
		}
		PhoenixDebug.Log("ADS", "LoadBanner at " + place);
		// Place 0, the main menu, puts the banner at the bottom centre; any other place, such as 1
		// for the pause menu, puts it at the top centre.
		if (place == 0)
			MoPubAndroid.CreateBanner(this._bannerAdUnitsUsing[place], MoPubBase.AdPosition.BottomCenter);
		else
			MoPubAndroid.CreateBanner(this._bannerAdUnitsUsing[place], MoPubBase.AdPosition.TopCenter);
	}

	/// <summary>
	/// Banner events are not filtered by unit. A failure is counted as a completed banner request;
	/// a load counts the same plus an impression and then tells onActionBannerLoadedEvent.
	/// </summary>
	private void OnAdFailedEvent(string adsunitID, string error)
	{
		PhoenixDebug.Log("ADS", "BannerAdLoadFailedEvent - ID = " + adsunitID + " | error = " + error);

		mAnalyticsManager.AdComplete();
        mAnalyticsManager.AdRequest(AnalyticsManager.EAdType.banner);
	}

	public Action<string> onActionBannerLoadedEvent;
	private void OnAdLoadedEvent(string adsunitID, float height)
	{
		PhoenixDebug.Log("ADS", "OnAdLoadedEvent at " + adsunitID);

		mAnalyticsManager.AdComplete();
        mAnalyticsManager.AdRequest(AnalyticsManager.EAdType.banner);
        mAnalyticsManager.AdImpression(AnalyticsManager.EAdType.banner);
		if (onActionBannerLoadedEvent != null)
		{
			onActionBannerLoadedEvent("onAdLoadedEvent " + adsunitID);
		}
	}

	private void OnAdClickedEvent(string adsunitID)
	{
		PhoenixDebug.Log("ADS", "OnAdClickedEvent");

		skipShowingAdOnResume = true;
	}
	#endregion
	#region INTERSTITIAL
	public Action<string> onActionInterstitialShownEvent;
	public Action<string> onActionInterstitialDismissedEvent;

	/// <summary>
	/// Shows the first interstitial unit without checking IsInterstitialLoaded, so callers check
	/// that first. data is not read; its string signature lets LoadInterstitial store this method
	/// as onActionInterstitialLoadedEvent.
	/// </summary>
	public void ShowInterstitial(string data = null)
	{
		if (!IsAdsManagerInited)
		{
			return;
		}

		MoPubAndroid.ShowInterstitialAd(_interstitialAdUnitsUsing[0]);

		// Logged before the flag is set, so it shows whether an interstitial was already marked as
		// showing.
		PhoenixDebug.LogFormat("ADS", "ShowInterstitial() - isShowing: {0}", this.isInterstitialShowing);

		this.isInterstitialShowing = true;
		this.isInterstitialAvailable = false;
		skipShowingAdOnResume = true;
		// Clearing the pending action stops a later load event from showing another ad by itself;
		// the next show needs LoadInterstitial(true) or a direct call.
		onActionInterstitialLoadedEvent = null;	
		if (onActionInterstitialShownEvent != null)
		{
			onActionInterstitialShownEvent("interstitial_show");
		}
	}

	/// <summary>
	/// True from an interstitial request until its load or failure event; while it is set
	/// LoadInterstitial sends no new SDK request.
	/// </summary>
	public bool IsInterstitialLoading;
	public Action<string> onActionRewardedVideoReceivedRewardEvent;
	public Action<string> onActionRewardedVideoStartedEvent;
	/// <summary>
	/// Holds ShowInterstitial while a dialog-backed load waits; OnInterstitialLoadedEvent invokes
	/// it, and ShowInterstitial and a load failure clear it.
	/// </summary>
	private Action<string> onActionInterstitialLoadedEvent;
	/// <summary>
	/// One loading dialog shared by the interstitial and rewarded-video flows; each creates it only
	/// when this field is null.
	/// </summary>
	private DialogLoading dialogLoading;

	/// <summary>
	/// Returns false only when the manager is not usable. A request already in flight is not
	/// repeated. With showLoadingDialog, the ad shows itself as soon as it loads, and a failure is
	/// reported when it has not loaded within 10 seconds.
	/// </summary>
	public bool LoadInterstitial(bool showLoadingDialog = false, bool recheckLater = true)
	{
		PhoenixDebug.LogFormat("ADS", "LoadInterstitial() - is loading = {0} - showLoadingDialog = {1} - recheck = {2}", IsInterstitialLoading, showLoadingDialog, recheckLater);

		if (!IsAdsManagerInited)
		{
			return false;
		}

		if (!IsInterstitialLoading)
		{
			MoPubAndroid.RequestInterstitialAd(_interstitialAdUnitsUsing[0]);
			IsInterstitialLoading = true;
		}
		else
		{
			PhoenixDebug.Log("ADS", "MoPub - Interstitial is already being loaded, will skip plugin calls");
		}

		if (showLoadingDialog)
		{
			// If a request was already in flight, the pending show is served by that request's
			// load event.
			onActionInterstitialLoadedEvent = ShowInterstitial;

			if (dialogLoading == null)
			{
				string msg = MyLocalizationManager.LoadKey("_DIALOG_ADS_LOADING");

				dialogLoading = gameManager.CreateLoadingDialog(string.Empty, msg, null);
				dialogLoading.CanBeClosedByPhysicalBackBtn = false;
				dialogLoading.SetActiveButton(false);
			}

			// A repeated call restarts the one timeout instead of arming another.
			CancelInvoke("TimeoutInterstitialLoad");
			Invoke("TimeoutInterstitialLoad", 10);
		}

		return true;
	}

	/// <summary>
	/// Ends a shown interstitial and also closes out a failed or cancelled dialog-backed load: it
	/// clears the dialog's cancel and close actions before closing it, cancels the timeout, tells
	/// listeners "interstitial_close" and starts a silent preload of the next ad.
	/// </summary>
	private void OnInterstitialDismissedEvent(string adsunitID)
	{
		PhoenixDebug.Log("ADS", "OnInterstitialDismissedEvent " + adsunitID + " onActionInterstitialDismissedEvent " + (onActionInterstitialDismissedEvent != null));
		// Cross-promo dismissals arrive through the same SDK event and stop here.
		if (adsunitID != _interstitialAdUnitsUsing[0])
		{
			return;
		}
		isInterstitialShowing = false;
		if (dialogLoading != null)
		{
			dialogLoading.loadingCancelAction = null;
			dialogLoading.onClosePopDialogAction = null;
			dialogLoading.OnCloseClicked();
		}
		CancelInvoke("TimeoutInterstitialLoad");
		if (onActionInterstitialDismissedEvent != null)
		{
			onActionInterstitialDismissedEvent("interstitial_close");
		}
	    LoadInterstitial(false, false);
	}

	/// <summary>
	/// Used for SDK load failures and for the timeout. Example: LoadInterstitial(true) at 0 s with
	/// no load by 10 s; the timeout calls this with unit [0], IsInterstitialLoading turns false,
	/// the pending show is dropped, and because a dialog exists the dismiss path closes it and
	/// requests again. Without a dialog, a failed silent preload is not retried here.
	/// </summary>
	private void OnInterstitialFailedEvent(string adsunitID, string error)
	{
		if (adsunitID != _interstitialAdUnitsUsing[0])
		{
			return;
		}
		PhoenixDebug.Log("ADS", "OnInterstitialFailedEvent");
		mAnalyticsManager.AdComplete();
        mAnalyticsManager.AdRequest(AnalyticsManager.EAdType.interstitial);
		IsInterstitialLoading = false;
		onActionInterstitialLoadedEvent = null;
		if (dialogLoading != null)
		{
			OnLoadingDialogCancelled(_interstitialAdUnitsUsing[0]);
		}
		PhoenixDebug.Log("ADS", "OnInterstitialFailedEvent - ID " + adsunitID + " - Error " + error);
	}

	/// <summary>
	/// Marks the ad available and, if a dialog-backed load is waiting, shows it at once through the
	/// pending action.
	/// </summary>
	private void OnInterstitialLoadedEvent(string adsunitID)
	{
		if (adsunitID != _interstitialAdUnitsUsing[0])
		{
			return;
		}
		PhoenixDebug.Log("ADS", "OnInterstitialLoadedEvent");
		this.isInterstitialAvailable = true;
		IsInterstitialLoading = false;
		// Loaded in time: the load timeout must not end the ad while it is watched.
		CancelInvoke("TimeoutInterstitialLoad");

		if (onActionInterstitialLoadedEvent != null)
		{
			onActionInterstitialLoadedEvent("interstitial_ready");
		}
	}

	/// <summary>
	/// Ignores the passed ID and runs the dismiss path for unit [0], so the dialog closes,
	/// listeners get "interstitial_close" and a silent reload begins.
	/// </summary>
	public void OnLoadingDialogCancelled(string adsunitID)
	{
		PhoenixDebug.Log("ADS", "OnLoadingDialogCancelled " + adsunitID);
		this.OnInterstitialDismissedEvent(_interstitialAdUnitsUsing[0]);
	}

	/// <summary>
	/// Runs 10 seconds after a dialog-backed load request, unless the ad loaded or was closed first,
	/// and is treated exactly like an SDK load failure.
	/// </summary>
	private void TimeoutInterstitialLoad()
	{
		this.OnInterstitialFailedEvent(this._interstitialAdUnitsUsing[0], "999 - Time out to load Interstital Ads");
	}
	#endregion
	#region REWARD VIDEOS
	/// <summary>
	/// With no video ready it shows the shared loading dialog and requests one, which
	/// OnRewardedVideoLoadedEvent shows while the dialog is set; with a video ready it shows it
	/// directly without a dialog.
	/// </summary>
	public void ShowRewardedVideoButtonClicked()
	{
		PhoenixDebug.Log("ADS", "ShowRewardedVideoButtonClicked ");

		if (!MoPubAndroid.HasRewardedVideo(this._RewardVideoAdUnitsUsing[0]))
		{
			PhoenixDebug.Log("ADS", "ShowRewardedVideoButtonClicked RequestRewardedVideo ");

			if (dialogLoading == null)
			{
				string msg = MyLocalizationManager.LoadKey("_DIALOG_ADS_LOADING");

				dialogLoading = gameManager.CreateLoadingDialog(string.Empty, msg, null);
				dialogLoading.CanBeClosedByPhysicalBackBtn = false;
				dialogLoading.SetActiveButton(false);

				// The timeout is armed only when this call creates the dialog, so repeated taps
				// while it is open add no timers; if a dialog from an interstitial load is still
				// set, no timeout is armed.
				Invoke("TimeoutRewardVideoLoad", 10);
			}
			MoPubAndroid.RequestRewardedVideo(this._RewardVideoAdUnitsUsing[0]);
		}
		else
		{	
			PhoenixDebug.Log("ADS", "ShowRewardedVideoButtonClicked ShowRewardedVideo ");
			MoPubAndroid.ShowRewardedVideo(this._RewardVideoAdUnitsUsing[0]);
		}
	}

	/// <summary>
	/// Acts only while the dialog exists, then goes through the load-failure handler as an SDK
	/// failure would.
	/// </summary>
	private void TimeoutRewardVideoLoad()
	{
		if (dialogLoading != null)
		{
			OnAdCloseAfterLoadingFailed(this._RewardVideoAdUnitsUsing[0]);
		}
	}
	
	private void OnAdCloseAfterLoadingFailed(string adUnitID)
	{
		PhoenixDebug.Log("ADS", "OnAdCloseAfterLoadingFailed");
		OnRewardedVideoFailedEvent(adUnitID, "999 - Time out loading reward videos");		
	}
	
	/// <summary>
	/// Shows only while a dialog-backed request waits; a video loaded without the dialog stays with
	/// the SDK for the next button press.
	/// </summary>
	private void OnRewardedVideoLoadedEvent(string adUnitID)
	{
		PhoenixDebug.Log("ADS", "OnRewardedVideoLoadedEvent");
		if (dialogLoading == null)
		{
			return;
		}

		MoPubAndroid.ShowRewardedVideo(_RewardVideoAdUnitsUsing[0]);
	}

	/// <summary>
	/// Closing, failing to play and failing to load each cancel the timeout, close the dialog and
	/// call the reward listener with the same "reward_video_rewarded" string, so the string alone
	/// does not tell these outcomes apart.
	/// </summary>
	private void OnRewardedVideoClosedEvent(string adUnitID)
	{
		CancelInvoke("TimeoutRewardVideoLoad");

		PhoenixDebug.Log("ADS", "OnRewardedVideoClosedEvent");

		if (dialogLoading != null)
		{
			dialogLoading.onClosePopDialogAction = null;
			dialogLoading.OnCloseClicked();
		}
		if (onActionRewardedVideoReceivedRewardEvent != null)
		{
			onActionRewardedVideoReceivedRewardEvent("reward_video_rewarded");
		}
	}

	/// <summary>
	/// Only logs; the reward listener is called from the closed and failure handlers, not from
	/// here.
	/// </summary>
	private void OnRewardedVideoReceivedRewardEvent(string adUnitID, string label, float amount)
	{
		PhoenixDebug.Log("ADS", "OnRewardedVideoReceivedRewardEvent " + adUnitID + " = label:" + label + " = amount:" + amount);
	}

	private void OnRewardedVideoFailedToPlayEvent(string adUnitID, string error)
	{
		CancelInvoke("TimeoutRewardVideoLoad");
		PhoenixDebug.Log("ADS", "OnRewardedVideoFailedToPlayEvent " + adUnitID + " = error:" + error);
		if (dialogLoading != null)
		{
			dialogLoading.onClosePopDialogAction = null;
			dialogLoading.OnCloseClicked();
		}
		if (onActionRewardedVideoReceivedRewardEvent != null)
		{
			onActionRewardedVideoReceivedRewardEvent("reward_video_rewarded");
		}
	}

	private void OnRewardedVideoClickedEvent(string adUnitID)
	{
		PhoenixDebug.Log("ADS", "OnRewardedVideoClickedEvent" + adUnitID);
	}

	/// <summary>
	/// Cancelling here keeps the load timeout from running the failure path while the video plays.
	/// </summary>
	private void OnRewardedVideoShownEvent(string adUnitID)
	{
		CancelInvoke("TimeoutRewardVideoLoad");
		PhoenixDebug.Log("ADS", "OnRewardedVideoShownEvent" + adUnitID);
		if (onActionRewardedVideoStartedEvent != null)
		{
			onActionRewardedVideoStartedEvent(adUnitID);
		}	
	}

	private void OnRewardedVideoFailedEvent(string adUnitID, string error)
	{
		CancelInvoke("TimeoutRewardVideoLoad");

		PhoenixDebug.Log("ADS", "OnRewardedVideoFailedEvent ID " + adUnitID + " = error:" + error);
		if (dialogLoading != null)
		{
			dialogLoading.onClosePopDialogAction = null;
			dialogLoading.OnCloseClicked();
		}
		if (onActionRewardedVideoReceivedRewardEvent != null)
		{
			onActionRewardedVideoReceivedRewardEvent("reward_video_rewarded");
		}
	}
	#endregion
	#region XPROMO
	/// <summary>
	/// The cross-promo callbacks act only on _XPromoAdUnitsUsing[0]; Init attaches the loaded,
	/// failed and dismissed ones.
	/// </summary>
	private void OnXPromoLoadedCallback(string adUnitID = null)
	{
		PhoenixDebug.Log("ADS", "MOPUB - OnXPromoLoadedCallback: " + adUnitID);
		if (adUnitID == _XPromoAdUnitsUsing[0])
		{
			this.OnXPromotionLoaded(adUnitID);
		}
	}

	private void OnXPromoFailedCallback(string adunitID, string errorMsg = null)
	{
		PhoenixDebug.LogError("ADS", "MOPUB - OnXPromoFailedCallback: ads ID:" + adunitID + " - - Erro msg: " + errorMsg);
		if (adunitID == _XPromoAdUnitsUsing[0])
		{
			this.OnXPromotionLoadFailed(errorMsg);
		}
	}

	private void OnXPromoShownCallback(string adUnitID = null)
	{
		PhoenixDebug.Log("ADS", "MOPUB - OnXPromoShownCallback: " + adUnitID);
		if (adUnitID == _XPromoAdUnitsUsing[0])
		{
			this.OnXPromotionShown(adUnitID);
		}
	}

	private void OnXPromoClickedCallback(string adUnitID = null)
	{
		PhoenixDebug.Log("ADS", "MOPUB - OnXPromoClickedCallback: " + adUnitID);
		if (adUnitID == _XPromoAdUnitsUsing[0])
		{
			this.OnXPromotionClicked(adUnitID);
		}
	}

	private void OnXPromoDismissedCallback(string adUnitID = null)
	{
		PhoenixDebug.Log("ADS", "MOPUB - OnXPromoDismissedCallback: " + adUnitID);
		if (adUnitID == _XPromoAdUnitsUsing[0])
		{
			this.OnXPromotionDismissed(adUnitID);
		}
	}

	private void OnXPromoExpiredCallback(string adUnitID = null)
	{
		PhoenixDebug.Log("ADS", "MOPUB - OnXPromoExpiredCallback: " + adUnitID);
		if (adUnitID == _XPromoAdUnitsUsing[0])
		{
			this.OnXPromotionExpired(adUnitID);
		}
	}
	#endregion

	/// <summary>
	/// Requests cross-promo unit [0]; the result comes back through the shared interstitial events
	/// to OnXPromotionLoaded or OnXPromotionLoadFailed.
	/// </summary>
	public void LoadXPromotion()
	{
		PhoenixDebug.LogErrorFormat("ADS", "MOPUB - _LoadXPromotion() - ID = {0}" , this._XPromoAdUnitsUsing[0]);
		MoPubAndroid.RequestInterstitialAd(_XPromoAdUnitsUsing[0]);
	}

	/// <summary>
	/// A failed load sets isTapdaqXPromoShown just as showing and dismissing do, so the flag is set
	/// once the attempt ends either way.
	/// </summary>
	public void OnXPromotionLoadFailed(string errorMsg)
	{
		PhoenixDebug.LogFormat("ADS", "_OnXPromotionLoadFailed() - Msg = '{0}'", errorMsg);
		this.isTapdaqXPromoShown = true;
	}

	public void OnXPromotionLoaded(string adUnitID)
	{
		PhoenixDebug.LogFormat("ADS", "_OnXPromotionLoaded() - ID = {0}" , adUnitID);
		this.MPXPromoReady = true;
		// When the main menu is missing or not ready, MPXPromoReady stays true for code that reads
		// it later; otherwise it is cleared and the ad is shown at once.
		if (this.gameManager.MainMenuScene != null && this.MPXPromoReady && this.gameManager.MainMenuScene.isReadyToShowXPromo)
		{
			this.MPXPromoReady = false;
			this.ShowXPromotion("AdsManager");
		}
	}

	public void OnXPromotionShown(string adUnitID)
	{
		PhoenixDebug.LogFormat("ADS", "_OnXPromotionShown() - ID = {0}" , adUnitID);
		this.isTapdaqXPromoShown = true;
	}

	public void OnXPromotionClicked(string adUnitID)
	{
		PhoenixDebug.LogFormat("ADS", "_OnXPromotionClicked() - ID = {0}" , adUnitID);
	}

	public void OnXPromotionDismissed(string adUnitID)
	{
		PhoenixDebug.LogFormat("ADS", "_OnXPromotionDismissed() - ID = {0}" , adUnitID);
		this.isTapdaqXPromoShowing = false;
		this.isTapdaqXPromoShown = true;
	}

	public void OnXPromotionExpired(string adUnitID)
	{
		PhoenixDebug.LogFormat("ADS", "_OnXPromotionExpired() - ID = {0}" , adUnitID);
	}

	/// <summary>
	/// Does not check that the cross-promo ad has loaded; it marks it showing and shown right after
	/// asking the SDK.
	/// </summary>
	public void ShowXPromotion(string showFrom = "")
	{
		PhoenixDebug.LogErrorFormat("ADS", "MOPUB - _ShowXPromotion() - ID = {0} from {1}", this._XPromoAdUnitsUsing[0], showFrom);
		PhoenixDebug.Log("ADS", "ShowXPromotion: " + this._XPromoAdUnitsUsing[0]);
		MoPubAndroid.ShowInterstitialAd(this._XPromoAdUnitsUsing[0]);
		this.isTapdaqXPromoShowing = true;
		this.isTapdaqXPromoShown = true;
	}

	public void OnNativeAdClicked()
	{
		PhoenixDebug.Log("ADS", "NATIVE AD CALLED FROM PLUGIN");
		skipShowingAdOnResume = true;
	}

	public void OnNativeAdPrivacyPolicyClicked()
	{
		PhoenixDebug.Log("ADS", "NATIVE AD PRIVACY POLICY CALLED FROM PLUGIN");
		skipShowingAdOnResume = true;
	}

	/// <summary>
	/// Indices into _bannerAdUnitsUsing for the main-menu and pause-menu banners.
	/// </summary>
	public static int NATIVE_ADS_MAIN_MENU_INDEX = 0;
	public static int NATIVE_ADS_PAUSE_MENU_INDEX = 1;
	private bool isAllowShowAds = true;
	private bool isInterstitialAvailable;
	private bool isInterstitialShowing;
	private bool isTapdaqXPromoShowing;
	public bool isTapdaqXPromoShown;

	/// <summary>
	/// Empty until Init assigns the GameConfigs arrays, so reading [0] before Init throws
	/// IndexOutOfRangeException.
	/// </summary>
	private string[] _bannerAdUnitsUsing = new string[0];
	private string[] _interstitialAdUnitsUsing = new string[0];
	private string[] _XPromoAdUnitsUsing = new string[0];
	private string[] _RewardVideoAdUnitsUsing = new string[0];
}
