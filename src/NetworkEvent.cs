/// <summary>
/// One-shot socket event that ConnectionManager leaves for the main thread. MultiplayerManager
/// turns it into a MultiEvent and resets it to NONE each frame.
/// </summary>
public enum NetworkEvent
{
    NONE,
    CONNECTING,
    CONNECTED,
    CONNECTION_FAILED,
    CONNECTION_LOST
}
