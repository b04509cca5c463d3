/// <summary>
/// Multiplayer events fired by MultiplayerManager to the listener registered for each one. Socket
/// state changes come first, then login, room status and the in-game events.
/// </summary>
public enum MultiEvent
{
    CONNECTING,
    CONNECTION_SUCCESS,
    CONNECTION_FAILED,
    CONNECTION_LOST,
    LOGIN_SUCCESS,
    LOGIN_FAILED,
    STATUS_CHANGED,
    PLAYER_PAUSED,
    PLAYER_RESUMED,
    PLAYER_JOIN,
    PLAYER_LEAVE,
    INGAME_READY
}
