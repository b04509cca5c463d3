/// <summary>
/// Handles the messages of one socket message group (see MessageGroup). MultiplayerManager hands
/// each received message to the handler of its group.
/// </summary>
public abstract class MessageGroupHandler
{
    protected MessageGroupHandler()
    {
    }

    /// <summary>
    /// Handles one message. buffer is the decoded payload, or null for a message without one.
    /// </summary>
    public abstract void procMessage(int cmd, byte[] buffer);
}
