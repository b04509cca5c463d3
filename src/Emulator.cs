/*
 * Abstract contract that each console core fills in. PhoenixUpdateSingle drives a core through
 * Update. PhoenixUpdateMultiPlayer feeds per-player input bytes, calls UpdateInMicro with a
 * microsecond budget, and exchanges compressed GetGameState/SetGameState snapshots. Virtual
 * members default to doing nothing, and GetRomAt returns 0.
 */
using UnityEngine;

public abstract class Emulator
{
    protected Texture2D curTexture;


    public abstract void Init();

    public abstract void StartGame(byte[] data, int datasize);

    /// <summary>
    /// The multiplayer loop advances emulation only through this call, so a core used there must
    /// override it. delta is that frame's budget in microseconds and is never negative.
    /// </summary>
    public virtual void UpdateInMicro(int delta)
    {
    }

    public abstract void Update();

    public abstract void Render();

    public abstract void Destroyed();


    public abstract void OnPause();

    public abstract void OnResume();

    public abstract void OnEnterBackGround();

    public abstract void OnEnterForeGround();

    public abstract void UpdateSoundContext(bool focus);

    public abstract void EnableSound(bool enable);


    public abstract bool SaveGame(string filePath);

    public abstract void LoadGame(string filePath, int crc);


    public abstract byte[] GetGameState(bool compress = false);

    public abstract void SetGameState(byte[] state, bool decompress = false);


    public abstract void UpdateInput(GameInputController inputController);

    public virtual void UpdateInputP1(byte[] key)
    {
    }

    public virtual void UpdateInputP2(byte[] key)
    {
    }

    public abstract int GetValueAt(uint address, bool isShort = true, bool isDecimal = true);

    public virtual void WriteRomAt(uint address, byte value)
    {
    }

    public virtual byte GetRomAt(uint address)
    {
        return 0;
    }

    public abstract int GetByteAt(uint address);

    public virtual void WriteByteAt(uint address, uint value)
    {
    }

    public virtual void UpdateSinglePlayer()
    {
    }

    public virtual void WriteValueAt(uint address, uint value, bool isShort = true)
    {
    }

    public virtual void RegisterDelegate()
    {
    }

    public Texture2D GetCurrentTexture()
    {
        return curTexture;
    }

    public abstract byte[] GetFrameBuffer();
}
