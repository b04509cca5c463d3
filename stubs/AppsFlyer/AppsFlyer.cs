// Stand-in for the AppsFlyer Unity plugin (global AppsFlyer, AppsFlyerTrackerCallbacks): records what it is given, sends nothing.
using System.Collections.Generic;
using StandIn;
using UnityEngine;

public static class AppsFlyer
{
    public static void setIsDebug(bool debug) { SdkRecorder.Line("appsflyer debug " + debug); }

    public static void init(string devKey) { SdkRecorder.Line("appsflyer init " + devKey); }

    public static void setAppID(string appId) { SdkRecorder.Line("appsflyer app_id " + appId); }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        SdkRecorder.Line("appsflyer event " + eventName + " " + Values(eventValues));
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
    {
        SdkRecorder.Line("appsflyer validate_receipt price=" + price + " currency=" + currency + " purchase=" + purchaseData);
    }

    static string Values(Dictionary<string, string> d)
    {
        return d == null ? "{}" : MiniJSON.Json.Serialize(d);
    }
}

/// <summary>Receives the plugin's replies; this stand-in sends none.</summary>
public class AppsFlyerTrackerCallbacks : MonoBehaviour { }
