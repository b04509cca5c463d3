/// <summary>
/// The account role the game's server reports as PhoenixSDK.UserRole; the values are the server's
/// role ids. SUBSCRIBE_ALL_APP_USER has no ads in any of the games.
/// </summary>
public enum PLAYER_ROLE
{
    NORMAL_USER = 0,
    PREMIUM_USER = 1,
    SUBSCRIBE_ALL_APP_USER = 2
}
