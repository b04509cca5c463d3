/*
 * Maps an entered age onto two feature switches, social networks and ads, kept in PlayerPrefs as 1
 * or 0 so they persist across launches. IsValidAge rejects ages above MAX_AGE and otherwise passes
 * the age to SetUserPolicyByAge, which compares it against the age thresholds. An age of -1 turns
 * both switches on.
 */
using UnityEngine;

public class AgeGatePolicy {

    public static int REQUIRED_AGE = 4;
    public static int MAX_AGE = 200;
    public static int RESTRICTED_AGE = 13;
    public static int ADS_AGE = 13;
    public static int PUSHNOTIFICATIONS_AGE = 13;
    public static int SOCIALNETWORKS_AGE = 13;
    public static int STANDARD_AGE = 13;
    public static int EMAIL_COLLECTION_AGE = 13;

    public static string key_pushnotifications_available = "key_pushnotifications_available";
    public static string key_socialnetworks_available = "key_socialnetworks_available";
    public static string key_ads_available = "key_ads_available";

    public static bool IsSocialNetworksAvailable {
        get {
            // A missing key reads as 0, so social features count as off until a policy has been
            // applied.
            int value = PlayerPrefs.GetInt (key_socialnetworks_available, 0);
            return value > 0;
        }
        set {
            PlayerPrefs.SetInt (key_socialnetworks_available, value ? 1 : 0);
        }
    }

    public static bool IsAdsAvailable {
        get {
            // Unlike the social switch, a missing key defaults to 1, so ads count as available
            // before any age is processed.
            int value = PlayerPrefs.GetInt (key_ads_available, 1);
            return value > 0;
        }
        set {
            PlayerPrefs.SetInt (key_ads_available, value ? 1 : 0);
        }
    }

    void Awake () {
        PUSHNOTIFICATIONS_AGE = RESTRICTED_AGE;
        SOCIALNETWORKS_AGE = RESTRICTED_AGE;
        STANDARD_AGE = RESTRICTED_AGE;
        EMAIL_COLLECTION_AGE = RESTRICTED_AGE;
    }

    public static bool IsValidAge(int age) {
        // Only the upper bound is checked. For example, 250 returns false and leaves the stored
        // switches as they were, while 12 passes and turns both switches off.
        if(age > MAX_AGE) return false;

        SetUserPolicyByAge(age);

        return true;
    }

    public static void SetUserPolicyByAge(int age) {
        PhoenixDebug.Log("AGEGATE", "PROCESSING USER AGE = " + age);

        // An age of -1 turns both features on whatever the thresholds are, and returns before the
        // logging below.
        if(age == -1) {
            IsSocialNetworksAvailable = true;
            IsAdsAvailable = true;
            return;
        }

        // The comparison includes the threshold, so with the value 13 an age of exactly 13
        // qualifies and 12 does not.
        if(age >= SOCIALNETWORKS_AGE) {
            IsSocialNetworksAvailable = true;
        } else {
            IsSocialNetworksAvailable = false;
        }

        PhoenixDebug.Log("AGEGATE", "SOCIAL NETWORK: " + IsSocialNetworksAvailable);

        if(age >= ADS_AGE) {
            IsAdsAvailable = true;
        } else {
            IsAdsAvailable = false;
        }

        PhoenixDebug.Log("AGEGATE", "ADS: " + IsAdsAvailable);
    }
}
