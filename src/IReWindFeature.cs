/// <summary>
/// An emulator that keeps the last seconds of play and can play them back and restore them.
/// </summary>
public interface IReWindFeature
{
    /// <summary>Keeps a rewind buffer of the given length in seconds.</summary>
    void SetupGameReWind(int seconds);

    /// <summary>Draws the next frame of the rewind playback; false once the buffer is played.</summary>
    bool RenderFrameRewindBuffer();

    /// <summary>Restores the state the playback ended on.</summary>
    void LoadGameReWindState();
}
