using UnityEngine;

/// <summary>
/// Turns the emulator's pixel buffer into texture data.
/// </summary>
public interface IVideoOutputHandler
{
    int WIDTH { get; }
    int HEIGHT { get; }
    int[] DATA { get; }
    byte[] BUFFER { get; }

    void Link(int[] buffer, int width, int height);
    void Reset();
    void Resize(int width, int height);
    void SetBuffer(int[] ibuffer, bool filtered);
    void UpdateTexture(Texture2D curTexture);
}
