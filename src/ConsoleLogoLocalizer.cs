/*
 * Chooses which logo image the sibling MyImageLoader shows by matching the account's country
 * against the Inspector-set region list. It falls back to a fixed texture path when nothing
 * matches, then makes the loader reload.
 */
using System;
using UnityEngine;

public class ConsoleLogoLocalizer : MonoBehaviour {

    [Serializable]
    public class Region {
        public string countryCode;
        public string dataPath;
    }
    public Region[] region;
	// Use this for initialization
	void Awake () {
        string myCountry = AccountManager.Instance.Country;
        bool match = false;
        for(int i = 0; i < region.Length; i++) {
            // The match ignores case on both sides, so "US" and "us" are equal. The first matching
            // entry wins and the loop stops there.
            if(region[i].countryCode.ToLower().ToString().Equals(myCountry.ToLower())) {
                gameObject.GetComponent<MyImageLoader>().m_Path = region[i].dataPath;
                match = true;
                break;
            }
        }
        if (!match) {
            // Default used when the country matches no region entry, including when the region
            // array is empty.
            gameObject.GetComponent<MyImageLoader>().m_Path = "Textures/logo_megadrive";
        }
        // Refresh runs after either branch, so the loader always reloads with whichever path was
        // set.
        gameObject.GetComponent<MyImageLoader>().Refresh();
    }
}
