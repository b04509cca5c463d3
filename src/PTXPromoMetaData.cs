/// <summary>
/// Holds parsed promo settings: the system switch, launch-button config, play-button text and ads;
/// allAds stays null until assigned.
/// </summary>
public class PTXPromoMetaData
{
    public PTXPromoIconConfig launchButtonMeta;
    public PTXPromoAd[] allAds;

    public PTXPromoMetaData()
    {
        this.IsSystemEnabled = false;
        this.launchButtonMeta = new PTXPromoIconConfig();
        this.allAds = null;
    }

    public bool IsSystemEnabled
    {
        get;
        set;
    }

    public string PressToPlayString
    {
        get;
        set;
    }
}
