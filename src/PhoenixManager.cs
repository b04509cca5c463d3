/*
 * Hosts an emulator core inside a Unity scene and connects it to input, saving, rendering and the
 * app lifecycle. Awake creates and initialises the emulator, picks an updater that matches the
 * play mode, and runs that updater on its own thread. Start loads the ROM from Resources, restores
 * any pending save, sets up rewind and binds the emulator texture to the UI. Each frame, Update
 * renders the emulator while holding lockPhoenixObj and plays back rewind video. OnDestroy stops
 * and joins the updater thread before tearing down the emulator.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Zenject;
using System.Collections.Generic;
using System.Threading;

public class PhoenixManager : MonoBehaviour
{
	/// <summary>
	/// Lifecycle: Awake sets Initing, the end of Start sets Playing, PauseGame and ResumeGame
	/// switch between Playing and Pausing, and OnDestroy sets Idle.
	/// </summary>
	public enum ConsoleState{
		Idle,
		Initing,
		Playing,
		Pausing,
		Shutdowning,
	}

	public ConsoleState State{ get; internal set;}
    [Inject]
    private GameInputController inputController;
    [Inject]
    private SaveManager saveManager;

	private Emulator emulator;

    public RawImage mainTexture;
    public Text txtFPS;

    public bool isUsingClassicFilter;

    const int TARGET_FPS_HIGH = 60;
    const int TARGET_FPS_MED = 45;
    const int TARGET_FPS_LOW = 30;
    /// <summary>
    /// Set in Awake: 60 from GetCappedFPS on the threaded path, 65 otherwise.
    /// </summary>
    int WRAPPER_TARGET_FPS;

    Thread phoenixThread;
    /// <summary>
    /// Awake runs Update as the body of the emulation thread. OnDestroy sets threadShouldStop and
    /// then joins the thread, so Update must check the flag and return or OnDestroy will block. The
    /// main thread copies fpsMessage into txtFPS.
    /// </summary>
    public abstract class PhoenixUpdater{
        public bool threadShouldStop;
        public abstract void Update();

        public string fpsMessage = string.Empty;
    }

    PhoenixUpdater updater;

    bool isPaused;
    /// <summary>
    /// When false, no thread is started and Update steps the emulator itself through
    /// UpdateSinglePlayer.
    /// </summary>
    bool usePhoenixThread = true;

    private GameManager gameManager;
	private bool isPlayingRewindVideo;
	/// <summary>
	/// Update holds this lock while rendering and while reading or loading rewind data.
	/// </summary>
	object lockPhoenixObj = new object();
	
	public void PlayReWindVideo(){ isPlayingRewindVideo = true; } 
	
    /// <summary>
    /// The emulator has to exist and be initialised before either updater is built, because both
    /// constructors receive it. Every mode except online multiplayer falls back to the
    /// single-player updater. For online play, readiness is sent only after its updater exists.
    /// </summary>
    private void Awake()
    {
        State = ConsoleState.Initing;
        gameManager = FindObjectOfType<GameManager>();
		emulator = new DorbetorGenesis ();
		emulator.Init ();

        if (usePhoenixThread)
        {
            WRAPPER_TARGET_FPS = GetCappedFPS();
            PhoenixDebug.LogError("TARGET FPS = " + WRAPPER_TARGET_FPS);
            Application.targetFrameRate = WRAPPER_TARGET_FPS;
        }
        else
        {
            WRAPPER_TARGET_FPS = 65;
            Application.targetFrameRate = 65;
        }

		if (usePhoenixThread) {
			if (gameManager.ModePlay == GameManager.PlayingMode.Single ||
			    gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local) {
				updater = new PhoenixUpdateSingle (this, emulator);
			} else if (gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online) {
				updater = new PhoenixUpdateMultiPlayer (this, MultiplayerManager.Instance, emulator);
				MultiplayerManager.Instance.sendReady ();
			} else {
				updater = new PhoenixUpdateSingle (this, emulator);
			}

            phoenixThread = new Thread(updater.Update);
            phoenixThread.Priority = System.Threading.ThreadPriority.Highest;
            phoenixThread.Start();
        }

        inputController.enabled = true;
        // Input changes reach the emulator only through this callback.
        inputController.SetCBInputHasChange(CBInputHasChange);

        if (InControl.TouchManager.Instance != null)
        {
            InControl.TouchManager.Instance.enableControlsOnTouch = true;
        }

        saveManager.phoenixManager = this;

    }
		
    /// <summary>
    /// Local modes pass the whole controller to the emulator. Online mode sends only the keys of
    /// player 0 through the multiplayer manager.
    /// </summary>
    public void CBInputHasChange()
    {
		if (gameManager.ModePlay == GameManager.PlayingMode.Single ||
		    gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local) {
			emulator.UpdateInput (inputController);
		} else {
			MultiplayerManager.Instance.sendInput (inputController.PlayerKeys[0]);
		}
    }

    /// <summary>
    /// The ROM is read as the bytes of a TextAsset whose name is the selected ROM name. State turns
    /// to Playing only at the end, so Update draws nothing until the ROM, sound, save and texture
    /// are all ready.
    /// </summary>
    void Start()
    {
        PhoenixDebug.LogError("PHX", "LOAD ROM: " + GameConfigs.selectedRomName);
        TextAsset romAsset = Resources.Load<TextAsset>( GameConfigs.selectedRomName );
        byte[] romData = romAsset.bytes;

		PhoenixDebug.Log ("PHX", "Data: " + romData.Length);
        
		emulator.StartGame(romData, romData.Length);
        
		PhoenixDebug.Log ("PHX", "Sound enabled: " + gameManager.SOUND_ENABLE);
		emulator.EnableSound(gameManager.SOUND_ENABLE);
        
		if (!string.IsNullOrEmpty(GameSave.Instance.CurFilePath))
        {
            LoadGame(GameSave.Instance.CurFilePath);
            // Clearing the path means the same pending save is not loaded again the next time
            // Start runs.
            GameSave.Instance.CurFilePath = null;
        }
			
		IReWindFeature _reWindObject = emulator as IReWindFeature;
		if(_reWindObject!=null)
		{
			_reWindObject.SetupGameReWind(15);
		}
		
		emulator.UpdateSoundContext(true);
		
        mainTexture.texture = emulator.GetCurrentTexture ();

        EventManager.TriggerEvent("ChangeFilter");

        State = ConsoleState.Playing;
    }

    /// <summary>
    /// The thread is joined before Destroyed, so the updater is no longer running when the emulator
    /// is torn down. The play mode is then reset to None.
    /// </summary>
    void OnDestroy()
    {
        if (usePhoenixThread)
        {
            updater.threadShouldStop = true;
            phoenixThread.Join();
        }

		emulator.Destroyed();

        gameManager.ModePlay = GameManager.PlayingMode.None;
        State = ConsoleState.Idle;
    }
		
    /// <summary>
    /// During rewind playback, each frame draws one frame from the rewind buffer and returns early,
    /// which skips the normal render. When the buffer reports it is finished, the rewind state is
    /// loaded and ResumeGame restores sound. An emulator without rewind support simply clears the
    /// flag and resumes.
    /// </summary>
    void Update()
    {
		//to play rewind video....
		if(isPlayingRewindVideo)
		{
			PhoenixDebug.Log("PhoenixManager:: isPlayingRewindVideo = true");

			IReWindFeature _reWindObject = emulator as IReWindFeature;
			if(_reWindObject!=null)
			{
				lock(lockPhoenixObj)
				{
					if (_reWindObject.RenderFrameRewindBuffer()) //still plays video...
					{
						return;
					}
					isPlayingRewindVideo = false;
				}

				//rewind video completed...
				if(isPlayingRewindVideo==false)
				{
					lock(lockPhoenixObj)
					{
						_reWindObject.LoadGameReWindState();
					}

					PhoenixDebug.Log("PhoenixManager:: LoadGameReWindStateJenesis is done !!!");
					ResumeGame();
				}
			}
			else
			{
				isPlayingRewindVideo = false;
				ResumeGame();
			}
		}
		
		if (State != ConsoleState.Playing) {
            return;
		}
        if (!usePhoenixThread)
        {
			emulator.UpdateSinglePlayer();
        }

        // Render shares the lock with the rewind calls above, so it cannot overlap them.
        lock(lockPhoenixObj)
		emulator.Render();

        if (txtFPS.isActiveAndEnabled)
        {
            txtFPS.text = updater.fpsMessage;
        }
    }

    public void SetInputControllerStatus(bool status)
    {
        inputController.enabled = status;
    }

    /// <summary>
    /// Always returns TARGET_FPS_HIGH, which is 60.
    /// </summary>
    public int GetCappedFPS()
    {
       return TARGET_FPS_HIGH;
    }
	
    public void SetFPS(int fps)
    {
        Application.targetFrameRate = fps;
		PhoenixDebug.Log ("PHX", "FPS = " + fps);
    }

    public byte[] GetRawImgData()
    {
		return emulator.GetFrameBuffer ();
    }

    /// <summary>
    /// The callback is optional and receives the result of the emulator save.
    /// </summary>
    public void SaveGame(string filePath, SaveStateCompleted callback)
    {
        bool success = emulator.SaveGame(filePath);
        if (callback != null)
            callback.Invoke(success);
    }

    public void LoadGame(string filePath)
    {
        int crc = 0;
        Debug.LogError ("load game" + filePath);
		// A crc value of 0 is always passed.
		emulator.LoadGame(filePath, crc);
    }
		
    public void PauseGame()
    {
        if (State == ConsoleState.Playing)
        {
            State = ConsoleState.Pausing;
			emulator.OnPause();
        }
    }

    public bool IsPauseGame()
    {
        return State == ConsoleState.Pausing;
    }

    /// <summary>
    /// Sound context and the sound setting are reapplied even when the game was not paused, which
    /// is what the rewind path relies on.
    /// </summary>
    public void ResumeGame()
    {
        if (State == ConsoleState.Pausing)
        {
            State = ConsoleState.Playing;
			emulator.OnResume();
        }
		emulator.UpdateSoundContext (true);
        emulator.EnableSound(gameManager.SOUND_ENABLE);
    }

    /// <summary>
    /// Returns 0 unless the state is Playing or Pausing, exactly one high-score address is
    /// configured, and the conversion and read do not throw.
    /// </summary>
    public int GetLocalGenesisHighScore()
    {
        if (State == ConsoleState.Playing || State == ConsoleState.Pausing)
        {
			try{ 
				if(GameConfigs.hiScoreAddress.Length ==1){
                int valueAtAdd = emulator.GetValueAt(Convert.ToUInt32(GameConfigs.hiScoreAddress[0]), GameConfigs.isShort, GameConfigs.isDecimal);
					PhoenixDebug.Log("PHX", "Phoenix up HighScore: " + valueAtAdd);
					return valueAtAdd;
				}

			}
			catch(Exception e){
				PhoenixDebug.Log("PHX", "Phoenix GetHighScore error: " + e);
			}
        }	
        return 0;
    }

    /// <summary>
    /// Reads the hex digits back as decimal. For example, 18 becomes "12" and returns 12, while 255
    /// becomes "FF", TryParse fails and 0 is returned.
    /// </summary>
    int convertHexValue(int demical)
    {
        string tmp = demical.ToString("X");
        int.TryParse(tmp, out demical);
        return demical;
    }

    public void AudioSessionInterruptionBegan(string empty)
    {
		emulator.UpdateSoundContext (false);
    }

    public void AudioSessionInterruptionEnd(string empty)
    {
        emulator.UpdateSoundContext(true);
    }

    /// <summary>
    /// Gaining focus resumes only in Playing. Every other case pauses, including gaining focus
    /// while the game is in Pausing.
    /// </summary>
    void OnApplicationFocus(bool focusStatus)
    {
        isPaused = !focusStatus;
        if (!isPaused && State == ConsoleState.Playing)
        {
            emulator.OnResume();
        }
        else
        {
            emulator.OnPause();
        }
    }
		
    public void SetButtonLayout(int buttonLayout)
    {
		ISixButtonControll controllerObj = (emulator as ISixButtonControll);
		if(controllerObj!= null){
			// Six-button mode is turned on only when the layout equals 6. Any other value turns it
			// off.
			controllerObj.EnableSixButtonControll(buttonLayout == 6);
		}        
    }

    #region LOCAL MULTIPLAYER
    public void SendQuitMessage()
    {
		ILocalMultiplayerFeature localMutiplayerObj = (emulator as ILocalMultiplayerFeature);
		if(localMutiplayerObj!= null){
			localMutiplayerObj.SendQuitMessage();
		}
	}
		
    public bool IsInMultiplayerMode()
    {
		return gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local || gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online;
    }

    public void ClientReconnect()
    {
		ILocalMultiplayerFeature localMutiplayerObj = (emulator as ILocalMultiplayerFeature);
		if(localMutiplayerObj!= null){
			localMutiplayerObj.ClientReconnect();
		}
    }
    #endregion
		
    public void OnEnterBackGround()
    {
		emulator.OnEnterBackGround ();
		emulator.UpdateSoundContext(false);
    }

    public void OnEnterForeGround()
    {
		emulator.OnEnterForeGround ();
		emulator.UpdateSoundContext(true);
    }
		
    public int GetValueAtAddress(uint address, bool isShort = true, bool isDecimal = true)
	{
		return emulator.GetValueAt (address, isShort, isDecimal);
	}

    public void SetValueAtAddress(uint address, uint value, bool isShort = true)
	{
		emulator.WriteValueAt (address, value, isShort);
	}
		
    public int GetByteAtAddress(uint address)
	{
		return emulator.GetByteAt (address);
	}

    public void SetByteAtAddress(uint address, uint value)
	{
		emulator.WriteByteAt (address, value);
	}
    #region CheatCode Logic with space
    /// <summary>
    /// The value string must hold at least four hex digits. The first pair goes to address+1 and
    /// the second pair to address. For example, address "1000" with value "12AB" writes 0xAB at
    /// 0x1000 and 0x12 at 0x1001. Input that is not hex, or a value shorter than four characters,
    /// makes the parse throw.
    /// </summary>
    public void ApplyQuickCheat(string addressString, string valueString, string description = "")
    {
        uint address = uint.Parse(addressString, System.Globalization.NumberStyles.HexNumber);
		int adjustedValue = int.Parse(valueString.ToString().Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
		int adjustedValue2 = int.Parse(valueString.ToString().Substring(2, 2), System.Globalization.NumberStyles.HexNumber);

        emulator.WriteRomAt(address, Convert.ToByte(adjustedValue2));
        emulator.WriteRomAt(address + 1, Convert.ToByte(adjustedValue));

        Debug.Log("CHEAT APPLIED: " + description + " | " + addressString + " | " + valueString);
    }

    /// <summary>
    /// Holds the original ROM bytes, keyed by address, for RevertROMValue to restore.
    /// </summary>
    private Dictionary<uint, byte> revertList = new Dictionary<uint, byte>();

    /// <summary>
    /// A coroutine, so it only runs when started with StartCoroutine. After 30 seconds of scaled
    /// time it checks the entry for address, writes back the stored bytes for address and
    /// address+1, then removes both entries.
    /// </summary>
    private IEnumerator RevertROMValue(string description, uint address, byte value)
    {
        yield return new WaitForSeconds(30);

        if (revertList.ContainsKey(address))
        {
            emulator.WriteRomAt(address, revertList[address]);
            emulator.WriteRomAt(address + 1, revertList[address + 1]);
            revertList.Remove(address);
            revertList.Remove(address + 1);

            Debug.Log("CHEAT REVERTED: " + description);
        }
    }

    #endregion
}
