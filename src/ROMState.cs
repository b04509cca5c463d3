/// <summary>
/// Points in a game at which AdsROMStateController offers an interstitial.
/// </summary>
public enum ROMState
{
    GAME_START,
    LEVEL_ENDED,
    GAME_OVER
}
