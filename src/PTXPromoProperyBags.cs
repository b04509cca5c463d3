/*
 * Plain data holders filled in by the metadata parser: a launch-button config naming the ad to
 * show first, a texture's URL and pixel size, and an ad that pairs icon and full-screen textures
 * with a store link.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PTXPromoIconConfig
{
    public PTXPromoIconConfig()
    {
        this.FirstAd = string.Empty;
    }

    public string FirstAd
    {
        get;
        set;
    }
}

public class PTXPromoTexture
{
    public PTXPromoTexture(string url, Vector2 resolution)
    {
        this.URL = url;
        this.Resolution = resolution;
        // The file name is the URL's hash code in hexadecimal, so a hash of 255 gives "FF" and a
        // hash of -1 gives "FFFFFFFF"; a null url throws here.
        this.LocalFileName = string.Format("{0:X}", url.GetHashCode());
    }

    public string URL
    {
        get;
        private set;
    }

    public Vector2 Resolution
    {
        get;
        private set;
    }

    public string LocalFileName
    {
        get;
        private set;
    }
}

public class PTXPromoAd
{
    public PTXPromoAd(string name, PTXPromoTexture icon, PTXPromoTexture fsview, string url)
    {
        this.Name = name;
        this.IconTexture = icon;
        this.FullScreenTexture = fsview;
        this.StoreURL = url;
    }

    public string Name
    {
        get;
        private set;
    }

    public PTXPromoTexture IconTexture
    {
        get;
        private set;
    }

    public PTXPromoTexture FullScreenTexture
    {
        get;
        private set;
    }

    public string StoreURL
    {
        get;
        private set;
    }
}
