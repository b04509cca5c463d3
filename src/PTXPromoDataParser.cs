using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// The class responsible for handling building meta data from serialized data blab.
/// Please note - this class has no understanding of MonoBehaviours. It is up to the caller class to understand how to dispatch events etc.
/// </summary>
public static class PTXPromoDataParser
{
	private const string LOG_TAG = "GRID";

	private static object FindProperty(Dictionary<string, object> dic, string propertyName)
	{
		string platformPropertyName = propertyName;

#if UNITY_ANDROID
		platformPropertyName += "-android";
#elif UNITY_IPHONE
		platformPropertyName += "-iphone";
#endif

		object ptyVal = null;
		dic.TryGetValue(platformPropertyName, out ptyVal);

		if (ptyVal == null)
		{
			dic.TryGetValue(propertyName, out ptyVal);
		}

		return ptyVal;
	}
	
	private static bool GetPropertyAsBool(Dictionary<string, object> dic, string propertyName, bool defaultValue)
	{
		object ptyVal = FindProperty(dic, propertyName);
		if (ptyVal == null)
		{
			return defaultValue;
		}

		int ipty = System.Convert.ToInt32(ptyVal.ToString());
		return ipty != 0;
	}

	private static int GetPropertyAsInt(Dictionary<string, object> dic, string propertyName, int defaultValue)
	{
		object ptyVal = FindProperty(dic, propertyName);
		if (ptyVal == null)
		{
			return defaultValue;
		}
		return System.Convert.ToInt32(ptyVal.ToString());
	}

	private static string GetPropertyAsString(Dictionary<string, object> dic, string propertyName)
	{
		object ptyVal = FindProperty(dic, propertyName);
		if (ptyVal == null)
		{
			return null;
		}
		return ptyVal.ToString();
	}

	private static List<object> GetPropertyAsObjList(Dictionary<string, object> dic, string propertyName)
	{
		object ptyVal = FindProperty(dic, propertyName);
		if (ptyVal == null)
		{
			return null;
		}
		return ptyVal as List<object>;
	}

	private static Dictionary<string, object> GetPropertyAsDic(Dictionary<string, object> dic, string propertyName)
	{
		object ptyVal = FindProperty(dic, propertyName);
		if (ptyVal == null)
		{
			return null;
		}
		return ptyVal as Dictionary<string, object>;
	}

	public static PTXPromoMetaData ParseMetadata(string downloadedMetadata)
	{
		Dictionary<string, object> baseNode = null;
		baseNode = PTXPMiniJSON.Json.Deserialize(downloadedMetadata) as Dictionary<string, object>;

        if (baseNode == null)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : Invalid JSON");
            return null;
        }

