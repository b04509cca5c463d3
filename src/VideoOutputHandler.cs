/*
 * Copies an emulator image held as 32-bit pixels into a Unity texture whose sides may be padded up
 * to powers of two. Link adopts an existing pixel array and Resize allocates a new one, and both
 * size the byte staging buffer. UpdateTexture then copies each image row into that buffer and
 * uploads it.
 */
using UnityEngine;

public class VideoOutputHandler : IVideoOutputHandler
{
    public const int TEXTURE_PIXEL_SIZE = 4;

    //Private
    private int         _WIDTH;
    private int         _HEIGHT;
    private int[]       _IMG;
    private byte[]      _BUFFER;

    public int WIDTH
    {
        get
        {
            return _WIDTH;
        }
    }

    public int HEIGHT
    {
        get
        {
            return _HEIGHT;
        }
    }

    public int[] DATA
    {
        get
        {
            return _IMG;
        }
    }

    public byte[] BUFFER
    {
        get
        {
            return _BUFFER;
        }
    }
    
    public void Link(int[] buffer, int width, int height)
    {
        _WIDTH  = width;
        _HEIGHT = height;
        _IMG    = buffer;
        // The staging size uses power-of-two sides: 320x240 becomes 512*256*4 = 524288 bytes,
        // matching a texture padded that way rather than the image itself.
        _BUFFER = new byte[nextPowerOfTwo(width)*TEXTURE_PIXEL_SIZE*nextPowerOfTwo(height)];
    }

    public void Reset ()
    {

    }

    public void Resize (int width, int height)
    {
        _WIDTH  = width;
        _HEIGHT = height;
        _IMG    = new int[_WIDTH*_HEIGHT];
        _BUFFER = new byte[nextPowerOfTwo(width)*TEXTURE_PIXEL_SIZE*nextPowerOfTwo(height)];
    }

    public void SetBuffer(int[] ibuffer, bool filtered)
    {

    }

    public void UpdateTexture (Texture2D curTexture)
    {

        int textureWidth = curTexture.width;
        int textureHeight = curTexture.height;
        // Rows go at the bottom of the texture. For example, textureHeight=256 and HEIGHT=240 start at row 16.
        int bottomPixel = textureHeight-HEIGHT;

        for (int i = 0; i < HEIGHT;++i)
        {
            // BlockCopy offsets count bytes and each int is 4 bytes, so i*WIDTH*4 is where image
            // row i starts. The destination row steps by the texture's full width.
            System.Buffer.BlockCopy(_IMG, i*WIDTH*TEXTURE_PIXEL_SIZE, _BUFFER, (bottomPixel+i)*textureWidth*TEXTURE_PIXEL_SIZE, WIDTH*TEXTURE_PIXEL_SIZE);
        }

        curTexture.LoadRawTextureData(_BUFFER);
        curTexture.Apply();
    }

    int nextPowerOfTwo(int value) {
        if (Mathf.IsPowerOfTwo(value)) return value;
        return Mathf.NextPowerOfTwo(value);
    }
}
