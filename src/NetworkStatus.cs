/// <summary>
/// State of the multiplayer socket held by ConnectionManager.
/// </summary>
public enum NetworkStatus
{
    DISCONNECTED,
    CONNECTING,
    CONNECTED
}
