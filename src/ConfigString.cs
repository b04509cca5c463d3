/*
 * Holds the app's build and runtime settings as one JSON object literal in a single public static
 * string, ConfigString.value, which does no parsing or checking of its own. Every value is a JSON
 * string, including numeric-looking ones such as Port or hiscoreAddress, so a JSON parser hands
 * them back as strings and callers must convert them. Several values pack lists into one string.
 * ROM names, languages and aliases hold three comma-separated entries each, coverWidth holds four,
 * and the NoAds entries are comma-separated label:identifier pairs that need a second split on the
 * colon. Keys are case-sensitive and both android_ and Android_ prefixes occur, so lookups must
 * match the exact spelling.
 */
using UnityEngine;

/// <summary>
/// Adjacent literal fragments are joined with +, and the bare "" fragments add nothing; they only
/// separate groups of keys. Inner quotes are escaped as \" so each fragment stays a valid C#
/// literal. Every pair ends with a comma except the last one (iOS_StickerBundleIdentifier). Adding
/// a key after it means adding a comma to that line too, and removing it means deleting the comma
/// now before it, or the text is no longer valid JSON. Because the field is neither const nor
/// readonly, any code can replace the whole string at runtime, and readers get whatever value is
/// current when they parse it. Values of "N/A" or "" come back from a parser as ordinary strings,
/// not null.
/// </summary>
public class ConfigString {