        Dictionary<string, object> vRouter = GetPropertyAsDic(baseNode, PTXPromo.Config.RouterPropertyName);
        if (vRouter == null)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : missing " + PTXPromo.Config.RouterPropertyName);
            return null;
        }

        string metaRootName = ParseVersionRouter(vRouter);

        if (string.IsNullOrEmpty(metaRootName))
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : missing metaRoot specified from " + PTXPromo.Config.RouterPropertyName);
            return null;
        }

        Dictionary<string, object> metaRoot = GetPropertyAsDic(baseNode, vRouter[metaRootName].ToString());
        if (metaRoot == null)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : missing metaRoot: " + metaRootName);
            return null;
        }

        PTXPromoMetaData rootPromoMetaData = new PTXPromoMetaData();
        rootPromoMetaData.IsSystemEnabled = GetPropertyAsBool(metaRoot, "SystemEnabled", false);
        rootPromoMetaData.launchButtonMeta.FirstAd = GetPropertyAsString(metaRoot, "FirstAd");
        rootPromoMetaData.PressToPlayString = FindPressToPlayString(baseNode, PTXPromo.Config.LanguageId);

        List<object> ads = GetPropertyAsObjList(metaRoot, "Ads");
        if (ads == null)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : missing Ads array in metaRoot " + metaRootName);
            return null;
        }

        List<PTXPromoAd> parsedAds = new List<PTXPromoAd>();
        foreach (object ad in ads)
        {
            string adName = ad.ToString();
            Dictionary<string, object> adData = GetPropertyAsDic(baseNode, adName);
            if (adData == null)
            {
                PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : missing ad " + adName + " in metaRoot " + metaRootName);
                continue;
            }

            PTXPromoAd parsedAd = ParseAdData(adName, adData);
            if (parsedAd != null)
            {
                parsedAds.Add(parsedAd);
            }
        }

        rootPromoMetaData.allAds = parsedAds.ToArray();
        return rootPromoMetaData;
	}

    private static string ParseVersionRouter(Dictionary<string, object> vRouter)
    {
        List<string> vRouterKeys = new List<string>(vRouter.Keys);
        string bestSelection = null;
        Version bestSelectionVersion = null;

        foreach (string vKey in vRouterKeys)
        {
            Version vKeyVersion = new Version(vKey);
            int compareResult = vKeyVersion.CompareTo(PTXPromo.Config.AppVersion);
            if (compareResult == 0)
            {
                bestSelection = vKey;
                break;
            }
            if (compareResult < 0)
            {
                if (bestSelectionVersion == null)
                {
                    bestSelection = vKey;
                    bestSelectionVersion = vKeyVersion;
                }
                else
                {
                    if(vKeyVersion.CompareTo(bestSelectionVersion) > 0)
                    {
                        bestSelection = vKey;
                        bestSelectionVersion = vKeyVersion;
                    }
                }
            }
        }

        PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser.ParseVersionRouter decided on: " + bestSelection + " which equates to : " + (bestSelection != null ? vRouter[bestSelection] : null));

        return bestSelection;
    }

    private static PTXPromoAd ParseAdData(string adName, Dictionary<string, object> adData)
    {
        bool isEnabled = GetPropertyAsBool(adData, "enabled", false);
        if(!isEnabled)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : ad not enabled: " + adName);
            return null;
        }

        string url = GetPropertyAsString(adData, "storelink");
        if(string.IsNullOrEmpty(url))
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : missing storelink property in ad " + adName);
            return null;
        }

        Dictionary<string, object> iconData = GetPropertyAsDic(adData, "iconimage");
        if(iconData == null)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : missing iconimage in ad " + adName);
            return null;
        }

        PTXPromoTexture icon = ParseTexture(iconData);
        if(icon == null)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : no iconimage found in ad " + adName);
            return null;
        }

        List<object> mainImageList = GetPropertyAsObjList(adData, "mainimages");
        if(mainImageList == null)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : missing mainimages in ad " + adName);
            return null;
        }
        
        if(mainImageList.Count == 0)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : no mainimages found in ad " + adName);
            return null;
        }

        PTXPromoTexture mainImage = ParseMainImage(mainImageList);
        if(mainImage == null)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : no mainimages found in ad " + adName);
            return null;
        }

        return new PTXPromoAd(adName, icon, mainImage, url);
    }

    private static PTXPromoTexture ParseTexture(Dictionary<string, object> texData)
    {
        int width = GetPropertyAsInt(texData, "width", 0);
        int height = GetPropertyAsInt(texData, "height", 0);
        if(width == 0 || height == 0)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : ad is missing width and height information");
            return null;
        }

        string texURL = GetPropertyAsString(texData, "url");
        if(string.IsNullOrEmpty(texURL))
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : ad is missing url");
            return null;
        }

        return new PTXPromoTexture(texURL, new Vector2(width, height));
    }

    private static PTXPromoTexture ParseMainImage(List<object> mainImages)
    {
        //we want the closest match for resolution
        float deviceWidth = Screen.width;
        float deviceHeight = Screen.height;
        float deviceAspect = (float)Math.Round(deviceHeight / deviceWidth, 2);

        PTXPromoTexture lastUsedClosestMatch = null;

        float lastClosestHeight = 0.0f;
        float lastClosestAspect = 0.0f;

        foreach (object imageData in mainImages)
        {
            PTXPromoTexture testTex = ParseTexture(imageData as Dictionary<string, object>);
            if (testTex == null)
            {
                continue;
            }
            float testWidth = testTex.Resolution.x;
            float testHeight = testTex.Resolution.y;
            float testAspect = (float)Math.Round(testHeight/testWidth, 2);


            if (testAspect == deviceAspect && testWidth == deviceWidth && testHeight == deviceHeight)
            {
                return testTex;
            }

            bool isAspectCloser = Mathf.Abs(deviceAspect - testAspect) < Mathf.Abs(deviceAspect - lastClosestAspect);
            bool isHeightCloser = Mathf.Abs(deviceHeight - testHeight) < Mathf.Abs(deviceHeight - lastClosestHeight);

            bool thisImageIsBetterMatch = lastUsedClosestMatch == null || isAspectCloser || testAspect == lastClosestAspect && isHeightCloser;
            if (thisImageIsBetterMatch)
            {
                lastClosestHeight = testHeight;
                lastClosestAspect = testAspect;
                lastUsedClosestMatch = testTex;
            }
        }

        return lastUsedClosestMatch;
    }

    private static string FindPressToPlayString(Dictionary<string, object> metaData, string languageID)
    {
        Dictionary<string, object> strings =  GetPropertyAsDic(metaData, "PressToPlayString");
        if (strings == null)
        {
            PhoenixDebug.Log(LOG_TAG, "PTXPromoDataParser : missing PressToPlayString localised strings");
            return null;
        }

        string matchingString = GetPropertyAsString(strings, languageID);
        if (string.IsNullOrEmpty(matchingString))
        {
            matchingString = GetPropertyAsString(strings, "default");
        }

        return matchingString;
    }
}
