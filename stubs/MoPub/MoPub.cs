// Stand-in for the MoPub ads plugin (global MoPubBase, MoPubAndroid, MoPubManager): ads load and "show" in game time, in the SDK's event order; nothing is drawn.
using System;
using System.Collections.Generic;
using StandIn;

public class MoPubBase
{
    public enum AdPosition { TopCenter, BottomCenter }

    public class SdkConfiguration
    {
        public string AdUnitId;
        public MediationSetting[] MediationSettings;
    }

    public class MediationSetting : Dictionary<string, object>
    {
        public class AdMob : MediationSetting { }
    }
}

/// <summary>The SDK's replies, raised in later frames.</summary>
public static class MoPubManager
{
    public static event Action<string> OnSdkInitializedEvent;
    public static event Action<string, float> OnAdLoadedEvent;
    public static event Action<string, string> OnAdFailedEvent;
    public static event Action<string> OnAdClickedEvent;
    public static event Action<string> OnInterstitialLoadedEvent;
    public static event Action<string, string> OnInterstitialFailedEvent;
    public static event Action<string> OnInterstitialDismissedEvent;
    public static event Action<string> OnRewardedVideoLoadedEvent;
    public static event Action<string, string> OnRewardedVideoFailedEvent;
    public static event Action<string> OnRewardedVideoShownEvent;
    public static event Action<string> OnRewardedVideoClickedEvent;
    public static event Action<string, string> OnRewardedVideoFailedToPlayEvent;
    public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
    public static event Action<string> OnRewardedVideoClosedEvent;

    internal static void SdkInitialized(string u) { OnSdkInitializedEvent?.Invoke(u); }
    internal static void AdLoaded(string u, float h) { OnAdLoadedEvent?.Invoke(u, h); }
    internal static void AdFailed(string u, string e) { OnAdFailedEvent?.Invoke(u, e); }
    internal static void InterstitialLoaded(string u) { OnInterstitialLoadedEvent?.Invoke(u); }
    internal static void InterstitialFailed(string u, string e) { OnInterstitialFailedEvent?.Invoke(u, e); }
    internal static void InterstitialDismissed(string u) { OnInterstitialDismissedEvent?.Invoke(u); }
    internal static void RewardedLoaded(string u) { OnRewardedVideoLoadedEvent?.Invoke(u); }
    internal static void RewardedFailed(string u, string e) { OnRewardedVideoFailedEvent?.Invoke(u, e); }
    internal static void RewardedShown(string u) { OnRewardedVideoShownEvent?.Invoke(u); }
    internal static void RewardedFailedToPlay(string u, string e) { OnRewardedVideoFailedToPlayEvent?.Invoke(u, e); }
    internal static void RewardedReward(string u, string label, float amount) { OnRewardedVideoReceivedRewardEvent?.Invoke(u, label, amount); }
    internal static void RewardedClosed(string u) { OnRewardedVideoClosedEvent?.Invoke(u); }
}

public class MoPubAndroid : MoPubBase
{
    /// <summary>Game seconds a full-screen ad stays up before it is dismissed (setting "adShowSeconds", 1 by default).</summary>
    static float AdShowSeconds { get { return Settings.GetInt("adShowSeconds", 1); } }
    const float BannerHeight = 50f;
    const string NoConnection = "NO_CONNECTION";

    static bool initStarted;
    static readonly HashSet<string> banners = new HashSet<string>();
    static readonly HashSet<string> interstitialsReady = new HashSet<string>();
    static readonly HashSet<string> rewardedReady = new HashSet<string>();

    public static bool IsSdkInitialized { get; private set; }

    static bool Online { get { return Settings.GetBool("online", true); } }

    public static class PartnerApi
    {
        /// <summary>
        /// Granting or revoking consent only writes a line here, and nothing reads it later; the
        /// real partner API changes the consent status the SDK sends with its ad requests.
        /// </summary>
        public static void GrantConsent() { SdkRecorder.Line("ads consent granted"); }
        public static void RevokeConsent() { SdkRecorder.Line("ads consent revoked"); }
    }

    /// <summary>
    /// This only writes a line here, and no later call checks it; the real call marks GDPR as
    /// applying for the session.
    /// </summary>
    public static void ForceGdprApplicable() { SdkRecorder.Line("ads gdpr applicable"); }

    public static void InitializeSdk(string anyAdUnitId)
    {
        InitializeSdk(new SdkConfiguration { AdUnitId = anyAdUnitId });
    }