	/// <summary>
	/// Object used to tweak the various variables
	/// </summary>
	public static string value = "" +
		"{" +
		"\"gameAlias\":\"Shining_Force\"," +
		"\"Port\":\"7778\"," +
		"\"GameCode\":\"SF\"," +
		"\"gameName\":\"Shining Force\"," +
		"\"defineSymbol\":\"IS_SHINING_FORCE;NOT_SUPPORT_LEADERBOARD;USE_BUNDLE\"," +
		"\"keyStoreName\":\"shiningforce.keystore\"," +
		"\"keyStorePW\":\"YOUR_KEYSTORE_PASSWORD\"," +
		"\"keyAliasName\":\"caldeza-genesis-altered-beast\"," +
		"\"keyAliasPW\":\"YOUR_KEY_ALIAS_PASSWORD\"," +
		"\"selectedRomName\":\"ShiningForce_USA.SGD.fixed,SHINING2_U.68K,ShiningAndTheDarkness_UE.SGD.fixed\"," +
		"\"selectedRomLanguages\":\"EN,EN,EN\"," +
		"\"RomAlias\":\"Shining Force,Shining Force II,Shining in the Darkness\"," +
		"\"coverWidth\":\"164,146,146,236\"," +
		"\"gameKey\":\"YOUR_GAME_KEY\"," +
		"\"hiscoreAddress\":\"0\"," +
		"\"hiscoreDecimal\":\"0\"," +
		"\"hiscoreIsShort\":\"0\"," +
		"\"dynamicStartButton\":\"1\"," +
		"\"gameModeAddress\":\"0\"," +
		"\"actionModeList\":\"0\"," +
		"" +
		"\"android_BundleID\":\"com.dorbetor.mega\"," +
		"\"android_NoAds\":\"SF1:phoenix_shiningforce_removeads,SF2:phoenix_shiningforce2_removeads,SD:phoenix_shininginthedarkness_removeads,All:phoenix_shiningbundle_removeads\"," +
		"\"android_Subscription\":\"\"," +
		"\"android_PublicKey\":\"YOUR_GOOGLE_PLAY_PUBLIC_KEY\"," +
		"\"android_WebClientID\":\"YOUR_WEB_CLIENT_ID.apps.googleusercontent.com\"," +
		"\"android_AppID\":\"YOUR_PLAY_GAMES_APP_ID\"," +
		"\"android_LeaderboardID\":\"YOUR_LEADERBOARD_ID\"," +
		"" +
		"\"android_AdMod_AppID\":\"ca-app-pub-YOUR_PUBLISHER_ID~YOUR_ADMOB_APP_ID\"," +
		"" +
		"\"android_AdMod_AppID_COPPA\":\"ca-app-pub-YOUR_PUBLISHER_ID~YOUR_ADMOB_APP_ID_COPPA\"," +
		"" +
		"\"iOS_BundleID\":\"com.dorbetor.mega\"," +
		"\"iOS_AppId\":\"YOUR_IOS_APP_ID\"," +
		"\"iOS_LeaderboardName\":\"shiningforce_highscores\"," +
		"\"iOS_NoAds\":\"SF1:phoenix_shiningforce_removeads,SF2:phoenix_shiningforce2_removeads,SD:phoenix_shininginthedarkness_removeads,All:phoenix_shiningbundle_removeads\"," +
		"\"iOS_Subscription\":\"N/A\"," +
		"\"android_Noah_App_ID\":\"N/A\"," +
		"\"android_Noah_SecretKey\":\"N/A\"," +
		"\"android_Noah_ActionID\":\"N/A\"," +
		"\"iOS_Noah_App_ID\":\"N/A\"," +
		"\"iOS_Noah_SecretKey\":\"N/A\"," +
		"\"iOS_Noah_ActionID\":\"N/A\"," +
		"\"android_tapdaq_applicationId\":\"N/A\"," +
		"\"android_tapdaq_clientKey\":\"N/A\"," +
		"\"iOS_tapdaq_applicationId\":\"N/A\"," +
		"\"iOS_tapdaq_clientKey\":\"N/A\"," +
		"\"local_notification_1\":\"1-h-20:01:00\"," +
		"\"local_notification_2\":\"2-d-20:04:00\"," +
		"\"local_notification_3\":\"3-d-20:06:00\"," +
		"\"local_notification_4\":\"9-d-20:09:00\"," +
		"\"local_notification_5\":\"18-d-20:11:00\"," +
		"\"local_notification_6\":\"26-d-20:14:00\"," +
		"\"local_notification_7\":\"40-d-20:15:00\"," +
		"\"FacebookAppID\":\"YOUR_FACEBOOK_APP_ID\"," +
		"\"FacebookAppLinkURL\":\"https://fb.me/YOUR_APP_LINK_ID\"," +
		"\"FacebookAppImageURL\":\"https://cloudsave.example/PhoenixStandalone/Image/SEF_1200x628_Fb_Invite_AlteredBeast.jpg\"," +
		"" +
		"\"iOS_Banner\":\"YOUR_IOS_BANNER_ID_1,YOUR_IOS_BANNER_ID_2\"," +
		"\"iOS_Banner_COPPA\":\"YOUR_IOS_BANNER_COPPA_ID_1,YOUR_IOS_BANNER_COPPA_ID_2\"," +
		"\"iOS_Fullscreen\":\"YOUR_IOS_FULLSCREEN_ID\"," +
		"\"iOS_Fullscreen_COPPA\":\"YOUR_IOS_FULLSCREEN_COPPA_ID\"," +
		"\"iOS_RewardVideo\":\"YOUR_IOS_REWARD_VIDEO_ID\"," +
		"\"iOS_RewardVideo_COPPA\":\"YOUR_IOS_REWARD_VIDEO_COPPA_ID\"," +
		"\"iOS_NativeAd_Phone\":\"YOUR_IOS_NATIVE_PHONE_ID_1,YOUR_IOS_NATIVE_PHONE_ID_2\"," +
		"\"iOS_NativeAd_Tablet\":\"YOUR_IOS_NATIVE_TABLET_ID_1,YOUR_IOS_NATIVE_TABLET_ID_2\"," +
		"\"iOS_Fyber_App_Id\":\"YOUR_IOS_FYBER_APP_ID\"," +
		"\"iOS_Fyber_Security_Token\":\"YOUR_IOS_FYBER_SECURITY_TOKEN\"," +
		"\"iOS_XPromo\":\"YOUR_IOS_XPROMO_ID\"," +
		"\"iOS_XPromo_COPPA\":\"YOUR_IOS_XPROMO_COPPA_ID\"," +
		"" +
		"\"Android_Banner\":\"YOUR_ANDROID_BANNER_ID_1,YOUR_ANDROID_BANNER_ID_2\"," +
		"\"Android_Banner_COPPA\":\"YOUR_ANDROID_BANNER_COPPA_ID_1,YOUR_ANDROID_BANNER_COPPA_ID_2\"," +
		"\"Android_Fullscreen\":\"YOUR_ANDROID_FULLSCREEN_ID\"," +
		"\"Android_Fullscreen_COPPA\":\"YOUR_ANDROID_FULLSCREEN_COPPA_ID\"," +
		"\"Android_RewardVideo\":\"YOUR_ANDROID_REWARD_VIDEO_ID\"," +
		"\"Android_RewardVideo_COPPA\":\"YOUR_ANDROID_REWARD_VIDEO_COPPA_ID\"," +
		"\"Android_NativeAd_Phone\":\"YOUR_ANDROID_NATIVE_PHONE_ID_1,YOUR_ANDROID_NATIVE_PHONE_ID_2\"," +
		"\"Android_NativeAd_Tablet\":\"YOUR_ANDROID_NATIVE_TABLET_ID_1,YOUR_ANDROID_NATIVE_TABLET_ID_2\"," +
		"\"Android_Fyber_App_Id\":\"YOUR_ANDROID_FYBER_APP_ID\"," +
		"\"Android_Fyber_Security_Token\":\"YOUR_ANDROID_FYBER_SECURITY_TOKEN\"," +
		"\"Android_XPromo\":\"YOUR_ANDROID_XPROMO_ID\"," +
		"\"Android_XPromo_COPPA\":\"YOUR_ANDROID_XPROMO_COPPA_ID\"," +
		"" +
		"\"XPromo_Router\":\"shiningforce_router\"," +
		"\"XPromo_MetadataURL\":\"https://xpromo.example/promo/shiningforce_router.json\"," +
		"\"scheduled_notification\":\"\"," +
		"" +
		"" +
		"\"iOS_Provisioning\":\"YOUR_IOS_PROVISIONING_PROFILE\"," +
		"\"iOS_StickerPath\":\"/Stickers/ShiningForce\"," +
		"\"iOS_TeamID\":\"YOUR_IOS_TEAM_ID\"," +
		"\"iOS_StickerProfile\":\"YOUR_IOS_STICKER_PROFILE\"," +
		"\"iOS_StickerBundleIdentifier\":\"com.dorbetor.mega.stickers\"" +
		"}";

}
