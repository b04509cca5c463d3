/// <summary>
/// Kind of interstitial AdsROMStateController asks for.
/// </summary>
public enum InterstitialType
{
    Normal,
    Video
}