    public static void InitializeSdk(SdkConfiguration config)
    {
        if (initStarted) return;
        initStarted = true;
        string mediation = "";
        foreach (MediationSetting m in config.MediationSettings ?? new MediationSetting[0])
            foreach (KeyValuePair<string, object> kv in m) mediation += " " + m.GetType().Name + "." + kv.Key + "=" + kv.Value;
        SdkRecorder.Line("ads init " + config.AdUnitId + mediation);
        SdkFrames.Next(() => { IsSdkInitialized = true; MoPubManager.SdkInitialized(config.AdUnitId); });
    }

    /// <summary>
    /// All three are empty here; in the real plugin they create the per-unit plugin objects that
    /// the later banner, interstitial and rewarded calls go through.
    /// </summary>
    public static void LoadBannerPluginsForAdUnits(string[] adUnitIds) { }
    public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds) { }
    public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds) { }

    /// <summary>Loads in a later frame; a request before the SDK starts, or offline, fails.</summary>
    static void Load(string adUnitId, Action loaded, Action<string> failed)
    {
        SdkFrames.Next(() =>
        {
            if (!initStarted) failed("SDK not initialized");
            else if (!Online) failed(NoConnection);
            else loaded();
        });
    }

    public static void CreateBanner(string adUnitId, AdPosition position)
    {
        banners.Add(adUnitId);
        SdkRecorder.Line("ads banner create " + adUnitId + " " + position);
        Load(adUnitId, () => { if (banners.Contains(adUnitId)) MoPubManager.AdLoaded(adUnitId, BannerHeight); }, e => MoPubManager.AdFailed(adUnitId, e));
    }

    public static void ShowBanner(string adUnitId, bool shouldShow)
    {
        if (banners.Contains(adUnitId)) SdkRecorder.Line("ads banner " + (shouldShow ? "show " : "hide ") + adUnitId);
    }

    /// <summary>
    /// The keywords are ignored here; the real plugin passes them to the ad request for targeting.
    /// </summary>
    public static void RefreshBanner(string adUnitId, string keywords)
    {
        if (!banners.Contains(adUnitId)) return;
        Load(adUnitId, () => { if (banners.Contains(adUnitId)) MoPubManager.AdLoaded(adUnitId, BannerHeight); }, e => MoPubManager.AdFailed(adUnitId, e));
    }

    public static void DestroyBanner(string adUnitId)
    {
        if (banners.Remove(adUnitId)) SdkRecorder.Line("ads banner destroy " + adUnitId);
    }

    public static void RequestInterstitialAd(string adUnitId)
    {
        Load(adUnitId, () => { interstitialsReady.Add(adUnitId); MoPubManager.InterstitialLoaded(adUnitId); }, e => MoPubManager.InterstitialFailed(adUnitId, e));
    }

    /// <summary>Shows a loaded interstitial, which the player closes after AdShowSeconds; without one nothing happens.</summary>
    public static void ShowInterstitialAd(string adUnitId)
    {
        if (!interstitialsReady.Remove(adUnitId))
        {
            Console.Error.WriteLine("[sdk] interstitial " + adUnitId + " is not loaded");
            return;
        }
        SdkRecorder.Line("ads interstitial show " + adUnitId);
        SdkFrames.After(AdShowSeconds, () => MoPubManager.InterstitialDismissed(adUnitId));
    }

    public static void RequestRewardedVideo(string adUnitId)
    {
        Load(adUnitId, () => { rewardedReady.Add(adUnitId); MoPubManager.RewardedLoaded(adUnitId); }, e => MoPubManager.RewardedFailed(adUnitId, e));
    }

    public static bool HasRewardedVideo(string adUnitId) { return rewardedReady.Contains(adUnitId); }

    /// <summary>Shown in the next frame; watched to the end after AdShowSeconds: reward, then closed.</summary>
    public static void ShowRewardedVideo(string adUnitId)
    {
        if (!rewardedReady.Remove(adUnitId))
        {
            SdkFrames.Next(() => MoPubManager.RewardedFailedToPlay(adUnitId, "No rewarded video is loaded"));
            return;
        }
        SdkRecorder.Line("ads rewarded show " + adUnitId);
        SdkFrames.Next(() => MoPubManager.RewardedShown(adUnitId));
        SdkFrames.After(AdShowSeconds, () =>
        {
            SdkRecorder.Line("ads rewarded reward " + adUnitId);
            // The label and amount are fixed here; the real SDK reports the reward set up for the
            // ad unit.
            MoPubManager.RewardedReward(adUnitId, "reward", 1f);
            MoPubManager.RewardedClosed(adUnitId);
        });
    }
}
