/*
 * Turns the active InControl device into a per-frame array of button flags and tells one listener
 * when that array changes. Each Update picks touch or handheld mode and clears row 0 of keys.
 * UpdateActionButtons and UpdateDPad then set 1 for every button and direction held or triggered
 * this frame; any flag set marks a player action for analytics, and a difference from the pre_keys
 * snapshot fires the onInputChange callback. On a physical controller, START and B are timed: a
 * short tap registers on release, while a hold past 0.66 s opens the settings or rewind dialog of
 * the scene's PlayGameScene. Touch bindings and their labels live in _mapAction and _mapKeyName,
 * built in Init with saved overrides from GameSettings, while controller buttons are resolved to
 * BUTTON ids from ActiveController.mappingData by SetButtonMapping during OnEnable.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using InControl;
using MyClasses;
using UnityEngine.SceneManagement;
using Zenject;

public class GameInputController : MonoBehaviour
{
    /// <summary>
    /// Injected by Zenject; if it is still null when the first player action is reported, Update
    /// looks it up on the GameObject named "GameCore(Clone)" instead.
    /// </summary>
    [Inject] private AnalyticsManager mAnalyticsManager;
    /// <summary>
    /// Static, so the touch/handheld mode is shared by every instance and readable without one;
    /// Update changes it only when the kind of active device changes, logging each switch.
    /// </summary>
    public static InputMode currentInputMode;

    public delegate void OnInputChange();

    /// <summary>
    /// Length of each keys row, covering BUTTON indices BTN_A (0) through BTN_REWIND (12). BTN_C1
    /// to BTN_C3 (13 to 15) fall outside it, so they appear only as mapping values, and combos are
    /// written as pairs of base buttons.
    /// </summary>
    public const byte NUM_KEYS = 13;

    /// <summary>
    /// Holds a single listener; SetCBInputHasChange replaces it rather than adding to it.
    /// </summary>
    private OnInputChange onInputChange;

    /// <summary>
    /// One row per player, each NUM_KEYS long, where 1 means pressed or triggered this frame and 0
    /// means not. Rows are allocated on the first OnEnable, and Update fills only row 0.
    /// </summary>
    private byte[][] keys = new byte[2][];

    [Inject]
    protected GameManager gameManager;

    /// <summary>
    /// Copy of row 0 as of the last callback; Update compares keys[0] against it so the listener
    /// runs only on frames where some flag changed.
    /// </summary>
    private byte[] pre_keys;
    public GameManager GameManager
    {
        get { return gameManager; }
        set { gameManager = value; }
    }

    /// <summary>
    /// Indices into a keys row. The numbers are also what SaveInputSettings stores and Init casts
    /// back, so renumbering the enum changes what saved bindings mean.
    /// </summary>
    public enum BUTTON : byte
    {
        BTN_A = 0,
        BTN_B = 1,
        BTN_C = 2,

        BTN_X = 3,
        BTN_Y = 4,
        BTN_Z = 5,

        BTN_START = 6,
        BTN_MODE = 7,

        BTN_UP = 8,
        BTN_DOWN = 9,
        BTN_LEFT = 10,
        BTN_RIGHT = 11,

        BTN_REWIND = 12,

        BTN_C1 = 13,
        BTN_C2 = 14,
        BTN_C3 = 15
    }

    /// <summary>
    /// TOUCH while the touch device or no device is active, HANDHELD while any other device is.
    /// </summary>
    public enum InputMode
    {
        TOUCH,
        HANDHELD
    }

    public static bool isMultiplayer = true;

    /// <summary>
    /// Created with default bindings in OnEnable and destroyed in OnDisable; UpdateActionButtons
    /// and UpdateDPad point its Device at the current device every frame before reading its
    /// actions.
    /// </summary>
    private GenesisPlayerActions playerActions;

    public GenesisPlayerActions PlayerActions
    {
        get { return playerActions; }
    }

    /// <summary>
    /// Consumed by UpdateAppleTVRemote, which turns a set flag into one frame of START and then
    /// clears it.
    /// </summary>
    public bool isMenuWasPressed;

    public TouchStickControl dpadButton;

    public TouchButtonControl startButton;

    /// <summary>
    /// Receives the translated button name while isKeyBindingEnabled is true.
    /// </summary>
    public DialogControllerMapping dialogControllerMapping;

    /// <summary>
    /// The same limit also applies to the B/rewind hold timer and to the remote's Command button.
    /// </summary>
    public const float BACK_MENU_PRESS_THRESHOLD = 0.66f; //Set threshold time is 0.66s for long push, press default is 0s
    private float mMenuPressTimeTV;
    /// <summary>
    /// Seconds a START-mapped controller button has been held, indexed by player; it stops growing
    /// at the threshold and returns to 0 on release.
    /// </summary>
    private float[] mMenuPressTimes = new float[2];

    /// <summary>
    /// Used for the remote's Action2 tap-or-hold split and, in UpdateDPad, as the positive cutoff
    /// on the "Analog 1" axis.
    /// </summary>
    public const float HIT_PRESS_THRESHOLD = 0.33f; // Set threshold time is 0.33s for long push, press default is 0s
    /// <summary>
    /// Hold time of the remote's Action2 button; like mMenuPressTimeTV it is a single value, not
    /// one per player.
    /// </summary>
    private float mHitPressTimeTV;
    /// <summary>
    /// Hold time, indexed by player, of a controller button mapped to BTN_B; it is compared against
    /// BACK_MENU_PRESS_THRESHOLD, not HIT_PRESS_THRESHOLD.
    /// </summary>
    private float[] mRewindPressTimes = new float[2];

    /// <summary>
    /// Set by any step that writes a flag or fires a long-press action during the frame; Update
    /// resets it before reading input and reports a single analytics event when it is true.
    /// </summary>
    private bool mIsPlayerAction;

    /// <summary>
    /// Assigned in Awake, so with several instances the last one awoken is the one returned.
    /// </summary>
    public static GameInputController Instance;
    /// <summary>
    /// When true, a pressed controller button is passed to dialogControllerMapping as a new binding
    /// instead of setting any key or timer.
    /// </summary>
    public bool isKeyBindingEnabled = false;

    private void Awake()
    {
        // Instance is set before Init, and Unity runs Awake before OnEnable, so the touch maps
        // exist before the first enable.
        Instance = this;
        Init();

        // The handler is removed in OnDestroy so a destroyed controller is not called on later
        // scene loads.
        SceneManager.sceneLoaded += OnNewSceneLoaded;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnNewSceneLoaded;
    }

    /// <summary>
    /// Refreshed on each scene load; the long-press handlers check it for null before opening the
    /// settings dialog.
    /// </summary>
    public PlayGameScene mPlayGameScene;
    private void OnNewSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Reset first, so a scene without an active GameObject named "Canvas", or whose Canvas has
        // no PlayGameScene, leaves this null and long presses open nothing.
        mPlayGameScene = null;
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas != null)
        {
            mPlayGameScene = canvas.GetComponent<PlayGameScene>();
        }
    }
    /// <summary>
    /// Returns the live dictionary, so edits by callers, as with SwapButton, change the mapping at
    /// once.
    /// </summary>
    public Dictionary<InputControlType, BUTTON> MapKey
    {
        get
        {
            return _mapAction;
        }
    }

    /// <summary>
    /// Exchanges the BUTTON values of two control types and does nothing if either is missing.
    /// Example with the defaults: SwapButton(Action1, Action3) leaves Action1 → BTN_A and Action3 →
    /// BTN_B. The change is stored only when SaveInputSettings runs.
    /// </summary>
    public void SwapButton(InputControlType btnA,InputControlType btnB)
    {
        if (_mapAction == null)
            return;
        
        if(!_mapAction.ContainsKey(btnA) || !_mapAction.ContainsKey(btnB))
            return;

        BUTTON tmp = _mapAction[btnA];
        _mapAction[btnA] = _mapAction[btnB];
        _mapAction[btnB] = tmp;
    }

    /// <summary>
    /// Returns an empty string for buttons without a label, such as BTN_START or the directions.
    /// </summary>
    public string GetNameBtn(BUTTON btn)
    {
        string strName = string.Empty;
        if (_mapKeyName.ContainsKey(btn))
            strName = _mapKeyName[btn];
        return strName;
    }

    /// <summary>
    /// Goes from control type to BUTTON through _mapAction, then to its label; an unmapped type
    /// such as RightTrigger gives an empty string.
    /// </summary>
    public string GetNameBtnByCtrlType(InputControlType type)
    {
        if(_mapAction.ContainsKey(type))
        {
            BUTTON btn = _mapAction[type];
            return GetNameBtn(btn);
        }
        return string.Empty;
    }

    private Dictionary<InputControlType, BUTTON> _mapAction;
    private Dictionary<BUTTON, string> _mapKeyName;
    /// <summary>
    /// Calling this again discards any swaps not yet saved and rebuilds the defaults before the
    /// saved overrides are applied.
    /// </summary>
    public void Init()
    {
        // Default touch bindings: three face actions, both bumpers, the left trigger and three
        // combo actions.
        _mapAction = new Dictionary<InputControlType, BUTTON>();
        _mapAction[InputControlType.Action1] = BUTTON.BTN_B;
        _mapAction[InputControlType.Action2] = BUTTON.BTN_C;
        _mapAction[InputControlType.Action3] = BUTTON.BTN_A;
        _mapAction[InputControlType.LeftBumper] = BUTTON.BTN_X;
        _mapAction[InputControlType.RightBumper] = BUTTON.BTN_Y;
        _mapAction[InputControlType.LeftTrigger] = BUTTON.BTN_Z;
        _mapAction[InputControlType.Action5] = BUTTON.BTN_C1;
        _mapAction[InputControlType.Action6] = BUTTON.BTN_C2;
        _mapAction[InputControlType.Action7] = BUTTON.BTN_C3;

        _mapKeyName = new Dictionary<BUTTON, string>();
        _mapKeyName[BUTTON.BTN_A] = "Skill";
        _mapKeyName[BUTTON.BTN_B] = "Attack";
        _mapKeyName[BUTTON.BTN_C] = "Jump";

        _mapKeyName[BUTTON.BTN_X] = "Item 01";
        _mapKeyName[BUTTON.BTN_Y] = "Item 02";
        _mapKeyName[BUTTON.BTN_Z] = "Item 03";

        _mapKeyName[BUTTON.BTN_C1] = "Combo 01";
        _mapKeyName[BUTTON.BTN_C2] = "Combo 02";
        _mapKeyName[BUTTON.BTN_C3] = "Combo 03";



        // Only Action1 to Action3 are read back below, so the other six entries start from the
        // defaults above on every Init.
        GameSettings.LoadSettings();
        if (GameSettings.Data != null)
        {
            InputControlType[] arrActions = new InputControlType[]{ InputControlType.Action1, InputControlType.Action2, InputControlType.Action3};
            foreach (InputControlType key in arrActions)
            {
                if (GameSettings.Data.ContainsKey(key.ToString()))
                {
                    // Values are stored under the enum name as the BUTTON number, e.g. "Action1" →
                    // 1 for BTN_B; Convert.ToInt32 accepts the stored object whatever numeric form
                    // it comes back in, and the result is cast to BUTTON.
                    int btnValue = System.Convert.ToInt32(GameSettings.Data[key.ToString()]);
                    BUTTON btn = (BUTTON)btnValue;
                    _mapAction[key] = btn;
                }
            }
        }
    }

    public void SaveInputSettings()
    {
        // Writes all nine entries, keyed by control-type name with the BUTTON number as value,
        // then persists them in one SaveSettings call.
        foreach (KeyValuePair<InputControlType, BUTTON> entry in _mapAction)
        {
            GameSettings.Data[entry.Key.ToString()] = (int)entry.Value;
        }
        GameSettings.SaveSettings();
    }

    /// <summary>
    /// Gate for Update; OnEnable sets it back to true, so setting it false pauses input only until
    /// the next enable.
    /// </summary>
    public bool isEnableUpdate = true ;
    
    void OnEnable()
    {
        isEnableUpdate = true;
        // Arrays are allocated once, so references obtained through PlayerKeys stay the same
        // arrays across disable and enable.
        if (keys[0] == null)
        {
            keys[0] = new byte[NUM_KEYS];
            keys[1] = new byte[NUM_KEYS];
            pre_keys = new byte[NUM_KEYS];
        }

        // Mapping data is reloaded on every enable except while ActiveController.isInMappingMode
        // is set.
        if (!ActiveController.isInMappingMode)
        {
            ActiveController.LoadMappingData(false);
        }

        // Must follow the load above, since SetButtonMapping reads ActiveController.mappingData.
        SetButtonMapping();
        // OnDisable destroys and nulls playerActions, so each enable after a disable creates a
        // fresh set with default bindings.
        if (playerActions == null)
            playerActions = GenesisPlayerActions.CreateWithDefaultBindings();
    }

    public void SetButtonMapping()
    {
        // Resolves each of the eight physical controller buttons to the BUTTON id it drives; a
        // button with no match resolves to 0, which is BTN_A.
        CONTROLLER_A_ACTION = MapControllerKeyToGenesisKey("A");
        CONTROLLER_B_ACTION = MapControllerKeyToGenesisKey("B");
        CONTROLLER_X_ACTION = MapControllerKeyToGenesisKey("X");

        CONTROLLER_Y_ACTION = MapControllerKeyToGenesisKey("Y");
        CONTROLLER_L1_ACTION = MapControllerKeyToGenesisKey("L1");
        CONTROLLER_L2_ACTION = MapControllerKeyToGenesisKey("L2");

        CONTROLLER_R1_ACTION = MapControllerKeyToGenesisKey("R1");
        CONTROLLER_R2_ACTION = MapControllerKeyToGenesisKey("R2");
    }

    /// <summary>
    /// Static, so the resolved ids are shared by all instances and last until the next
    /// SetButtonMapping.
    /// </summary>
    static int CONTROLLER_A_ACTION = 0;
    static int CONTROLLER_B_ACTION;
    static int CONTROLLER_X_ACTION;
    static int CONTROLLER_Y_ACTION;
    static int CONTROLLER_L1_ACTION;
    static int CONTROLLER_L2_ACTION;

    static int CONTROLLER_R1_ACTION;
    static int CONTROLLER_R2_ACTION;

    /// <summary>
    /// Scans mapping entries whose key contains "BTN_" and returns the first whose first or second
    /// value contains controllerKey as a substring, provided the key is one of the eight cased
    /// names. Entries such as "BTN_UP" pass the first test but match no case, so the scan
    /// continues. Example: an entry "BTN_C" whose first value contains "A" maps "A" to 2. The first
    /// hit follows the dictionary's enumeration order; no hit gives 0.
    /// </summary>
    private int MapControllerKeyToGenesisKey(string controllerKey)
    {
        int defaultValue = 0;

        foreach (KeyValuePair<string, string[]> pair in ActiveController.mappingData)
        {
            if (pair.Key.Contains("BTN_"))
            {
                // Each value array must hold at least two strings unless its first string already
                // contains controllerKey.
                if (pair.Value[0].ToString().Contains(controllerKey) ||
                    pair.Value[1].ToString().Contains(controllerKey))
                {
                    switch (pair.Key)
                    {
                        case "BTN_A":
                            PhoenixDebug.Log("CONTROL", "Mapping " + controllerKey + " to " + pair.Key);
                            return (int)BUTTON.BTN_A;
                        case "BTN_B":
                            PhoenixDebug.Log("CONTROL", "Mapping " + controllerKey + " to " + pair.Key);
                            return (int)BUTTON.BTN_B;
                        case "BTN_C":
                            PhoenixDebug.Log("CONTROL", "Mapping " + controllerKey + " to " + pair.Key);
                            return (int)BUTTON.BTN_C;
                        case "BTN_START":
                            PhoenixDebug.Log("CONTROL", "Mapping " + controllerKey + " to " + pair.Key);
                            return (int)BUTTON.BTN_START;
                        case "BTN_REWIND":
                            PhoenixDebug.Log("CONTROL", "Mapping " + controllerKey + " to " + pair.Key);
                            return (int)BUTTON.BTN_REWIND;
                        case "BTN_X":
                            PhoenixDebug.Log("CONTROL", "Mapping " + controllerKey + " to " + pair.Key);
                            return (int)BUTTON.BTN_X;
                        case "BTN_Y":
                            PhoenixDebug.Log("CONTROL", "Mapping " + controllerKey + " to " + pair.Key);
                            return (int)BUTTON.BTN_Y;
                        case "BTN_Z":
                            PhoenixDebug.Log("CONTROL", "Mapping " + controllerKey + " to " + pair.Key);
                            return (int)BUTTON.BTN_Z;
                        
                    }
                }

            }
        }
        return defaultValue;
    }

    /// <summary>
    /// Returns the arrays themselves, not copies; row contents are cleared and rewritten every
    /// Update.
    /// </summary>
    public byte[][] PlayerKeys
    {
        get { return keys; }
    }

    /// <summary>
    /// Pass null to stop notifications. While it is null, pre_keys is not updated, so after
    /// registering again the first call comes as soon as row 0 differs from the old snapshot.
    /// </summary>
    public void SetCBInputHasChange(OnInputChange cBInputHasChange)
    {
        onInputChange = cBInputHasChange;
    }

    void OnDisable()
    {
        if (playerActions != null)
        {
            playerActions.Destroy();
            playerActions = null;
        }
    }
    /// <summary>
    /// Returns the first device in the list that is not the touch device, or null for a null, empty
    /// or touch-only list.
    /// </summary>
    InputDevice getFirstDevices(List<InputDevice> devices)
    {
        if (devices == null || devices.Count == 0) return null;
        for (var i = 0; i < devices.Count; ++i)
        {
            if (devices[i] != TouchManager.Device) return devices[i];
        }
        return null;
    }

    void Update()
    {
        if (!isEnableUpdate)
            return;
        var playerDevice = InputManager.ActiveDevice;

        // InputDevice.Null stands for no device, so having no device counts as touch mode.
        if (playerDevice != InputDevice.Null && playerDevice != TouchManager.Device)
        {
            // Turning touch controls off here lets UpdateActionButtons take the controller branch
            // in this same frame, since that branch returns while touch controls are enabled.
            TouchManager.ControlsEnabled = false;
            if(currentInputMode == InputMode.TOUCH)
            {
                currentInputMode = InputMode.HANDHELD;
                PhoenixDebug.LogError("CONTROL", "INPUT CHANGED INTO HANDHELD");
            }
            // Switches ControllerConfig's current controller when the active device's name
            // differs, so the button assignments and IsReverseY read later come from the device in
            // use.
            if (InputManager.ActiveDevice.Name != ControllerConfig.Instance.CurrentController.Name)
            {
                PhoenixDebug.Log("CONTROL", "Change controller to " + InputManager.ActiveDevice.Name);
                ControllerConfig.Instance.SetController(InputManager.ActiveDevice.Name);
            }
        }
        else
        {
            if (currentInputMode == InputMode.HANDHELD)
            {
                currentInputMode = InputMode.TOUCH;
                PhoenixDebug.LogError("CONTROL","INPUT CHANGED INTO TOUCH");
            }
        }

        // Cleared before reading so it reflects only this frame's input.
        mIsPlayerAction = false;
        // Row 0 is zeroed every frame, so a flag marks only this frame; held buttons are set again
        // on each frame they stay held.
        ClearInput(0);
        UpdateActionButtons(0, InputManager.ActiveDevice);
        UpdateDPad(0, InputManager.ActiveDevice);
        // One analytics call covers all flags set in this frame.
        if (mIsPlayerAction)
        {
            mIsPlayerAction = false;
            if(mAnalyticsManager == null)
                mAnalyticsManager = GameObject.Find("GameCore(Clone)").GetComponent<AnalyticsManager>();
            mAnalyticsManager.OnPlayerAction();
        }

        // Example: B held for three frames and then released gives BTN_B = 1 on frames 1 to 3 and
        // 0 on frame 4; row 0 differs from the snapshot on frames 1 and 4, so the callback runs
        // twice, on press and on release.
        if (this.onInputChange != null && !Enumerable.SequenceEqual(this.keys[0], this.pre_keys))
        {
            for (int i = 0; i < this.keys[0].Length; i++)
            {
                pre_keys[i] = this.keys[0][i];
            }
            this.onInputChange();
        }
    }

    private void ClearInput(int playerIndex)
    {
        // Zeroes the row in place, so callers holding the array through PlayerKeys see the same
        // object emptied.
        System.Array.Clear(this.keys[playerIndex], 0, this.keys[playerIndex].Length);
    }

    #region KeyValue

    private static Dictionary<string, int> axg;

    #endregion

    private bool isL2Pressed;

    private void UpdateActionButtons(int playerIndex, InputDevice inputDevice)
    {
        if (inputDevice == null)
        {
            return;
        }
        // Reads both the raw touch controls and the playerActions bindings, so either source can
        // set a flag; it does nothing while TouchManager.ControlsEnabled is false.
        if (inputDevice == TouchManager.Device)
        {
            if (!TouchManager.ControlsEnabled)
            {
                return;
            }
            playerActions.Device = inputDevice;
            if (inputDevice.Action1.IsPressed || playerActions.Skill.IsPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_A] = 1;

                PhoenixDebug.LogFormat("CONTROL",
                    "BUTTON A : inputDevice.Action1.IsPressed = {0} | playerActions.Skill.IsPressed = {1}",
                    inputDevice.Action1.IsPressed, playerActions.Skill.IsPressed);
            }
            if (inputDevice.Action2.IsPressed || playerActions.Hit.IsPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_B] = 1;

                PhoenixDebug.LogFormat("CONTROL",
                    "BUTTON B : inputDevice.Action2.IsPressed = {0} | playerActions.Hit.IsPressed = {1}",
                    inputDevice.Action2.IsPressed, playerActions.Hit.IsPressed);
            }
            if (inputDevice.Action3.IsPressed || playerActions.Jump.IsPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_C] = 1;
                PhoenixDebug.LogFormat("CONTROL",
                    "BUTTON C : inputDevice.Action3.IsPressed = {0} | playerActions.Jump.IsPressed = {1}",
                    inputDevice.Action3.IsPressed, playerActions.Jump.IsPressed);
            }
            // START uses WasPressed on both sources, so holding it yields one frame of START,
            // unlike A, B and C above, which stay set on every held frame.
            if (inputDevice.Action4.WasPressed || playerActions.Menu.WasPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_START] = 1;
                PhoenixDebug.LogFormat("CONTROL",
                    "BUTTON START : inputDevice.Action4.IsPressed = {0} | playerActions.Menu.IsPressed = {1}",
                    inputDevice.Action4.IsPressed, playerActions.Menu.IsPressed);
            }

            // The raw touch control is read with IsPressed but the bound action with WasPressed,
            // so a held bumper sets X every frame while a held bound key sets it only once.
            if (inputDevice.LeftBumper.IsPressed || playerActions.X.WasPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_X] = 1;
                PhoenixDebug.LogFormat("CONTROL",
                    "BUTTON X : inputDevice.LeftBumper.IsPressed = {0} | playerActions.X.IsPressed = {1}",
                    inputDevice.LeftBumper.IsPressed, playerActions.X.IsPressed);
            }
            if (inputDevice.RightBumper.IsPressed || playerActions.Y.WasPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_Y] = 1;
                PhoenixDebug.LogFormat("CONTROL",
                    "BUTTON Y : inputDevice.RightBumper.IsPressed = {0} | playerActions.Y.IsPressed = {1}",
                    inputDevice.RightBumper.IsPressed, playerActions.Y.IsPressed);
            }
            if (inputDevice.LeftTrigger.IsPressed || playerActions.Z.WasPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_Z] = 1;
                PhoenixDebug.LogFormat("CONTROL",
                    "BUTTON Z : inputDevice.LeftTrigger.IsPressed = {0} | playerActions.Z.IsPressed = {1}",
                    inputDevice.LeftTrigger.IsPressed, playerActions.Z.IsPressed);
            }
            // The touch device's right trigger or the bound L2 action drives the rewind flag.
            if (inputDevice.RightTrigger.IsPressed || playerActions.L2.WasPressed )
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_REWIND] = 1;
                PhoenixDebug.LogFormat("CONTROL",
                    "BUTTON RW : inputDevice.RightTrigger.IsPressed = {0}",
                    inputDevice.RightTrigger.IsPressed);
            }


            // Combo controls set two base buttons instead of a combo index: C1 gives B + C, C2
            // gives A + B, C3 gives A + C; flags from several sources simply overlap.
            if (inputDevice.Action5.IsPressed || playerActions.C1.WasPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_B] = 1;
                keys[playerIndex][(int)BUTTON.BTN_C] = 1;
                PhoenixDebug.LogFormat("CONTROL",
                    "COMBO BUTTON 1 [B + C]: inputDevice.Action5.IsPressed = {0}",
                    inputDevice.Action5.IsPressed);
            }
            if (inputDevice.Action6.IsPressed || playerActions.C2.WasPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_A] = 1;
                keys[playerIndex][(int)BUTTON.BTN_B] = 1;

                PhoenixDebug.LogFormat("CONTROL",
                    "COMBO BUTTON 2 [A + B]: inputDevice.Action6.IsPressed = {0}",
                    inputDevice.Action6.IsPressed);
            }
            if (inputDevice.Action7.IsPressed || playerActions.C3.WasPressed)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_A] = 1;
                keys[playerIndex][(int)BUTTON.BTN_C] = 1;

                PhoenixDebug.LogFormat("CONTROL",
                    "COMBO BUTTON 3 [A + C]: inputDevice.Action7.IsPressed = {0}",
                    inputDevice.Action7.IsPressed);
            }
        }
        else
        {
            // No controller button is read while touch controls are enabled; Update disables them
            // as soon as a non-touch device becomes active.
            if (TouchManager.ControlsEnabled)
            {
                return;
            }
            // Each physical button of the current controller profile is tested against the BUTTON
            // id resolved for it in SetButtonMapping; directions are left to UpdateDPad.
            ApplyControllerButtonAction(playerIndex, inputDevice, ControllerConfig.Instance.CurrentController.A, CONTROLLER_A_ACTION);
            ApplyControllerButtonAction(playerIndex, inputDevice, ControllerConfig.Instance.CurrentController.B, CONTROLLER_B_ACTION);
            ApplyControllerButtonAction(playerIndex, inputDevice, ControllerConfig.Instance.CurrentController.X, CONTROLLER_X_ACTION);
            ApplyControllerButtonAction(playerIndex, inputDevice, ControllerConfig.Instance.CurrentController.Y, CONTROLLER_Y_ACTION);
            ApplyControllerButtonAction(playerIndex, inputDevice, ControllerConfig.Instance.CurrentController.L1, CONTROLLER_L1_ACTION);
            ApplyControllerButtonAction(playerIndex, inputDevice, ControllerConfig.Instance.CurrentController.L2, CONTROLLER_L2_ACTION);

            ApplyControllerButtonAction(playerIndex, inputDevice, ControllerConfig.Instance.CurrentController.R1, CONTROLLER_R1_ACTION);
            ApplyControllerButtonAction(playerIndex, inputDevice, ControllerConfig.Instance.CurrentController.R2, CONTROLLER_R2_ACTION);
        }
    }

    /// <summary>
    /// Sets one flag or advances a hold timer for one physical button. Most ids are set on every
    /// held frame, while START and B are deferred: pressing adds Time.deltaTime to a timer, and the
    /// release frame decides between a tap and a completed hold.
    /// </summary>
    private void ApplyControllerButtonAction(int playerIndex, InputDevice device, InputControlType button, int actionID)
    {
        if(device.GetControl(button).IsPressed)
        {
            if (isKeyBindingEnabled == false)
            {
                //Pre-process case start/ rewind
                if (actionID != (int)BUTTON.BTN_START && actionID != (int)BUTTON.BTN_B)
                {
                    // Any id other than START and B, such as BTN_C, is set on every frame the
                    // button is held.
                    mIsPlayerAction = true;
                    keys[playerIndex][actionID] = 1;
                    PhoenixDebug.LogFormat("CONTROL", "{0} pressed", ActiveController.GetButtonNameFromID((int)button));
                }
                else if (actionID == (int)BUTTON.BTN_START)
                {
                    // The timer grows only while below the threshold, so only the crossing frame
                    // calls OnSettingButtonClicked. Example at 60 fps: about 40 held frames reach
                    // 0.66 s and open settings once; later frames do nothing until the release
                    // resets the timer.
                    if (mMenuPressTimes[playerIndex] < BACK_MENU_PRESS_THRESHOLD)
                    {
                        PhoenixDebug.LogFormat("CONTROL", "Start hold {0} mMenuPressTimes [playerIndex] = {1} , action = {2}",
                                               ActiveController.GetButtonNameFromID((int)button),
                                               mMenuPressTimes[playerIndex],
                                               actionID);
                        mMenuPressTimes[playerIndex] += Time.deltaTime;
                        if (mMenuPressTimes[playerIndex] >= BACK_MENU_PRESS_THRESHOLD)
                        {
                            // Without a PlayGameScene the timer still stops at the threshold, and
                            // the hold produces nothing, not even a START flag on release.
                            if (mPlayGameScene != null)
                            {
                                mIsPlayerAction = true;
                                mPlayGameScene.OnSettingButtonClicked();
                                PhoenixDebug.Log("CONTROL", "Start exited with long time");
                            }
                        }
                    }
                }
                else if(actionID == (int)BUTTON.BTN_B)
                {
                    // Same scheme for B, but the completed hold opens the rewind dialog. B
                    // therefore never sets its flag while held; a tap sets it on the release frame
                    // only.
                    if (mRewindPressTimes[playerIndex] < BACK_MENU_PRESS_THRESHOLD)
                    {
                        PhoenixDebug.LogFormat("CONTROL", "Start hold {0} mRewindPressTimes [playerIndex] = {1} , action = {2}",
                                               ActiveController.GetButtonNameFromID((int)button),
                                               mRewindPressTimes[playerIndex],
                                               actionID);
                        mRewindPressTimes[playerIndex] += Time.deltaTime;
                        if (mRewindPressTimes[playerIndex] >= BACK_MENU_PRESS_THRESHOLD)
                        {
                            if (mPlayGameScene != null)
                            {
                                mIsPlayerAction = true;
                                mPlayGameScene.dialogRewind.OnRewindButtonClicked(string.Empty);
                                PhoenixDebug.Log("CONTROL", "press B exited with long time");
                            }
                        }
                    }
                }

            }
            else
            {
                // Binding mode translates the four names below into letters, passes other names
                // unchanged and hands the result to the mapping dialog; this repeats on each frame
                // the button stays held.
                string btnName = ActiveController.GetButtonNameFromID((int) button);
                switch (btnName)
                {
                    case "Square":
                        btnName = "X";
                        break;
                    case "Triangle":
                        btnName = "Y";
                        break;
                    case "Circle":
                        btnName = "B";
                        break;
                    case "Cross":
                        btnName = "A";
                        break;
                    default:
                        break;
                }

                dialogControllerMapping.ApplyNewControllerButton(btnName);
                PhoenixDebug.Log("CONTROL", "Map new button as " + btnName);
            }
        }
        else if(actionID == (int)BUTTON.BTN_START && device.GetControl(button).WasReleased) //Exit from force long push
        {
            // This is the release frame of this control, so another control mapped to START that
            // is not pressed leaves the hold timer alone. For example, a 0.3 s tap registers START
            // once. A 0.7 s hold already opened settings and registers nothing.
            if (mMenuPressTimes[playerIndex] > 0 &&
                mMenuPressTimes[playerIndex] < BACK_MENU_PRESS_THRESHOLD)
            {
                mIsPlayerAction = true;
                keys[playerIndex][actionID] = 1;
                PhoenixDebug.Log("CONTROL", "Start with short time " + actionID);
            }

            // Reset on every release so the next press is timed from zero.
            mMenuPressTimes[playerIndex] = 0;
        }
        else if(actionID == (int)BUTTON.BTN_B && device.GetControl(button).WasReleased) //Exit from force long push
        {
            // Example: B released after 0.2 s sets BTN_B for this single frame; after 0.7 s the
            // rewind dialog already opened at 0.66 s, and the release only resets the timer.
            if (mRewindPressTimes[playerIndex] > 0 &&
                mRewindPressTimes[playerIndex] < BACK_MENU_PRESS_THRESHOLD)
            {
                mIsPlayerAction = true;
                keys[playerIndex][actionID] = 1;
                PhoenixDebug.Log("CONTROL", "Press B with short time " + actionID);
            }

            mRewindPressTimes[playerIndex] = 0;
        }
    }

    /// <summary>
    /// Updates the d pad.
    /// </summary>
    /// <param name="playerIndex">Player index.</param>
    /// <param name="inputDevice">Input device.</param>
    private void UpdateDPad(int playerIndex, InputDevice inputDevice)
    {
        if (inputDevice == null)
        {
            return;
        }
        
        // For an unknown device on iOS 10, raw analog controls are read by handle name, skipping
        // aliases.
        if(inputDevice.IsUnknown && inputDevice.IsIos10)
        {
            foreach ( var control in inputDevice.Controls )
            {
                if ( control != null && !Utility.TargetIsAlias( control.Target ) )
                {
                    switch (control.Handle)
                    {
                        // "Analog 0" is horizontal: below -0.2 sets LEFT, above 0.2 sets RIGHT.
                        case "Analog 0":
                            
                            if (control.State)
                            {
                                PhoenixDebug.Log("CONTROL", "Analog 0");
                                if (control.Value < - 0.2f)
                                {
                                    keys[playerIndex][(int) BUTTON.BTN_LEFT] = 1;
                                    mIsPlayerAction = true;
                                }
                                else if (control.Value > 0.2f)
                                {
                                    keys[playerIndex][(int) BUTTON.BTN_RIGHT] = 1;
                                    mIsPlayerAction = true;
                                }
                            }
                            break;
                        
                        // "Analog 1" is vertical with negative meaning up here: below -0.33 sets
                        // UP, above 0.33 sets DOWN; the pass for unknown non-iOS 10 devices
                        // further down uses the opposite sign.
                        case "Analog 1":
                            if (control.State)
                            {
                                PhoenixDebug.Log("CONTROL", "Analog 1");
                                if (control.Value < -0.33f)
                                {
                                    keys[playerIndex][(int) BUTTON.BTN_UP] = 1;
                                    mIsPlayerAction = true;
                                }
                                else if (control.Value > HIT_PRESS_THRESHOLD)
                                {
                                    keys[playerIndex][(int) BUTTON.BTN_DOWN] = 1;
                                    mIsPlayerAction = true;
                                }
                            }
                            break;
                        // Handles 4, 6, 5 and 7 act as one-way buttons for up, down, right and
                        // left; any positive value sets that flag.
                        case "Analog 4":
                            if (control.State)
                            {
                                PhoenixDebug.Log("CONTROL", "Analog 2");
                                if (control.Value > 0)
                                {
                                    keys[playerIndex][(int) BUTTON.BTN_UP] = 1;
                                    mIsPlayerAction = true;
                                }
                            }
                            break;
                        case "Analog 6":
                            if (control.State)
                            {
                                PhoenixDebug.Log("CONTROL", "Analog 6");
                                if (control.Value > 0)
                                {
                                    keys[playerIndex][(int) BUTTON.BTN_DOWN] = 1;
                                    mIsPlayerAction = true;
                                }
                            }
                            break;
                        case "Analog 5":
                            if (control.State)
                            {
                                PhoenixDebug.Log("CONTROL", "Analog 5");
                                if (control.Value > 0)
                                {
                                    keys[playerIndex][(int) BUTTON.BTN_RIGHT] = 1;
                                    mIsPlayerAction = true;
                                }
                            }
                            break;
                        case "Analog 7":
                            if (control.State)
                            {
                                PhoenixDebug.Log("CONTROL", "Analog 7");
                                if (control.Value > 0)
                                {
                                    keys[playerIndex][(int) BUTTON.BTN_LEFT] = 1;
                                    mIsPlayerAction = true;
                                }
                            }
                            break;
                    }
                }
            }
        }
        
        // Direction sources in priority order: the touch stick, then the device direction (Y
        // optionally flipped per controller), then the bound Move action. With none active the
        // method returns, except for an unknown non-iOS10 device, whose stick may report only
        // through the raw-analog pass below.
        float dpadX = 0;
        float dpadY = 0;

        if (playerActions != null)
        {
            playerActions.Device = inputDevice;

            if (TouchManager.StickControl != null && TouchManager.StickControl.IsPressed)
            {
                dpadX = TouchManager.StickControl.Direction.x;
                dpadY = TouchManager.StickControl.Direction.y;
            }
            else if (inputDevice.Direction.X != 0 || inputDevice.Direction.Y != 0)
            {
                dpadX = inputDevice.Direction.X;
                dpadY = inputDevice.Direction.Y;
                // The profile's IsReverseY flips the vertical axis; for example, a device Y of 0.5
                // becomes -0.5 and sets DOWN.
                if (ControllerConfig.Instance.CurrentController.IsReverseY == true)
                {
                    dpadY *= -1;
                }
            }
            else if (playerActions.Move.X != 0 || playerActions.Move.Y != 0)
            {
                dpadX = playerActions.Move.X;
                dpadY = playerActions.Move.Y;
            }
            else if (!(inputDevice.IsUnknown && inputDevice.IsIos10 == false))
            {
                return;
            }

            // Dead zones: horizontal needs more than 0.15 and vertical more than 0.2, but when
            // |dpadY| exceeds 0.2 the horizontal zone widens to 0.3. Example (0.25, 0.5): radius
            // 0.3, X does not pass it, only UP is set. Example (0.25, 0.1): radius 0.15 sets
            // RIGHT, and Y 0.1 sets nothing.
            float LEFT_RIGHT_RADIUS = 0.15f;
            float UP_DOWN_RADIUS = 0.2f;

            //auto check diagonal press
            if ( Mathf.Abs(dpadY) > 0.2f)
            {
                LEFT_RIGHT_RADIUS = 0.3f;
            }
            
            // Left and right exclude each other, as do up and down, but one of each can be set
            // together for a diagonal.
            if (dpadX < -1 * LEFT_RIGHT_RADIUS)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_LEFT] = 1;
                PhoenixDebug.Log("CONTROL", "LEFT");
            }
            else if (dpadX > LEFT_RIGHT_RADIUS)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_RIGHT] = 1;
                PhoenixDebug.Log("CONTROL", "RIGT");
            }
            
            if (dpadY > UP_DOWN_RADIUS)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_UP] = 1;
                PhoenixDebug.Log("CONTROL", "UP");
            }
            else if (dpadY < -1 * UP_DOWN_RADIUS)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_DOWN] = 1;
                PhoenixDebug.Log("CONTROL", "DOWN");
            }
            // Runs after the direction checks, so its flags add to those already set, and it runs
            // even with no active direction source because the return above exempts these devices.
            if(inputDevice.IsUnknown && inputDevice.IsIos10 == false)
            {
                foreach ( var control in inputDevice.Controls)
                {
                    if ( control != null && ! Utility.TargetIsAlias( control.Target ) )
                    {
                        switch (control.Handle)
                        {
                            case "Analog 0":
                                if (control.State)
                                {
                                    PhoenixDebug.Log("CONTROL", "Analog 0 " + control.Value);
                                    if (control.Value < -0.2f)
                                    {
                                        keys[playerIndex][(int) BUTTON.BTN_LEFT] = 1;
                                        mIsPlayerAction = true;
                                    }
                                    else if (control.Value > 0.2f)
                                    {
                                        keys[playerIndex][(int) BUTTON.BTN_RIGHT] = 1;
                                        mIsPlayerAction = true;
                                    }
                                }
                                //down is be negative,left is be negative
                                break;
                            // Here "Analog 1" below -0.33 sets DOWN and above 0.33 sets UP.
                            case "Analog 1":
                                if (control.State)
                                {
                                    PhoenixDebug.Log("CONTROL", "Analog 1 " + control.Value);
                                    if (control.Value < -0.33f)
                                    {
                                        keys[playerIndex][(int) BUTTON.BTN_DOWN] = 1;
                                        mIsPlayerAction = true;
                                    }
                                    else if (control.Value > HIT_PRESS_THRESHOLD)
                                    {
                                        keys[playerIndex][(int) BUTTON.BTN_UP] = 1;
                                        mIsPlayerAction = true;
                                    }
                                }
                                break;
                        }
                    }
                }
            }
        }    
    }

    /// <summary>
    /// Updates the apple tv remote.
    /// </summary>
    /// <param name="playerIndex">Player index.</param>
    /// <param name="inputDevice">Input device.</param>
    private void UpdateAppleTVRemote(int playerIndex, InputDevice inputDevice)
    {
        // Stick axes are turned a quarter turn: right → UP, left → DOWN, up → LEFT, down → RIGHT,
        // each past 0.5. Each direction flag is written as 1 or 0 here, so it does not depend on
        // the row being cleared first.
        if(inputDevice.GetControl(InputControlType.LeftStickRight).Value > 0.5f)
        {
            mIsPlayerAction = true;
            keys[playerIndex][(int)BUTTON.BTN_UP] = 1;
            MyLogger.Log("Control", "Up pressed");
        }
        else
        {
            keys[playerIndex][(int)BUTTON.BTN_UP] = 0;
        }
        
        if (inputDevice.GetControl(InputControlType.LeftStickLeft).Value > 0.5f)
        {
            mIsPlayerAction = true;
            keys[playerIndex][(int)BUTTON.BTN_DOWN] = 1;
            MyLogger.Log("Control", "Down pressed");
        }
        else
        {
            keys[playerIndex][(int)BUTTON.BTN_DOWN] = 0;
        }
        
        if (inputDevice.GetControl(InputControlType.LeftStickUp).Value > 0.5f)
        {
            mIsPlayerAction = true;
            keys[playerIndex][(int)BUTTON.BTN_LEFT] = 1;
            MyLogger.Log("Control", "Left pressed");
        }
        else
        {
            keys[playerIndex][(int)BUTTON.BTN_LEFT] = 0;
        }
        
        if (inputDevice.GetControl(InputControlType.LeftStickDown).Value > 0.5f)
        {
            mIsPlayerAction = true;
            keys[playerIndex][(int)BUTTON.BTN_RIGHT] = 1;
            MyLogger.Log("Control", "Right pressed");
        }
        else
        {
            keys[playerIndex][(int)BUTTON.BTN_RIGHT] = 0;
        }

        // A, B, C, Y and Z are zeroed before the buttons are read, so each is 1 only on frames
        // where a branch below sets it.
        keys[playerIndex][(int)BUTTON.BTN_A] = 0;
        keys[playerIndex][(int)BUTTON.BTN_B] = 0;
        keys[playerIndex][(int)BUTTON.BTN_C] = 0;
        keys[playerIndex][(int)BUTTON.BTN_Y] = 0;
        keys[playerIndex][(int)BUTTON.BTN_Z] = 0;

        // Action2 splits tap from hold at HIT_PRESS_THRESHOLD: a hold sets A + Z only on the frame
        // the timer reaches 0.33 s, and its release sets nothing, while a release before that sets
        // B + Y for one frame. Example: a 0.2 s press gives B + Y on release; a 0.5 s press gives
        // A + Z once at about 0.33 s.
        if (inputDevice.GetControl(InputControlType.Action2).IsPressed)
        {
            if (mHitPressTimeTV < HIT_PRESS_THRESHOLD)
            {
                mHitPressTimeTV += Time.deltaTime;
                if (mHitPressTimeTV >= HIT_PRESS_THRESHOLD)
                {
                    mIsPlayerAction = true;
                    keys[playerIndex][(int)BUTTON.BTN_A] = 1;
                    keys[playerIndex][(int)BUTTON.BTN_Z] = 1;
                    MyLogger.Log("Control", "A pressed");
                }
            }
        }
        else
        {
            if (mHitPressTimeTV > 0 && mHitPressTimeTV < HIT_PRESS_THRESHOLD)
            {
                mIsPlayerAction = true;
                keys[playerIndex][(int)BUTTON.BTN_B] = 1;
                keys[playerIndex][(int)BUTTON.BTN_Y] = 1;
                MyLogger.Log("Control", "B pressed");
            }
            mHitPressTimeTV = 0;
        }

        // Action3 sets C on every held frame.
        if (inputDevice.GetControl(InputControlType.Action3).IsPressed)
        {
            mIsPlayerAction = true;
            keys[playerIndex][(int)BUTTON.BTN_C] = 1;
            MyLogger.Log("Control", "C pressed");
        }

        // Command held to 0.66 s opens settings once and marks a player action even without a
        // PlayGameScene; a shorter press leads to START on its release frame through
        // isMenuWasPressed.
        if (inputDevice.GetControl(InputControlType.Command).IsPressed)
        {
            if (mMenuPressTimeTV < BACK_MENU_PRESS_THRESHOLD)
            {
                mMenuPressTimeTV += Time.deltaTime;
                if (mMenuPressTimeTV >= BACK_MENU_PRESS_THRESHOLD)
                {
                    mIsPlayerAction = true;
                    if (mPlayGameScene != null)
                    {
                        mPlayGameScene.OnSettingButtonClicked();
                    }
                    MyLogger.Log("Control", "MainMenu pressed");
                }
            }
        }
        else
        {
            if (mMenuPressTimeTV > 0 && mMenuPressTimeTV < BACK_MENU_PRESS_THRESHOLD)
            {
                // Left to the block below, which sets START for this frame.
                isMenuWasPressed = true;
            }
            mMenuPressTimeTV = 0;
        }
        // Because the flag is public, a value set by other code before this call also yields one
        // frame of START.
        if (isMenuWasPressed)
        {
            isMenuWasPressed = false;
            mIsPlayerAction = true;
            keys[playerIndex][(int)BUTTON.BTN_START] = 1;
            MyLogger.Log("Control", "Start pressed");
        }
        else
        {
            keys[playerIndex][(int)BUTTON.BTN_START] = 0;
        }
    }
}
