/*
 * Adapts the native jEnesisDX library to the Emulator base class, and most overrides forward
 * straight to one imported function. Init must run first: it starts the native side and allocates
 * the shared _BUFFER and the 320x240 RGB24 texture. Render and RenderFrameRewindBuffer both fill
 * that buffer and texture. Frames flow from native code into _BUFFER and then into curTexture, and
 * GetFrameBuffer hands out that same array. Save states pass through fixed 140620-byte arrays and
 * can be LZ4-packed, while the rewind and six-button members serve the extra interfaces the class
 * implements.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class DorbetorGenesis : Emulator, ISixButtonControll, IReWindFeature
{
    /// <summary>
    /// Bytes per pixel in _BUFFER, matching the RGB24 format chosen in Init, which stores three
    /// bytes per pixel.
    /// </summary>
    public const int TEXTURE_PIXEL_SIZE = 3;
    public const int EMULATOR_WIDTH     = 320;
    public const int EMULATOR_HEIGHT    = 240;
    /// <summary>
    /// Size in bytes of a raw native state. GetStateJenesis and SetStateJenesis receive only the
    /// array and no length, so every state buffer is sized from this value and must hold a whole
    /// state.
    /// </summary>
    public const int JENESIS_STATE_SIZE = 140620;

    //---------- IMPORT ----------
    [DllImport("jEnesisDX")]
    static extern void  EnableSixButtonControllJenesis(bool enable);

    [DllImport("jEnesisDX")]
    static extern void  InitJenesis();

    [DllImport("jEnesisDX")]
    static extern bool  StartGameJenesis (byte[] data, int datasize);

    [DllImport("jEnesisDX")]
    static extern void  UpdateJenesis();

    [DllImport("jEnesisDX")]
    static extern void  UpdateInMicroJenesis(int deltatime);

    [DllImport("jEnesisDX")]
    static extern void  UpdateSinglePlayJenesis();

    [DllImport("jEnesisDX")]
    static extern void  GetFrameBufferJenesis (byte[] buffer, int width, int height);

    [DllImport("jEnesisDX")]
    static extern void  GetFirstPixelJenesis (byte[] buffer);

    [DllImport("jEnesisDX")]
    static extern void  UpdateInputJenesis(byte[] player1, byte[] player2);

    [DllImport("jEnesisDX")]
    static extern void  UpdateInputP1Jenesis(byte[] player);

    [DllImport("jEnesisDX")]
    static extern void  UpdateInputP2Jenesis(byte[] player);

    [DllImport("jEnesisDX")]
    static extern void  GetStateJenesis (byte[] state);

    [DllImport("jEnesisDX")]
    static extern void  SetStateJenesis(byte[] state);

    [DllImport("jEnesisDX")]
    static extern bool  SaveGameJenesis(string filepath);

    [DllImport("jEnesisDX")]
    static extern bool  LoadGameJenesis(string filepath, int crc);

    /// <summary>
    /// Returns the number of bytes written into dest, and GetGameState treats zero or less as
    /// failure.
    /// </summary>
    [DllImport("jEnesisDX")]
    static extern int   LZ4Compress (byte[] source, byte[] dest, int sourceSize, int maxDestSize);
    
    [DllImport("jEnesisDX")]
    static extern int   LZ4DeCompress (byte[] source, byte[] dest, int decompressedSize, int maxDecompressedSize);

    [DllImport("jEnesisDX")]
    static extern void  ShutDownJenesis();

    [DllImport("jEnesisDX")]
    static extern void  WriteRomAtJenesis(uint address, byte value);

    [DllImport("jEnesisDX")]
    static extern byte  GetRomAtJenesis(uint address);

    [DllImport("jEnesisDX")]
    static extern byte  GetByteAtJenesis(uint address);

    [DllImport("jEnesisDX")]
    static extern void  WriteByteAtJenesis(uint address, uint value);

    [DllImport("jEnesisDX")]
    static extern int   GetValueAtJenesis(uint address, bool isShort = true, bool isDecimal = true);

    [DllImport("jEnesisDX")]
    static extern void  WriteValueAtJenesis(uint address, uint value, bool isShort = true);

    [DllImport("jEnesisDX")]
    static extern void 	EnableSoundJenesis(bool enable);

    [DllImport("jEnesisDX")]
    static extern void  OnPauseJenesis();

    [DllImport("jEnesisDX")]
    static extern void 	OnResumeJenesis();

    [DllImport("jEnesisDX")]
    static extern void 	OnEnterBackGroundJenesis();

    [DllImport("jEnesisDX")]
    static extern void 	OnEnterForeGroundJenesis();

    [DllImport("jEnesisDX")]
    static extern bool	GetFrameRewindBufferJenesis (byte[] buffer, int width, int height);

    [DllImport("jEnesisDX")]
    static extern void	LoadGameReWindStateJenesis ();

    [DllImport("jEnesisDX")]
    static extern void 	SetupGameReWindStateJenesis (int second);

    [DllImport("jEnesisDX")]
    static extern void  UpdateContext(bool focusStatus);

    //---------- VARIBLE ----------

    private byte[]      _BUFFER;

    //---------- OVERRIDE ----------
    public override void Init()
    {
        InitJenesis();
        //By default texture 2D as 320x240
        _BUFFER = new byte[EMULATOR_WIDTH*EMULATOR_HEIGHT*TEXTURE_PIXEL_SIZE];
        // RGB24 at 3 bytes per pixel means the texture takes exactly 320*240*3 = 230400 bytes,
        // which is the size of _BUFFER allocated just above, so LoadRawTextureData gets a matching
        // array.
        curTexture = new Texture2D(EMULATOR_WIDTH, EMULATOR_HEIGHT, TextureFormat.RGB24, false);
    }

    public override void StartGame (byte[] data, int datasize)
    {
        StartGameJenesis(data, datasize);
    }

    public override void Update ()
    {
        //Update
        UpdateJenesis();
    } 

    public override void UpdateInMicro(int delta)
    {
        UpdateInMicroJenesis(delta);
    }

    public override void Render ()
    {
        // The native side writes the current frame into _BUFFER, and LoadRawTextureData copies it
        // into the texture. Apply then uploads it; without Apply the texture would keep showing
        // the previous frame.
        GetFrameBufferJenesis(_BUFFER, EMULATOR_WIDTH, EMULATOR_HEIGHT);
        curTexture.LoadRawTextureData( _BUFFER);
        curTexture.Apply();
    }

    public override void Destroyed ()
    {
        ShutDownJenesis();
    }
    
    public override void OnPause()
    {
        OnPauseJenesis();
    }
    
    public override void OnResume()
    {
        OnResumeJenesis();
    }

    public override void OnEnterBackGround()
    {
        OnEnterBackGroundJenesis();
    }
    
    public override void OnEnterForeGround()
    {
        OnEnterForeGroundJenesis();
    }

    public override void RegisterDelegate ()
    {
    }

    public override void EnableSound (bool enable)
    {
        EnableSoundJenesis(enable);
    }

    public override void UpdateInput (GameInputController inputController)
    {
        // Player one's keys come from PlayerKeys[0] and player two's from PlayerKeys[1], and both
        // go in one native call. UpdateInputP1 and UpdateInputP2 send a single player's keys
        // instead.
        UpdateInputJenesis(inputController.PlayerKeys[0], inputController.PlayerKeys[1]);
    }

    public override void UpdateInputP1(byte[] key)
    {
        UpdateInputP1Jenesis(key);
    }

    public override void UpdateInputP2(byte[] key)
    {
        UpdateInputP2Jenesis(key);
    }

    public override bool SaveGame (string filePath)
    {
        return SaveGameJenesis(filePath);
    }

    public override void LoadGame (string filePath, int crc)
    {
        LoadGameJenesis(filePath, crc);
    }

    public override byte[] GetGameState (bool compress = false)
    {
        // A fresh array is allocated on each call, so an uncompressed state returned here is never
        // shared with a later call.
        byte[] tempState = new byte[JENESIS_STATE_SIZE];
        GetStateJenesis(tempState);
        if (compress)
        {
            byte[] compbuffer = new byte[JENESIS_STATE_SIZE];
            // The output buffer is only as large as the input. When the native call reports zero
            // or less, the method returns null, so callers asking for compression must handle a
            // null state.
            int compSize = LZ4Compress(tempState, compbuffer, JENESIS_STATE_SIZE, JENESIS_STATE_SIZE);
            if (compSize > 0)
            {
                // Trims the result to compSize bytes; for example, a state that packs to 30000
                // bytes comes back as a 30000-byte array instead of the full 140620.
                byte[] returnBuffer = new byte[compSize];
                System.Buffer.BlockCopy(compbuffer, 0, returnBuffer, 0, compSize);
                return returnBuffer;
            }
            else
            {
                return null;
            }
        }
        else
        {
            return tempState;
        }
    }

    public override void SetGameState (byte[] state, bool decompress = false)
    {
        if (decompress)
        {
            // Decompression always targets a full 140620-byte buffer, and state.Length is passed
            // as the packed input size, so state must hold exactly one packed state as
            // GetGameState(true) returns it.
            byte[] deBuffer = new byte[JENESIS_STATE_SIZE];
            LZ4DeCompress(state, deBuffer, state.Length, JENESIS_STATE_SIZE);
            SetStateJenesis(deBuffer);
        }
        else
        {
            // The array goes to the native side as it is and with no length, so it has to be at
            // least JENESIS_STATE_SIZE bytes long.
            SetStateJenesis(state);
        }
    }

    public override void WriteRomAt(uint address, byte value)
    {
        WriteRomAtJenesis(address, value);
    }

    public override byte GetRomAt(uint address)
    {
        return GetRomAtJenesis(address);
    }

    public override int GetValueAt(uint address, bool isShort = true, bool isDecimal = true)
    {
        //Query for State Game
        return GetValueAtJenesis(address, isShort, isDecimal);
    }

    public override void WriteValueAt(uint address, uint value, bool isShort = true)
    {
        WriteValueAtJenesis(address, value, isShort);
    }

    public override void UpdateSinglePlayer ()
    {
        UpdateSinglePlayJenesis();
    }

    public override int GetByteAt(uint address)
    {
        return GetByteAtJenesis(address);
    }

    public override void WriteByteAt(uint address, uint value)
    {
        WriteByteAtJenesis(address, value);
    }

	/// <summary>
	/// Returns the shared _BUFFER itself, not a copy. Its contents are whatever the last Render or
	/// RenderFrameRewindBuffer wrote, and they change on the next of those calls.
	/// </summary>
	public override byte[] GetFrameBuffer()
	{
		return _BUFFER;
	}
    
    public override void UpdateSoundContext (bool focus)
    {
        UpdateContext(focus);
    }

    //----------------
    public void EnableSixButtonControll(bool enable)
    {
        EnableSixButtonControllJenesis(enable);
    }

    // Rewind feature -------
    public void SetupGameReWind (int second)
    {
        SetupGameReWindStateJenesis(second);
    }

    public bool RenderFrameRewindBuffer ()
    {
        // Uses the same _BUFFER and texture as Render. The texture is refreshed only when the
        // native call reports a frame, and the returned bool tells the caller whether anything was
        // drawn.
        if (GetFrameRewindBufferJenesis(_BUFFER, EMULATOR_WIDTH, EMULATOR_HEIGHT))
        {
		    curTexture.LoadRawTextureData(_BUFFER);
	        curTexture.Apply();
            return true;
        }
        return false;
    }

    public void LoadGameReWindState ()
    {
        LoadGameReWindStateJenesis();
    }
}
