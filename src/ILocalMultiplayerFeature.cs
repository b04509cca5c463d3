/// <summary>
/// An emulator that links two devices on the local network.
/// </summary>
public interface ILocalMultiplayerFeature
{
    /// <summary>Tells the other device this one is leaving.</summary>
    void SendQuitMessage();

    /// <summary>Connects the client device to the host again.</summary>
    void ClientReconnect();
}
