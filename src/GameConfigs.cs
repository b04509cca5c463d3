/*
 * Holds the game's settings as static state, filled from the JSON text in ConfigString.value, with
 * user choices stored through PlayerPrefs. LoadConfig is the entry point. It first runs
 * UpdateGDPR, which reads legal and country-regulation JSON from the persistent Settings folder or
 * from Resources and sets the age gate for the detected country. It then resets seven notification
 * slots and copies each config key into the matching field. The ad-unit properties split the
 * comma-separated strings that LoadConfig stored, so they only hold ids after it has run.
 * LoadConfig also pushes values into AgeGatePolicy, AccountManager and IAPManager.
 */
using MiniJSON;
using MyClasses;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class GameConfigs {

    #region MACROS
    //Access from resource path
    private const string resourceConfigPath = "Configs/GAMECONFIGS";

    /// <summary>
    /// Set only by UpdateGDPR from the matching country entry. When no entry matches, it keeps its
    /// previous value, which is 0 before any match.
    /// </summary>
    public static int USER_AGE_GATE;
    /// <summary>
    /// Read by ReplaceEmoji. When false, high code units are still collected but are left in the
    /// notification text.
    /// </summary>
    public static bool removeEmoji = true;
    public static bool gdpr_UnderAge = false;
    /// <summary>
    /// Set to true at the end of LoadConfig even when the config string did not parse into a
    /// dictionary.
    /// </summary>
    public static bool configLoaded = false;
    /// <summary>
    /// Returns -1 when no age has been stored under KEY_USER_AGE.
    /// </summary>
    public static int USER_AGE {
        get { return PlayerPrefs.GetInt(KEY_USER_AGE, -1); }
        set { PlayerPrefs.SetInt(KEY_USER_AGE, value); }
    }
    #endregion
    public static string gameKey = string.Empty;
    /// <summary>
    /// Only element 0 is filled, by LoadConfig's TryParse of hiscoreAddress. A missing or
    /// non-numeric value leaves 0 there.
    /// </summary>
    public static uint[] hiScoreAddress = new uint[1];
    public static bool isDecimal = false;
    public static bool isShort = false;
    //DYNAMIC START BUTTON
    public static bool useDynamicStartButton = false;
    /// <summary>
    /// Stays -1 until the dynamicStartButton block parses gameModeAddress.
    /// </summary>
    public static int gameModeAddress = -1;
    /// <summary>
    /// LoadConfig appends to this list without clearing it first. It clears the list only when
    /// parsing the start-button values throws.
    /// </summary>
    public static List<int> actionModeList = new List<int>();
    //MORE APP INFO
    public static string gameAlias;
    //IN-APP BILLINGS ITEM SKU
    //For Android
    public static string[] Android_NoAdsItem;
    public static string Android_SubscriptionItem = string.Empty;
    public static string googlePublicKey = string.Empty;
    //For iOS
    public static string[] iOS_NoAdsItem;
    public static string iOS_SubscriptionItem = string.Empty;
    public static string iOS_leaderboardName = string.Empty;
    public static string iOS_AppId = string.Empty;

    //ROM Configs
    public static string[] romNames;
    public static string[] romLanguages;
    public static string[] romAlias;
    /// <summary>
    /// A format pattern whose {0} LoadConfig replaces with a language code, so FR gives ROMs/R_FR.
    /// After that the string has no placeholder, and later Format calls return it unchanged.
    /// </summary>
    public static string selectedRomName = "ROMs/R_{0}";
    //cover effects
    public static string[] coverRomWith;
    //local notifications
    public static LocalNotificationData[] localNotificationData;
    /// <summary>
    /// Counts the comma-separated entries of selectedRomName. romNames stays null until LoadConfig
    /// has run with a parsed config.
    /// </summary>
    public static int numberRomInBundle {
        get {
            return romNames.Length;
        }
    }

    /// <summary>
    /// Persisted under the key indexGame. Returns 0 when nothing is stored.
    /// </summary>
    public static int indexGame {
        get {
            return PlayerPrefs.GetInt("indexGame", 0);
        }
        set {
            PlayerPrefs.SetInt("indexGame", value);
        }
    }

    public static int rewindDuration = 15;

    #region ADS_ID
    //AD UNIT ID FOR IOS
    public static string iOS_Banner;
    public static string iOS_Banner_COPPA;
    public static string iOS_Fullscreen;
    public static string iOS_Fullscreen_COPPA;
    public static string iOS_RewardVideo;
    public static string iOS_RewardVideo_COPPA;
    public static string iOS_nativead_phone;
    public static string iOS_nativead_tablet;
    public static string iOS_XPromo;
    public static string iOS_XPromo_COPPA;
    //AD UNIT ID FOR ANDROID
    public static string android_Banner;
    public static string android_Banner_COPPA;
    public static string android_Fullscreen;
    public static string android_Fullscreen_COPPA;
    public static string android_RewardVideo;
    public static string android_RewardVideo_COPPA;
    public static string android_nativead_phone;
    public static string android_nativead_tablet;
    public static string android_XPromo;
    public static string android_XPromo_COPPA;
    //Classic Addon
    public static string android_tapdaq_applicationId;
    public static string android_tapdaq_clientKey;
    public static string iOS_tapdaq_applicationId;
    public static string iOS_tapdaq_clientKey;

    //CrossPromo
    public static string xpromo_router;
    #endregion
    #region LANGUAGES
    /// <summary>
    /// Lower-cases the code before matching, so EN and en both give English. The code "??" returns
    /// the unknown marker as it is, ignoring toUpper, and any unlisted code falls back to English.
    /// ToLower is called on languageCode, so it must not be null.
    /// </summary>
    public static string GetLanguage(string languageCode, bool toUpper = false) {
        switch(languageCode.ToLower()) {
            case "en":
                return toUpper ? GameConfigs.LANGUAGE_ENGLISH.ToUpper() : GameConfigs.LANGUAGE_ENGLISH;
            case "fr":
                return toUpper ? GameConfigs.LANGUAGE_FRENCH.ToUpper() : GameConfigs.LANGUAGE_FRENCH;
            case "de":
                return toUpper ? GameConfigs.LANGUAGE_GERMAN.ToUpper() : GameConfigs.LANGUAGE_GERMAN;
            case "es":
                return toUpper ? GameConfigs.LANGUAGE_SPANISH.ToUpper() : GameConfigs.LANGUAGE_SPANISH;
            case "jp":
                return toUpper ? GameConfigs.LANGUAGE_JAPANESE_EN.ToUpper() : GameConfigs.LANGUAGE_JAPANESE_EN;
            case "eu":
                return toUpper ? GameConfigs.LANGUAGE_EUROPEAN.ToUpper() : GameConfigs.LANGUAGE_EUROPEAN;
            case "??":
                return LANGUAGE_UNKNOWN;
            default:
                return toUpper ? GameConfigs.LANGUAGE_ENGLISH.ToUpper() : GameConfigs.LANGUAGE_ENGLISH;
        }
    }
    public const string LANGUAGE_INTERNATIONAL = "International";
    public const string LANGUAGE_ENGLISH = "English";
    public const string LANGUAGE_FRENCH = "Français";
    public const string LANGUAGE_GERMAN = "Deutsch ";
    public const string LANGUAGE_SPANISH = "Español ";
    public const string LANGUAGE_JAPANESE = "日本語";
    public const string LANGUAGE_JAPANESE_EN = "Japanese";
    public const string LANGUAGE_EUROPEAN = "European";
    public const string LANGUAGE_UNKNOWN = "????";

    /// <summary>
    /// Defaults to EN. LoadConfig reads this to pick the ROM, and it writes the user's language
    /// here the first time a matching ROM language is found while the stored value is still EN.
    /// </summary>
    public static string ROMLanguageCode {
        get {
            return PlayerPrefs.GetString(KEY_ROM_LANGUAGE_CODE, "EN");
        }
        set {
            PlayerPrefs.SetString(KEY_ROM_LANGUAGE_CODE, value);
        }
    }
    #endregion
    #region PLAYERPREF_KEYS
    public const string KEY_USER_AGE = "KEY_USER_AGE";
    public const string KEY_IS_ENABLE_ANDROID_LOCAL_IAP = "KEY_IS_ENABLE_ANDROID_LOCAL_IAP";
    public const string KEY_FIRST_LAUNCH = "key_age_avaliable";
    public const string KEY_AGE_CONFIRMED = "KEY_AGE_CONFIRMED";
    public const string KEY_CONSENT_ACCEPTED = "KEY_CONSENT_ACCEPTED";
    public const string KEY_IS_NEW_VERSION_AVAILABLE = "IS_NEW_VERSION_AVAILABLE";
    public const string KEY_URL_NEW_VERSION = "KEY_URL_NEW_VERSION";
    public const string KEY_CONTROLLER_OPACITY = "KEY_CONTROLLER_OPACITY";
    public const string KEY_CONTROLLER_STYLE = "KEY_CONTROLLER_STYLE";
    public const string KEY_BUTTON_LAYOUT = "KEY_BUTTON_LAYOUT";
    public const string KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION = "KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION";
    public const string KEY_LAST_VERSION = "KEY_LAST_VERSION";
    public const string KEY_VIBRATION_MODE = "KEY_VIBRATION_MODE";
    public const string KEY_EMAIL_SUBSCRIBE_COUNT = "KEY_EMAIL_COLLECTION_COUNT";
    public const string KEY_RATE_US_COUNT = "RateUsCount";
    public const string KEY_EMAIL_FILLED = "email_filled";
    public const string KEY_HIDE_SUBSCRIBE_DIALOG = "HideSubscribeDialog";
    public const string KEY_ROM_LANGUAGE_CODE = "KEY_ROM_LANGUAGE_CODE";
    public const string KEY_ENABLE_NOTIFICATION = "KEY_ENABLE_NOTIFICATION";
    public const string KEY_FILTER_MODE = "key_classic_filter";
    public const string KEY_FIREBASE_TOKEN = "KEY_FIREBASE_TOKEN";
    /// <summary>
    /// Evaluated once, when the class is first used. UpdateGDPR looks for legal.txt and
    /// country_regulation.txt in this folder before falling back to Resources.
    /// </summary>
    public static string SETTING_PATH = Application.persistentDataPath + "/Settings";
    #endregion
    #region ADS_ID
    /// <summary>
    /// Each private ID property splits its raw field on commas at every read, so callers get a new
    /// array each time. An empty config value gives a one-element array holding an empty string. A
    /// field not yet set by LoadConfig is null, and Split cannot be called on it.
    /// </summary>
    static string[] Android_Banner_ID {
        get {
            return android_Banner.Split(',');
        }
    }
    static string[] Android_Banner_ID_COPPA {
        get {
            return android_Banner_COPPA.Split(',');
        }
    }
    static string[] Android_Interstitial_ID {
        get {
            return android_Fullscreen.Split(',');
        }
    }
    static string[] Android_Interstitial_ID_COPPA {
        get {
            return android_Fullscreen_COPPA.Split(',');
        }
    }
    static string[] Android_RewardVideo_ID {
        get {
            return android_RewardVideo.Split(',');
        }
    }
    static string[] Android_RewardVideo_ID_COPPA {
        get {
            return android_RewardVideo_COPPA.Split(',');
        }
    }
    /// <summary>
    /// Picks the tablet or phone list from IsTablet at the moment of the read, so the result
    /// follows the current screen metrics.
    /// </summary>
    static string[] Android_Native_Ad_ID {
        get {
            if (IsTablet())
                return android_nativead_tablet.Split(',');
            else
                return android_nativead_phone.Split(',');
        }
    }
    static string[] Android_XPromo_ID {
        get {
            return android_XPromo.Split(',');
        }
    }
    static string[] Android_XPromo_ID_COPPA {
        get {
            return android_XPromo_COPPA.Split(',');
        }
    }

    static string[] iOS_Banner_ID {
        get {
            return iOS_Banner.Split(',');
        }
    }
    static string[] iOS_Banner_ID_COPPA {
        get {
            return iOS_Banner_COPPA.Split(',');
        }
    }
    static string[] iOS_Interstitial_ID {
        get {
            return iOS_Fullscreen.Split(',');
        }
    }
    static string[] iOS_Interstitial_ID_COPPA {
        get {
            return iOS_Fullscreen_COPPA.Split(',');
        }
    }
    static string[] iOS_RewardVideo_ID {
        get {
            return iOS_RewardVideo.Split(',');
        }
    }
    static string[] iOS_RewardVideo_ID_COPPA {
        get {
            return iOS_RewardVideo_COPPA.Split(',');
        }
    }
    static string[] iOS_Native_Ad_ID {
        get {
            if (IsTablet())
                return iOS_nativead_tablet.Split(',');
            else
                return iOS_nativead_phone.Split(',');
        }
    }
    static string[] iOS_XPromo_ID {
        get {
            return iOS_XPromo.Split(',');
        }
    }
    static string[] iOS_XPromo_ID_COPPA {
        get {
            return iOS_XPromo_COPPA.Split(',');
        }
    }

    /// <summary>
    /// Each public ID property returns the Android list on every platform. The iOS lists above are
    /// not reached through these properties.
    /// </summary>
    public static string[] Banner_ID {
        get {
            return Android_Banner_ID;
        }
    }

    public static string[] Banner_ID_COPPA {
        get {
            return Android_Banner_ID_COPPA;
        }
    }

    public static string[] Interstitial_ID {
        get {
            return Android_Interstitial_ID;
        }
    }

    public static string[] Interstitial_ID_COPPA {
        get {
            return Android_Interstitial_ID_COPPA;
        }
    }


    public static string[] RewardVideo_ID {
        get {
            return Android_RewardVideo_ID;
        }
    }

    public static string[] RewardVideo_ID_COPPA {
        get {
            return Android_RewardVideo_ID_COPPA;
        }
    }


    public static string[] Native_Ad_ID {
        get {
            return Android_Native_Ad_ID;
        }
    }

    public static string[] XPromo_ID {
        get {
            return Android_XPromo_ID;
        }
    }
    public static string[] XPromo_ID_COPPA {
        get {
            return Android_XPromo_ID_COPPA;
        }
    }
    #endregion
    //GDPR
    public static bool AgeChanged {
        // Stored as 1 or 0 under KEY_AGE_CONFIRMED. Returns false when nothing is stored.
        get {
            return PlayerPrefs.GetInt(KEY_AGE_CONFIRMED, 0) == 1;
        }
        set {
            PlayerPrefs.SetInt(KEY_AGE_CONFIRMED, value ? 1 : 0);
        }
    }

    public static bool ConsentAccepted {
        get {
            return PlayerPrefs.GetInt(KEY_CONSENT_ACCEPTED, 0) == 1;
        }
        set {
            PlayerPrefs.SetInt(KEY_CONSENT_ACCEPTED, value ? 1 : 0);
        }
    }
    /// <summary>
    /// Unlike the other flags, this defaults to true: it reads 1 when the key has never been
    /// written.
    /// </summary>
    public static bool FirstLaunch {
        get {
            return PlayerPrefs.GetInt(KEY_FIRST_LAUNCH, 1) == 1;
        }
        set {
            PlayerPrefs.SetInt(KEY_FIRST_LAUNCH, value ? 1 : 0);
        }
    }

    /// <summary>
    /// Lower-case code set by UpdateGDPR. It is null before UpdateGDPR has run.
    /// </summary>
    public static string CountryCode {
        get {
            return countryCode;
        }
    }

    //GDPR_STATUS_CHECKER
    public static bool IsInGDPRRegion = false;
    static string countryCode;
    static Dictionary<string, int> countryAgeGate;
    #region Legal and Country Reference
    /// <summary>
    /// UpdateGDPR overwrites this on every call with the L value from the legal JSON. It resets it
    /// to 1 when neither the file nor the resource exists. 1 is also the default when nothing was
    /// ever stored.
    /// </summary>
    public static int LegalReferenceVersion {
        get { return PlayerPrefs.GetInt(KEY_LEGAL_REFERENCE_VERSION, 1); }
        set { PlayerPrefs.SetInt(KEY_LEGAL_REFERENCE_VERSION, value); }
    }

    public static bool LegalReferenceUpdated {
        get { return PlayerPrefs.GetInt(KEY_LEGAL_REFERENCE_UPDATED, 0) == 1; }
        set { PlayerPrefs.SetInt(KEY_LEGAL_REFERENCE_UPDATED, value ? 1 : 0); }
    }

    /// <summary>
    /// Follows the same rule as LegalReferenceVersion, but takes the C value of the legal JSON.
    /// </summary>
    public static int CountryReferenceVersion {
        get { return PlayerPrefs.GetInt(KEY_COUNTRY_REFERENCE_VERSION, 1); }
        set { PlayerPrefs.SetInt(KEY_COUNTRY_REFERENCE_VERSION, value); }
    }

    public static bool CountryRefenrenceUpdated {
        get { return PlayerPrefs.GetInt(KEY_COUNTRY_REFERENCE_UPDATED, 0) == 1; }
        set { PlayerPrefs.SetInt(KEY_COUNTRY_REFERENCE_UPDATED, value ? 1 : 0); }
    }
    public const string KEY_LEGAL_REFERENCE_VERSION = "KEY_LEGAL_REFERENCE_VERSION";
    public const string KEY_COUNTRY_REFERENCE_VERSION = "KEY_COUNTRY_REFERENCE_VERSION";
    public const string KEY_LEGAL_REFERENCE_UPDATED = "KEY_LEGAL_REFERENCE_UPDATED";
    public const string KEY_COUNTRY_REFERENCE_UPDATED = "KEY_COUNTRY_REFERENCE_UPDATED";
    #endregion
    //CrossPromo
    public static string facebookAppID;
    public static string facebookAppLinkURL;
    public static string facebookAppImageURL;

    public const bool DEBUG_MODE = false;

    //online
    public static string GameCode;
    public static uint Port;
    public static int GameClientVersion = 0;

    public static List<ScheduledNotificationData> scheduledNotifications = new List<ScheduledNotificationData>();

    /// <summary>
    /// Removes the dots from Application.version and parses the rest as one integer, so 1.2.3 gives
    /// 123 and 1.10.0 gives 1100. A version containing non-digit characters, or one too long for an
    /// int, gives 0.
    /// </summary>
    static int internalGetClientVersion()
    {
        string version = Application.version;
        version = version.Replace(".", string.Empty);
        int value;
        if(int.TryParse(version, out value))
        {
            return value;
        }
        return 0;
    }
    static void Awake() {
    }

    /// <summary>
    /// Prefers the copies in SETTING_PATH over the bundled resources, so files written there at
    /// runtime take precedence. Each call rewrites both reference versions, the country code, the
    /// region flag and AgeGatePolicy.RESTRICTED_AGE.
    /// </summary>
    public static void UpdateGDPR() {
        string countryRegulation = string.Empty;

        if (File.Exists(SETTING_PATH + "/legal.txt")) {
            string legalContent = File.ReadAllText(SETTING_PATH + "/legal.txt");
            Dictionary<string, object> dict = Json.Deserialize(legalContent) as Dictionary<string, object>;

            // int.Parse is applied to the L and C values, so both keys must be present and hold
            // integers.
            LegalReferenceVersion = int.Parse(dict["L"].ToString());
            CountryReferenceVersion = int.Parse(dict["C"].ToString());
        }
        else {
            TextAsset dictJson = Resources.Load("Configs/legal") as TextAsset;
            if (dictJson != null) {
                Dictionary<string, object> dict = Json.Deserialize(dictJson.text) as Dictionary<string, object>;

                LegalReferenceVersion = int.Parse(dict["L"].ToString());
                CountryReferenceVersion = int.Parse(dict["C"].ToString());
            }
            else {

                // With neither the file nor the resource available, both versions fall back to 1.
                LegalReferenceVersion = 1;
                CountryReferenceVersion = 1;
            }
        }

        if (File.Exists(SETTING_PATH + "/country_regulation.txt")) {
            countryRegulation = File.ReadAllText(SETTING_PATH + "/country_regulation.txt");
        }
        else {
            TextAsset dictJson = Resources.Load("Configs/country_regulation") as TextAsset;
            countryRegulation = dictJson.text;
        }

        // Expects a top-level countries array whose entries each carry an id and an age, shaped
        // like {"countries":[{"id":"xx","age":13}]}.
        Dictionary<string, object> regulation = Json.Deserialize(countryRegulation) as Dictionary<string, object>;

        List<object> countries = regulation["countries"] as List<object>;

        // Both the detected code and each id are lower-cased for the comparison, so the ids in the
        // JSON may use any case.
        countryCode = CountryDetectorAndroid.GetCountryCode().ToLower();
        IsInGDPRRegion = false;
        // The loop does not stop at the first match, so if two entries share an id the later age
        // wins. With no match, IsInGDPRRegion stays false and USER_AGE_GATE keeps its old value.
        foreach (object element in countries) {
            Dictionary<string, object> countryPair = element as Dictionary<string, object>;
            if (countryPair["id"].ToString().ToLower().Equals(CountryCode.ToLower())) {
                USER_AGE_GATE = int.Parse(countryPair["age"].ToString());
                IsInGDPRRegion = true;
            }
        }
        // The gate is pushed to AgeGatePolicy whether or not a country matched.
        AgeGatePolicy.RESTRICTED_AGE = USER_AGE_GATE;
    }
    /// <summary>
    /// Loads the config.
    /// </summary>
    public static void LoadConfig() {
        // UpdateGDPR runs first, so the age gate and region flag are set before the rest of the
        // config is read. It does not use the JSON parsed below.
        UpdateGDPR();

        // Seven slots are created with empty text, no delay and a time of 17:15:00. Slots whose
        // local_notification_N key is missing keep these values.
        localNotificationData = new LocalNotificationData[7];
        for (int i = 0; i < localNotificationData.Length; i++) {
            localNotificationData[i] = new LocalNotificationData();
            localNotificationData[i].title = string.Empty;
            localNotificationData[i].content = string.Empty;
            localNotificationData[i].delay = 0;
            localNotificationData[i].hour = 17;
            localNotificationData[i].minute = 15;
            localNotificationData[i].second = 0;
        }
        // When the parsed result is not a dictionary, every field below keeps its previous value.
        // Only configLoaded and GameClientVersion are still updated.
        Dictionary<string, object> dict = Json.Deserialize(ConfigString.value) as Dictionary<string, object>;
        if (dict != null) {
            // GetValue returns an empty string for a missing key, so absent settings become empty
            // strings rather than null.
            gameKey = GetValue("gameKey", dict);
            gameAlias = GetValue("gameAlias", dict);
            // Only the exact string 1 turns these flags on.
            isDecimal = GetValue("hiscoreDecimal", dict) == "1";
            isShort = GetValue("hiscoreIsShort", dict) == "1";
            uint.TryParse(GetValue("hiscoreAddress", dict), out hiScoreAddress[0]);
            string languages = GetValue("selectedRomLanguages", dict);
            romLanguages = languages.Split(new char[] { ',' });
            romNames = GetValue("selectedRomName", dict).Split(new char[] { ',' });
            // A ROM is chosen by language only when more than one language is listed and both
            // lists have the same length. Otherwise an error is logged and the EN pattern is used.
            if (romLanguages.Length > 1 && (romNames.Length == romLanguages.Length)) {
                //In case selected rom count is more than one then choose rom by user's mother tongue
                string userLang = MyLocalizationManager.LanguageCode;
                // The match ignores case, so the user language fr matches a listed FR.
                bool found = false;
                for (int i = 0; i < romLanguages.Length; i++) {
                    if (userLang.ToLower() == romLanguages[i].ToLower()) {
                        found = true;
                        break;
                    }
                }
                if (found) {
                    // A stored code other than EN wins over the device language, even when that
                    // code is not among romLanguages. The user language is adopted and saved only
                    // while the stored code is EN. For example, languages EN,FR, user fr and
                    // stored EN give ROMs/R_FR and store FR.
                    if (ROMLanguageCode == "EN") {
                        selectedRomName = string.Format(selectedRomName, userLang.ToUpper());
                        ROMLanguageCode = userLang.ToUpper();
                    }
                    else {
                        selectedRomName = string.Format(selectedRomName, ROMLanguageCode);
                    }
                }
                else {
                    selectedRomName = string.Format(selectedRomName, "EN");    // => use english ROM instead
                }
            }
            else {
                if (romNames.Length != romLanguages.Length) {
                    PhoenixDebug.LogError("ROM", "CONFIG ERROR: LANGUAGES AND ROM NAMES INDICES DO NOT MATCH");
                }
                else {
                    PhoenixDebug.LogError("ROM", "romLaguages < 1, use default US ROM");
                }
                selectedRomName = string.Format(selectedRomName, "EN");
            }
            // romAlias and coverRomWith are split the same way, but their lengths are not checked
            // against romNames.
            romAlias = GetValue("RomAlias", dict).Split(new char[] { ',' });
            coverRomWith = GetValue("coverWidth", dict).Split(new char[] { ',' });

            Android_SubscriptionItem = GetValue("android_Subscription", dict);
            googlePublicKey = GetValue("android_PublicKey", dict);
            string noAds = GetValue("android_NoAds", dict);
            // With a comma, each item must be a prefix and an id separated by a colon, and only
            // the part after the colon is kept. So a:sku1,b:sku2 gives ids sku1 and sku2 and SKUs
            // RemoveAds_sku1 and RemoveAds_sku2. The three parallel arrays are sized alike, so
            // index i refers to the same item in all of them.
            if (noAds.Contains(",")) {
                string[] items = noAds.Split(new char[] { ',' });
                Android_NoAdsItem = new string[items.Length];
                AccountManager.isProductionAllowed = new bool[items.Length];
                IAPManager.SKU_REMOVEADS_ITEM = new string[items.Length];
                for (int i = 0; i < items.Length; i++) {
                    string[] info = items[i].Split(new char[] { ':' });
                    Android_NoAdsItem[i] = info[1];
                    AccountManager.isProductionAllowed[i] = false;
                    IAPManager.SKU_REMOVEADS_ITEM[i] = "RemoveAds_" + info[1];
                }
            }
            else {
                // Without a comma, the whole value is the single id, colon included if there is
                // one. The SKU name is then fixed to RemoveAds_ThisGame.
                Android_NoAdsItem = new string[1];
                IAPManager.SKU_REMOVEADS_ITEM = new string[1];
                AccountManager.isProductionAllowed = new bool[1];
                Android_NoAdsItem[0] = noAds;
                AccountManager.isProductionAllowed[0] = false;
                IAPManager.SKU_REMOVEADS_ITEM[0] = "RemoveAds_ThisGame";
            }
            iOS_AppId = GetValue("iOS_AppId", dict);
            string iNoAds = GetValue("iOS_NoAds", dict);
            // Applies the same colon rule as the Android list, but only the id array is filled
            // here.
            if (iNoAds.Contains(",")) {
                string[] items = iNoAds.Split(new char[] { ',' });
                iOS_NoAdsItem = new string[items.Length];
                for (int i = 0; i < items.Length; i++) {
                    string[] info = items[i].Split(new char[] { ':' });
                    iOS_NoAdsItem[i] = info[1];
                }
            }
            else {
                iOS_NoAdsItem = new string[1];
                iOS_NoAdsItem[0] = iNoAds;
            }
            iOS_SubscriptionItem = GetValue("iOS_Subscription", dict);
            iOS_leaderboardName = GetValue("iOS_LeaderboardName", dict);
            //==========AD CONFIG
            //IOS
            iOS_Banner = GetValue("iOS_Banner", dict);
            // This block stores the raw strings unsplit. The ID properties split them on commas
            // each time they are read.
            iOS_Banner_COPPA = GetValue("iOS_Banner_COPPA", dict);
            iOS_Fullscreen = GetValue("iOS_Fullscreen", dict);
            iOS_Fullscreen_COPPA = GetValue("iOS_Fullscreen_COPPA", dict);
            iOS_RewardVideo = GetValue("iOS_RewardVideo", dict);
            iOS_RewardVideo_COPPA = GetValue("iOS_RewardVideo_COPPA", dict);
            iOS_nativead_phone = GetValue("iOS_NativeAd_Phone", dict);
            iOS_nativead_tablet = GetValue("iOS_NativeAd_Tablet", dict);
            iOS_XPromo = GetValue("iOS_XPromo", dict);
            iOS_XPromo_COPPA = GetValue("iOS_XPromo_COPPA", dict);
            //Android
            android_Banner = GetValue("Android_Banner", dict);
            android_Banner_COPPA = GetValue("Android_Banner_COPPA", dict);
            android_Fullscreen = GetValue("Android_Fullscreen", dict);
            android_Fullscreen_COPPA = GetValue("Android_Fullscreen_COPPA", dict);
            android_RewardVideo = GetValue("Android_RewardVideo", dict);
            android_RewardVideo_COPPA = GetValue("Android_RewardVideo_COPPA", dict);
            android_nativead_phone = GetValue("Android_NativeAd_Phone", dict);
            android_nativead_tablet = GetValue("Android_NativeAd_Tablet", dict);
            android_XPromo = GetValue("Android_XPromo", dict);
            android_XPromo_COPPA = GetValue("Android_XPromo_COPPA", dict);
            //XPROMO
            xpromo_router = GetValue("XPromo_Router", dict);
            //DYNAMIC START BUTTON
            if (dict.ContainsKey("dynamicStartButton")) {
                // Dynamic start button
                try {
                    // Any value above 0 enables the button. int.Parse throws on empty or
                    // non-numeric text, and the catch below turns that into a disabled button.
                    useDynamicStartButton = (int.Parse(GetValue("dynamicStartButton", dict)) > 0);
                    gameModeAddress = int.Parse(GetValue("gameModeAddress", dict));
                    // The list is semicolon-separated and empty pieces are skipped, so 1;3;;5 adds
                    // 1, 3 and 5.
                    string[] arrGame = GetValue("actionModeList", dict).Split(';');
                    if (arrGame != null && arrGame.Length > 0) {
                        for (int i = 0; i < arrGame.Length; i++) {
                            if (!string.IsNullOrEmpty(arrGame[i])){
                                actionModeList.Add(int.Parse(arrGame[i]));

                            }
                        }
                    }
                }
                catch (Exception) {
                    PhoenixDebug.LogError("PHX", "[LoadConfig] - Cannot config start button");
                    // On failure, gameModeAddress keeps whatever was parsed before the exception.
                    useDynamicStartButton = false;
                    actionModeList.Clear();
                }
            }
            //Local notification data
            for (int i = 0; i < 7; i++) {
                // Config keys are numbered 1 to 7 while slots are indexed 0 to 6. Each value has
                // three dash-separated parts: a count, a unit and an HH:MM:SS time.
                if (dict.ContainsKey("local_notification_" + (i + 1)) && dict["local_notification_" + (i + 1)] != null) {
                    string[] data = dict["local_notification_" + (i + 1)].ToString().Split(new char[] { '-' });
                    // Any unit other than h is treated as days, so 2-d-09:00:00 gives 2 * 3600 *
                    // 24 = 172800 seconds of delay.
                    if (data[1].Equals("h")) // 0-h-18:30:00             => delay 0 hours, at 18:30
                        localNotificationData[i].delay = long.Parse(data[0]) * 3600;
                    else  // 1-d-19:30:00                                             => delay 1 day at 19:30 pm
                        localNotificationData[i].delay = long.Parse(data[0]) * 3600 * 24;
                    string[] timeStr = data[2].Split(new char[] { ':' });
                    localNotificationData[i].title = Application.productName;
                    // The text comes from the localization key _LOCAL_NOTIFICATION_N, using the
                    // same N as the config key.
                    localNotificationData[i].content = MyLocalizationManager.LoadKey("_LOCAL_NOTIFICATION_" + (i + 1));
                    localNotificationData[i].hour = int.Parse(timeStr[0]);
                    localNotificationData[i].minute = int.Parse(timeStr[1]);
                    localNotificationData[i].second = int.Parse(timeStr[2]);
                }
            }
            // Runs after the notification texts are filled, so ReplaceEmoji works on the localized
            // content.
            ReplaceEmoji();
            //Classic Addon
            android_tapdaq_applicationId = GetValue("android_tapdaq_applicationId", dict);
            android_tapdaq_clientKey = GetValue("android_tapdaq_clientKey", dict);
            iOS_tapdaq_applicationId = GetValue("iOS_tapdaq_applicationId", dict);
            iOS_tapdaq_clientKey = GetValue("iOS_tapdaq_clientKey", dict);
            //CrossPromo
            facebookAppID = GetValue("FacebookAppID", dict);
            facebookAppLinkURL = GetValue("FacebookAppLinkURL", dict);
            facebookAppImageURL = GetValue("FacebookAppImageURL", dict);
            //online
            GameCode = GetValue("GameCode", dict);
            // An empty or missing Port gives 0. Any other value must parse as an unsigned integer.
            if(GetValue("Port", dict) != string.Empty)
            {
                Port = uint.Parse(GetValue("Port", dict));
            }
            else
            {
                Port = 0;
            }
        }
        configLoaded = true;
        // Recomputed on every call, whether or not the config parsed.
        GameClientVersion = internalGetClientVersion();
    }
    /// <summary>
    /// Scans each notification text one UTF-16 code unit at a time and collects every distinct unit
    /// whose value is 50000 or more. When removeEmoji is true, it then deletes every occurrence of
    /// each collected unit. Before the scan, the text is encoded to UTF-32 and decoded back.
    /// </summary>
    public static void ReplaceEmoji() {
        for (int i = 0; i < localNotificationData.Length; i++) {
            byte[] bytes = System.Text.Encoding.UTF32.GetBytes(localNotificationData[i].content);
            localNotificationData[i].content = System.Text.Encoding.UTF32.GetString(bytes);
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Clear();
            for (int j = 0; j < localNotificationData[i].content.Length; j++) {
                // A character outside the basic plane is stored as two surrogate code units, both
                // above 50000 because surrogates start at 55296. Such characters therefore lose
                // both halves.
                int charCode = localNotificationData[i].content[j];
                if (charCode < 50000)
                    continue;

                if (!dic.ContainsKey(localNotificationData[i].content[j].ToString())) {
                    // The dictionary value is a hex label; unit 55357, being below 65000, gives
                    // U+1D83D. Only the keys are used for removal.
                    if (charCode < 65000)
                        dic.Add(localNotificationData[i].content[j].ToString(), "U+1" + charCode.ToString("X"));
                    else
                        dic.Add(localNotificationData[i].content[j].ToString(), "U+" + charCode.ToString("X"));
                }
            }
            if (removeEmoji)
                foreach (KeyValuePair<string, string> pair in dic) {
                    localNotificationData[i].content = localNotificationData[i].content.Replace(pair.Key, string.Empty);
                }
        }
    }

    /// <summary>
    /// A diagonal of 6 inches or more, as measured by GetScreenSize, counts as a tablet.
    /// </summary>
    public static bool IsTablet() {
        if (GetScreenSize() >= 6f)
            return true;

        return false;
    }

    /// <summary>
    /// Divides the pixel diagonal by dpi to get inches. For 1080 by 1920 at 420 dpi, that is about
    /// 2203 / 420, roughly 5.2, which is not a tablet. Unity reports dpi as 0 when it is unknown,
    /// and 96 is used then to avoid dividing by zero.
    /// </summary>
    public static float GetScreenSize() {
        float dpi = Screen.dpi;
        if (dpi == 0)
            dpi = 96f;

        return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / dpi;
    }

    /// <summary>
    /// Returns the value's ToString. When the key is absent, it logs an error and returns an empty
    /// string.
    /// </summary>
    public static string GetValue(string key, Dictionary<string, object> dict) {
        if (dict.ContainsKey(key))
            return dict[key].ToString();
        else {
            PhoenixDebug.LogErrorFormat("CONTROL", "ERROR - NO CONFIG FOUND FOR KEY {0}", key);
            return string.Empty;
        }
    }

    /// <summary>
    /// 7 gives 07 and 12 gives 12. Every value below 10 gets a leading zero, negatives included, so
    /// -3 gives 0-3.
    /// </summary>
    public static string Fill2Digits(int digit) {
        return digit < 10 ? "0" + digit : "" + digit;
    }

    /// <summary>
    /// Counts keys that contain keyword as a case-sensitive substring, so local_notification
    /// matches local_notification_1 through local_notification_7.
    /// </summary>
    public static int FindKeyOccurence(string keyword, Dictionary<string, object> dict) {
        int count = 0;
        foreach (KeyValuePair<string, object> pair in dict) {
            if (pair.Key.Contains(keyword))
                count++;
        }
        return count;
    }

    /// <summary>
    /// One notification slot as filled by LoadConfig: a delay in seconds plus the hour, minute and
    /// second from the config time. scheduledTime takes the moment the object is created.
    /// </summary>
    [Serializable]
    public class LocalNotificationData {
        public string title;
        public string content;

        public long delay = 0;
        public int hour;
        public int minute;
        public int second;
        public DateTime scheduledTime = DateTime.Now;
    }
    /// <summary>
    /// Adds a calendar day, month and year to the notification fields. Nothing in this class fills
    /// one, and scheduledNotifications starts empty.
    /// </summary>
    [Serializable]
    public class ScheduledNotificationData {
        public string title;
        public string content;
        public long delay = 0;

        public int date;
        public int month;
        public int year;

        public int hour;
        public int minute;
        public int second;
        public DateTime scheduledTime = DateTime.Now;
    }
}
