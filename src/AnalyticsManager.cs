/*
 * Collects gameplay, ad and session events and reports them to Firebase Analytics and to
 * AppsFlyer. Firebase events wait in a queue and are flushed as a batch when five have queued, ten
 * seconds after the latest one was queued, or when the app pauses. A flush only runs once the
 * Firebase manager reports that it is initialised. Sessions use millisecond Unix timestamps: Start
 * resumes or closes the stored session, Update drives the minimum-length, timeout and restart
 * deadlines, and SessionEnd reports the session length and the save count. Session state lives in
 * PlayerPrefs so that a relaunch can pick it up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Analytics;
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
	public enum EEvent
	{
		first_open,
		in_app_purchase,
		user_engagement,
		session_start,
		app_update,
		app_remove,
		os_update,
		app_clear_data,
		app_exception,
		notification_foreground,
		notification_receive,
		notification_open,
		dynamic_link_firt_open,
		dynamic_link_app_open,
		dynamic_link_app_update,
		app_reopen,
		game_update,
		session_length,
		session_with_connectivity,
		session_without_connectivity,
		age_gate,
		emu_boot,
		leaderboard,
		ad_init,
		ad_complete,
		pause_start,
		pause_duration,
		saves_used,
		ad_request,
		ad_impression,
		ad_banner_clicked,
		ad_interstitial_clicked,
		ad_native_clicked,
        iap_no_ads
	}

	public enum EParam
	{
		// Common parameter each events
		ses_id,
		timestamp,

		// extra parameter
		age,
		sec_since_startup,
		num_sec,
		type,
		with_connectivity,
		app_version,
		num_save
	}

	public enum EProperty
	{
		App_Version,
		Device_Model,
		Gender,
		Age,
		Interests,
		New,
		Established,
		OS_Version,
		user_id,
		fcm_token,
		soft_ver,
		sex
	}

	public enum EAdType
	{
		banner,
		interstitial,
		native
	}

	/// <summary>
	/// A queued Firebase event. On flush, its type becomes the lowercase event name and its
	/// parameters are serialised to JSON.
	/// </summary>
	public struct Event
	{
		public EEvent Type;
		public Dictionary<string, string> Data;
	}

	// Flush constant
	private const int   EVENT_FLUSH_NUMBER = 5;
	/// <summary>
	/// Delay in milliseconds after the latest queued event before Update flushes the queue. Each
	/// new event restarts this delay.
	/// </summary>
	private const long  EVENT_FLUSH_TIME = 10000;
	private const long  SESSION_MIN_DURATION = 10000; // milliseconds
	private const long  SESSION_TIMEOUT_DURATION = 1800000; // milliseconds (30 mins)

	// counter variable
	private bool mIsAdInit = false;
	/// <summary>
	/// Set by AdComplete so that ad_complete is queued at most once per instance. mIsAdInit and
	/// mIsEmulationBooted do the same for their events.
	/// </summary>
	private bool mIsAdInitCompleted = false;
	private bool mIsEmulationBooted = false;

	// reference
	private GameManager gameManager;
	private AppsFlyerTrackerCallbacks appsFlyerTrackerCallbacks;

	// Event Holder
	private List<Event> mListEvent = new List<Event>();

	/// <summary>
	/// -1 means the pause menu is not open, and PauseMenuClose ignores calls in that state.
	/// </summary>
	private long mPauseMenuOpenTime = -1;

	// Session Management
	private long mFlushTargetTime = -1;
	/// <summary>
	/// Session deadlines in Unix milliseconds, or -1 when unset. Update tests them as an if/else
	/// chain, so each frame handles one phase: the minimum window, then the inactivity timeout,
	/// then the wait before a new session.
	/// </summary>
	private long mSessionTargetMinTime = -1;
	private long mSessionTargetEndTime = -1;
	private long mSessionTargetNewTime = -1;

	/// <summary>
	/// Holds a pending session_without_connectivity report, which is sent only when the connection
	/// returns. Each further disconnect replaces it, so one report goes out per reconnect.
	/// </summary>
	private Action trackdisconnect;

	//------------------------------------
	// PlayerPrefs
	//------------------------------------
	public string CacheLastVersion
	{
		get { return PlayerPrefs.GetString ("LastVersion", string.Empty); }
		set { PlayerPrefs.SetString ("LastVersion", value); }
	}

	public int CacheCountAppOpen
	{
		get { return PlayerPrefs.GetInt ("AppOpen", 0); }
		set { PlayerPrefs.SetInt ("AppOpen", value); }
	}

	public string CurrentSessionID
	{
		get { return PlayerPrefs.GetString ("SessionID", string.Empty); }
		set { PlayerPrefs.SetString ("SessionID", value + ""); }
	}

	public long CacheSessionStartTime
	{
		// Session times are stored as strings because PlayerPrefs has no setter for long. Missing
		// keys parse as 0, which Start treats as no stored session.
		get{ return long.Parse( PlayerPrefs.GetString("SessionStart", "0") ); }
		set{ PlayerPrefs.SetString ("SessionStart", value+""); }
	}

	public long CacheSessionEndTime
	{
		get{ return long.Parse( PlayerPrefs.GetString("SessionEnd", "0") ); }
		set{ PlayerPrefs.SetString ("SessionEnd", value+""); }
	}

	public long CacheSessionPauseTime
	{
		get{ return long.Parse( PlayerPrefs.GetString("SessionPause", "0") ); }
		set{ PlayerPrefs.SetString ("SessionPause", value+""); }
	}

	public int CacheSessionCountSave
	{
		get { return PlayerPrefs.GetInt ("SessionSave", 0); }
		set { PlayerPrefs.SetInt ("SessionSave", value); }
	}

	public static int Session
	{
		get { return PlayerPrefs.GetInt ("FistSession", 1); }
		set { PlayerPrefs.SetInt ("FistSession", value); }
	}

	//------------------------------------
	// Unity Behaviour Functions
	//------------------------------------
	void Awake()
	{
	}

	void OnEnable()
	{
		// Start dereferences gameManager, so it must be found here, before the first frame.
		this.gameManager = FindObjectOfType<GameManager> ();
	}

	/// <summary>
	/// Builds Firebase options through the Android Java bridge. The default Firebase app is
	/// initialised only when the activity has none, so repeat calls do nothing.
	/// </summary>
	public void InitFirebaseApps()
	{
		string APIKEY = "YOUR_FIREBASE_API_KEY";
	
		string SENDERID = "YOUR_GCM_SENDER_ID";
		string PROJECTID = "YOUR_FIREBASE_PROJECT_ID";
		string APPID = string.Empty;

		// platform specific APP ID
		APPID = "YOUR_FIREBASE_APP_ID";

		// INITIALIZE
		AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaObject options = new AndroidJavaObject
		(
		 "com.google.firebase.FirebaseOptions$Builder"
		 )
		 .Call<AndroidJavaObject>("setApplicationId", APPID)
		 .Call<AndroidJavaObject>("setApiKey", APIKEY)
		 .Call<AndroidJavaObject>("setGcmSenderId", SENDERID)
		 .Call<AndroidJavaObject>("setProjectId", PROJECTID);

		AndroidJavaClass FirebaseApp = new AndroidJavaClass("com.google.firebase.FirebaseApp");
		Boolean isAppsEmpty = FirebaseApp.CallStatic<AndroidJavaObject>("getApps", activity).Call<Boolean>("isEmpty");
		if (isAppsEmpty)
		{
			FirebaseApp.CallStatic<AndroidJavaObject>("initializeApp", activity, options.Call<AndroidJavaObject>("build"));
		}
	}

	private IEnumerator Start()
	{
		gameManager.FirebaseManager.CheckDepencies();

		// Inside a GDPR region, AppsFlyer and session setup wait until consent is accepted,
		// polling every half second.
		if (GameConfigs.IsInGDPRRegion)
		{
			while (!GameConfigs.ConsentAccepted)
			{
				yield return new WaitForSeconds(0.5f);
			}
		}
		
		// Reuses a callbacks component that is already assigned instead of adding a second one.
		if( appsFlyerTrackerCallbacks == null )
		{
			appsFlyerTrackerCallbacks = gameObject.AddComponent<AppsFlyerTrackerCallbacks> ();
		}

		AppsFlyer.setIsDebug (false);

		string appID = string.Empty;
		appID = Application.identifier;

		AppsFlyer.init("YOUR_APPSFLYER_DEV_KEY");
		AppsFlyer.setAppID (appID);

		PhoenixDebug.Log("AppsFlyer initilise: AppID = " + appID);

		yield return null;

		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] Start() "
			+ "ses_start=" + CacheSessionStartTime
			+ " - ses_pause=" + CacheSessionPauseTime
			+ " - ses_end=" + CacheSessionEndTime);

		// A stored session that has a pause time and has passed its end deadline is closed at the
		// pause time, and a fresh session begins. Example: start 1000, pause 5000, end 1,801,000,
		// now 2,000,000 gives SessionEnd(5000), which reports 4 s, then SessionStart(0). Otherwise
		// the stored start is resumed, or a new session begins when the stored start is 0.
		if (CacheSessionStartTime > 0 && CacheSessionPauseTime > 0 && CacheSessionEndTime > 0
			&& MyClasses.MyTime.CurrentUnixTime > CacheSessionEndTime)
		{
			SessionEnd (CacheSessionPauseTime);
			SessionStart (0);
		}
		else
		{
			SessionStart (CacheSessionStartTime);
		}

		// AppReOpen sets user properties that include the FCM token, so it waits for Firebase to
		// be initialised.
		while (!gameManager.FirebaseManager.IsFBinit)
		{
			yield return new WaitForSeconds(0.5f);
		}

		AppReOpen ();
		yield return null;
	}

	void Update()
	{
		long currentTime = MyClasses.MyTime.CurrentUnixTime;

		// Example: SessionStart at time 0 sets the minimum deadline to 10,000 and the end deadline
		// to 1,800,000. Taps are ignored until 10,000 passes; after that, each tap pushes the end
		// deadline out. Once the end passes, SessionEnd sets a new-session deadline one second
		// later, and SessionStart runs when that passes.
		if( mSessionTargetMinTime > 0 )
		{
			if( currentTime > mSessionTargetMinTime )
			{
				mSessionTargetMinTime = -1;
			}
		}
		else if( mSessionTargetEndTime > 0 )
		{
			if (Input.GetMouseButtonDown (0))
			{
				OnPlayerAction ();
			}

			if( currentTime > mSessionTargetEndTime )
			{
				SessionEnd ();
			}
		}
		else if( mSessionTargetNewTime > 0 )
		{
			if (currentTime > mSessionTargetNewTime)
			{
				SessionStart ();
			}
		}

		// The flush deadline is checked every frame, whatever the session phase.
		if( mFlushTargetTime > 0 )
		{
			if (currentTime > mFlushTargetTime)
			{
				_FlushFirebaseEvents ();
			}
		}
	}

	void OnApplicationPause(bool isPause)
	{
		// Only the move to the background is handled; resuming does nothing here.
		if(isPause == false)
		{
			return;
		}

		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] OnApplicationPause()");

		// A pause time is recorded only while a session is stored, so that the next Start can
		// close that session at the moment the app left the foreground.
		if( CacheSessionStartTime > 0 )
		{
			CacheSessionPauseTime = MyClasses.MyTime.CurrentUnixTime;
		}

		_FlushFirebaseEvents ();
	}

	void OnDestroy()
	{
		Session++;
	}

	//------------------------------------
	// Public Functions
	//------------------------------------
	public void UpdateUserProperties (string userID = null, string gender = null)
	{
		PhoenixDebug.Log ("[" + typeof(AnalyticsManager).Name + "] UpdateUserProperties() - userID=" + userID + " - sex=" + gender);

		// Add soft version
		FirebaseAnalytics.SetUserProperty(EProperty.soft_ver.ToString(), Application.version);

		// Add fcm token
		FirebaseAnalytics.SetUserProperty(EProperty.fcm_token.ToString(), gameManager.FirebaseManager.Token);

		// user_id is a reserved property name: the user id has a call of its own.
		if (userID != null)
		{
			FirebaseAnalytics.SetUserId(userID);
		}

		if (gender != null)
		{
			FirebaseAnalytics.SetUserProperty(EProperty.sex.ToString(), gender);
		}
	}

	public void AppReOpen ()
	{
		// On the first launch the open counter only moves from 0 to 1. CacheLastVersion stays
		// empty, so the next launch stores the version without reporting game_update.
		if (CacheCountAppOpen == 0)
		{
			CacheCountAppOpen++;
			return;
		}

		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] AppReOpen() - CacheCountAppOpen=" + CacheCountAppOpen);

		// Event: app_reopen
		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddTimestamp (ref data);
		_AddIntoFirebase (EEvent.app_reopen, data);

		CacheCountAppOpen++;

		// Event: game_update
		if (!string.IsNullOrEmpty (CacheLastVersion) && CacheLastVersion != Application.version)
		{
			Dictionary<string, string> dataUpdateGame = new Dictionary<string, string>();
			dataUpdateGame.Add (EParam.app_version.ToString (), Application.version);
			_AddIntoFirebase (EEvent.game_update, dataUpdateGame);
		}

		CacheLastVersion = Application.version;

		UpdateUserProperties ();
	}

	//
	// Session apis
	//
	public void SessionStart (long forceStartTime = 0)
	{
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] SessionStart()" + (forceStartTime > 0 ? " - resume" : string.Empty));

		long now = MyClasses.MyTime.CurrentUnixTime;
		long cacheSesStart = forceStartTime > 0 ? forceStartTime : now;

		// The ID joins the open count and the start time. For example, count 2 and start 5000 give
		// "ses2_5000". Start calls this before AppReOpen increments the count.
		CurrentSessionID = "ses" + CacheCountAppOpen + "_" + cacheSesStart;

		// The minimum and timeout deadlines are measured from now, even when a session is resumed
		// from an earlier start time.
		mSessionTargetMinTime = now + SESSION_MIN_DURATION;
		mSessionTargetEndTime = now + SESSION_TIMEOUT_DURATION;
		mSessionTargetNewTime = -1;

		CacheSessionStartTime = cacheSesStart;
		CacheSessionEndTime = mSessionTargetEndTime;
		CacheSessionCountSave = 0;
	}

	public void SessionEnd (long forceEndTime = 0)
	{
		long sesStart = this.CacheSessionStartTime;
		long sesEnd = forceEndTime > 0 ? forceEndTime : MyClasses.MyTime.CurrentUnixTime;

		// A stored start of 0 passes this guard and yields a duration equal to the current time.
		if (sesStart < 0 || sesEnd < 0 || sesEnd < sesStart )
		{
			return;
		}

		long duration = sesEnd - sesStart;
		// A forced end reports whatever the length. Otherwise a session shorter than
		// SESSION_MIN_DURATION is not reported and its state stays as it is.
		if (duration >= SESSION_MIN_DURATION || forceEndTime > 0)
		{
			// report the session end
			PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] SessionEnd()");

			// report session_length
			Dictionary<string, string> data = new Dictionary<string, string>();
			_AddSessionID (ref data);
			// Whole seconds, truncated. For example, 65,400 ms reports 65.
			data.Add (EParam.num_sec.ToString (), (duration / 1000).ToString ());
			_AddIntoFirebase (EEvent.session_length, data);
			_SendToAppsFlyer (EEvent.session_length.ToString(), data);

			// next stage
			CacheSessionStartTime = 0;
			CacheSessionEndTime = 0;
			mSessionTargetMinTime = -1;
			mSessionTargetEndTime = -1;
			// A new session is scheduled one second later, which Update then starts.
			mSessionTargetNewTime = MyClasses.MyTime.CurrentUnixTime + 1000;

			// report saves_used
			Dictionary<string, string> dataSave = new Dictionary<string, string>();
			_AddSessionID (ref dataSave);
			dataSave.Add (EParam.num_save.ToString (), CacheSessionCountSave.ToString());
			// saves_used goes to AppsFlyer only, and the counter resets for the next session.
			_SendToAppsFlyer (EEvent.saves_used.ToString (), dataSave);
			CacheSessionCountSave = 0;
		}
	}

	// called when the internet connection changed
	public void OnInternetConnectChanged(bool isConnect)
	{
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] Connect Status Change to " + isConnect);
		
		// event for appsflyer
		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddSessionID (ref data);

		// The session ID is captured when the disconnect happens, so the deferred report carries
		// that session even if a new one has begun since.
		if (!isConnect)
		{
			trackdisconnect = () => {
				_SendToAppsFlyer (EEvent.session_without_connectivity.ToString (), data);
			};
		}
		else
		{
			if (trackdisconnect != null)
			{
				trackdisconnect ();
				trackdisconnect = null;
			}

			_SendToAppsFlyer (EEvent.session_with_connectivity.ToString (), data);
		}
	}
	
	// called when the player does any action in a background game
	public void OnPlayerAction()
	{
		// The end deadline moves only while one is set. Between SessionEnd and the next
		// SessionStart it is -1, so activity has no effect then.
		if (mSessionTargetEndTime > 0)
		{
			_CalculateSessionEndTime ();
		}
	}

	//
	// General Behaviour Timing Analysis
	//

	// Gemplay: boot
	public void EmulationBoot()
	{
		if (mIsEmulationBooted)
		{
			return;
		}

		// Event: emu_boot
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] EmulationBoot()");

		// Seconds since startup, truncated to a whole number.
		int secSinceStartup = (int) Time.realtimeSinceStartup;

		Dictionary<string, string> data = new Dictionary<string, string>();
		data.Add (AnalyticsManager.EParam.sec_since_startup.ToString (),  secSinceStartup.ToString());
		_AddIntoFirebase (EEvent.emu_boot, data);
		_SendToAppsFlyer (AnalyticsManager.EEvent.emu_boot.ToString(), data);

		// flag
		mIsEmulationBooted = true;
	}

	// Gameplay: leaderboard open
	public void LeaderboardOpen()
	{
		// Event: leaderboard
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] LeaderboardOpen()");
	
		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddSessionID (ref data);
		_AddTimestamp (ref data);
		_AddIntoFirebase (EEvent.leaderboard, data);
	}

	// Gameplay: ad_init
	public void AdInitialize()
	{
		// ad_init is queued at most once per instance, however many times this is called.
		if (mIsAdInit)
		{
			return;
		}

		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] AdInitialize()");

		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddIntoFirebase (EEvent.ad_init, data);

		// flag
		mIsAdInit = true;
	}

	// Gameplay: ad_complete
	public void AdComplete()
	{
		if (mIsAdInitCompleted)
		{
			return;
		}
		
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] AdComplete()");

		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddIntoFirebase (EEvent.ad_complete, data);

		// flag
		mIsAdInitCompleted = true;
	}

	// Gameplay: pause_start
	public void PauseMenuOpen()
	{
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] PauseMenuOpen()");

		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddSessionID (ref data);
		_AddTimestamp (ref data);
		_AddIntoFirebase (EEvent.pause_start, data);
		_SendToAppsFlyer (EEvent.pause_start.ToString(), data);

		mPauseMenuOpenTime = MyClasses.MyTime.CurrentUnixTime;
	}

	// Gamplay: pause_duration
	public void PauseMenuClose()
	{
		if (mPauseMenuOpenTime == -1)
		{
			return;
		}
		
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] PauseMenuClose()");

		// Whole seconds since the pause menu opened. For example, 95,500 ms reports 95.
		int duration = (int)((MyClasses.MyTime.CurrentUnixTime - mPauseMenuOpenTime) / 1000);

		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddSessionID (ref data);
		_AddTimestamp (ref data);
		data.Add(EParam.num_sec.ToString(), duration.ToString());
		_AddIntoFirebase (EEvent.pause_duration, data);
		_SendToAppsFlyer (EEvent.pause_duration.ToString(), data);

		mPauseMenuOpenTime = -1;
	}

	// Gameplay: saves_used
	public void CountSave()
	{
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] CountSave()");
		// The counter is stored, so a resumed session keeps it. SessionStart and SessionEnd reset
		// it to 0.
		CacheSessionCountSave++;
	}

	// Ads API: ad view
	public void sendAppsFlyerAdViewEvent (string view_complete, string content_type, string ad_id)
	{
		Dictionary<string, string> dataAd = new Dictionary<string, string> ();
		dataAd.Add ("view_complete", view_complete);
		dataAd.Add ("content_type", content_type);
		dataAd.Add ("ad_id", ad_id);
		AppsFlyer.trackRichEvent ("ad_view", dataAd);
	}

	public void SendRewindEvent (string rewindStatus)
	{
		Dictionary<string, string> dataAd = new Dictionary<string, string> ();
		dataAd.Add ("rewind_status", rewindStatus);
		AppsFlyer.trackRichEvent ("rewind", dataAd);
	}

	//
	// Ad parent: ad_request, ad_impression
	//
	public void AdRequest (EAdType type)
	{
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] AdRequest() - " + type.ToString());
		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddSessionID (ref data);
		_AddTimestamp (ref data);
		data.Add(EParam.type.ToString(), type.ToString());
		_AddIntoFirebase (EEvent.ad_request, data);
	}

	public void AdImpression (EAdType type)
	{
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] AdImpression() - " + type.ToString());
		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddSessionID (ref data);
		_AddTimestamp (ref data);
		data.Add(EParam.type.ToString(), type.ToString());
		_AddIntoFirebase (EEvent.ad_impression, data);
	}
	
    public void BuyNoAds()
    {
        PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] BuyNoAds()");
        
        // Event:  iap_no_ads
        Dictionary<string, string> data = new Dictionary<string, string>();
        _AddSessionID(ref data);
        _AddTimestamp(ref data);
        _SendToAppsFlyer(EEvent.iap_no_ads.ToString(), data);
    }
    
    /// <summary>
    /// Builds an af_purchase event from the cached product details and then asks AppsFlyer to
    /// validate the receipt. If no details are cached, only an error is logged.
    /// </summary>
    public void BuyNoAdsAfPurchase(OnePF.Purchase purchase, string sku, string receiptId)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        var item = AccountManager.Instance.removeAdsThisGameCachedDetails;
        if (item != null)
        {
            string price = item.Price;
            // Strips every character except digits, dots and commas. For example, "$4.99" becomes
            // "4.99". Because the string is rebuilt with Replace, every occurrence of a stripped
            // character is removed at once.
            foreach (var ch in price)
            {
                if (!Char.IsDigit(ch) && ch != '.' && ch != ',')
                {
                    string str = ch.ToString();
                    price = price.Replace(str, string.Empty);
                }
            }
            float res;
            // If parsing fails, res stays 0 and af_revenue is sent as "0".
            Single.TryParse(price, out res);
            res *= 1;
            data.Add("af_revenue", res.ToString());
            data.Add("af_content_type", item.ItemType);
            data.Add("af_price", price);
            data.Add("af_quantity", "1");
            data.Add("af_currency", item.CurrencyCode);
            data.Add("af_validated", "true");
            data.Add("af_receipt_id", receiptId);
            printDebugDictionary(data);
            PhoenixDebug.Log("IAP", "af_purchase SENT WITH DATA:\n" +
                             " - af_revenue: " + res + "\n" +
                             " - af_content_type: " + item.ItemType + "\n" +
                             " - af_price: " + price + "\n" +
                             " - af_quantity: 1\n" +
                             " - af_currency: " + item.CurrencyCode + "\n" +
                             " - af_validated: TRUE\n" +
                             " - af_receipt_id: " + receiptId);
            AppsFlyer.trackRichEvent("af_purchase", data);
            // Receipt validation receives the unstripped price text, unlike af_price.
            AppsFlyer.validateReceipt(GameConfigs.googlePublicKey, purchase.OriginalJson, purchase.Signature, item.Price, item.CurrencyCode, null);
        }
        else
        {
            PhoenixDebug.LogError("IAP - cachedSKUDetails is null");
        }
    }

	public void AdClicked(EAdType type)
	{
		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] AdClicked() - " + type.ToString());
		Dictionary<string, string> data = new Dictionary<string, string>();
		_AddSessionID (ref data);
		_AddTimestamp (ref data);
		
		// Any other ad type builds the data but queues nothing.
		if (type == EAdType.banner)
		{
			_AddIntoFirebase (EEvent.ad_banner_clicked, data);
		}
		else if (type == EAdType.interstitial)
		{
			_AddIntoFirebase (EEvent.ad_interstitial_clicked, data);
		}
		else if (type == EAdType.native)
		{
			_AddIntoFirebase (EEvent.ad_native_clicked, data);
		}
	}

	//------------------------------------
	// Private Functions
	//------------------------------------
	//
	// Add Common Parameter
	//
	private void _AddSessionID(ref Dictionary<string, string> data)
	{
		// Dictionary.Add throws on a duplicate key, so each helper may run only once per
		// dictionary.
		data.Add (EParam.ses_id.ToString (), CurrentSessionID);
	}

	private void _AddTimestamp(ref Dictionary<string, string> data)
	{
		data.Add (AnalyticsManager.EParam.timestamp.ToString (), MyClasses.MyTime.CurrentUnixTime.ToString ());
	}

	//
	// APPSFLYER PUBLIC
	//
	private void _SendToAppsFlyer(string type, Dictionary<string, string> data)
	{
		PhoenixDebug.LogError("[" + typeof(AnalyticsManager).Name + "] _SendToAppsFlyer() - " + type.ToLower ());
		// Event names are sent in lowercase.
		AppsFlyer.trackRichEvent (type.ToLower(), data);
	}
	//
	// Main Functions
	//
	private void _AddIntoFirebase(EEvent type, Dictionary<string, string> data)
	{
        var eventData = new Event();
        eventData.Type = type;
        eventData.Data = data;

		mListEvent.Add(eventData);

		// Example: four queued events only reset the ten-second timer, and the fifth flushes all
		// five at once.
		if ( mListEvent.Count >= EVENT_FLUSH_NUMBER  )
		{
			_FlushFirebaseEvents ();
		}
		else
		{
			mFlushTargetTime = MyClasses.MyTime.CurrentUnixTime + EVENT_FLUSH_TIME;
		}

		// Queuing an event counts as activity and moves the session end, while a session runs.
		OnPlayerAction ();
	}

	private void _FlushFirebaseEvents()
	{
		// When Firebase is not ready, the queue and the flush deadline both stay as they are.
		// Update then retries on every frame once the deadline has passed, and each further event
		// at or above five queued events retries too.
		if( !gameManager.FirebaseManager.IsFBinit )
		{
			return;
		}

		PhoenixDebug.Log("[" + typeof(AnalyticsManager).Name + "] _Flush()");

		int listCurernCount = mListEvent.Count;
		for (int i = 0; i < listCurernCount; i++)
		{
			// Each event is logged under a key built from the product name, with the lowercase
			// event type and the JSON parameters.
			string bundleKeyName = string.Format("firebase-{0}", Application.productName);
           FirebaseAnalytics.LogEvent(bundleKeyName, mListEvent[i].Type.ToString().ToLower(), MiniJSON.Json.Serialize(mListEvent[i].Data));

				PhoenixDebug.Log ("FIREBASE", mListEvent [i].Type.ToString() + " - " + MiniJSON.Json.Serialize (mListEvent [i].Data));
		}

		// The queue is cleared only after every event has been logged.
		mListEvent.Clear();
		mFlushTargetTime = -1;
	}

	//
	// Session Related
	//
	private void _CalculateSessionEndTime()
	{
		// The timeout is capped at TomorrowUnixTime. For example, with 2 hours left the end is 30
		// minutes away, and with 10 minutes left it lands exactly on TomorrowUnixTime.
		long remainingToday = MyClasses.MyTime.TomorrowUnixTime - MyClasses.MyTime.CurrentUnixTime;
		if (remainingToday > SESSION_TIMEOUT_DURATION)
		{
			mSessionTargetEndTime = MyClasses.MyTime.CurrentUnixTime + SESSION_TIMEOUT_DURATION;
		}
		else
		{
			mSessionTargetEndTime = MyClasses.MyTime.CurrentUnixTime + remainingToday;
		}
		// Stored too, so the next launch measures the timeout from the last activity.
		CacheSessionEndTime = mSessionTargetEndTime;
	}

	/// <summary>
	/// Logs each key and value of an event payload on a line of its own.
	/// </summary>
	private void printDebugDictionary(Dictionary<string, string> dict)
	{
		foreach (KeyValuePair<string, string> pair in dict)
		{
			PhoenixDebug.Log("Key: " + pair.Key + " value " + pair.Value);
		}
	}
}
