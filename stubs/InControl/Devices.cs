// Stand-in for InControl (input devices, controls and the InputManager): devices fed by the host, state advanced once per engine frame.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
    // Int-backed: controller presets store these numbers (ControllerConfig casts them back).
    public enum InputControlType
    {
        None = 0,
        LeftStickUp = 1, LeftStickDown = 2, LeftStickLeft = 3, LeftStickRight = 4,
        DPadUp = 5, DPadDown = 6, DPadLeft = 7, DPadRight = 8,
        Action1 = 9, Action2 = 10, Action3 = 11, Action4 = 12, Action5 = 13, Action6 = 14, Action7 = 15,
        LeftBumper = 16, RightBumper = 17, LeftTrigger = 18, RightTrigger = 19,
        Start = 20, Back = 21,
        Command = 22, // alias: pressed whenever Start or Back is
        Button0 = 100, Button1, Button2, Button3, Button4, Button5, Button6, Button7, Button8, Button9,
        Button10, Button11, Button12, Button13, Button14, Button15, Button16, Button17, Button18, Button19,
        Analog0 = 200, Analog1, Analog2, Analog3, Analog4, Analog5, Analog6, Analog7,
    }

    /// <summary>One-axis state: the value of this update and whether it crossed the press threshold since the last one.</summary>
    public class OneAxisInputControl
    {
        const float StateThreshold = 0.1f;
        float value;
        bool state, lastState;
        internal ulong UpdateTick { get; private set; }

        public float Value { get { InputManager.Sync(); return value; } }
        public bool IsPressed { get { InputManager.Sync(); return state; } }
        public bool WasPressed { get { InputManager.Sync(); return state && !lastState; } }
        public bool WasReleased { get { InputManager.Sync(); return !state && lastState; } }

        /// <summary>Takes this update's raw value; true when the control moved or got pressed.</summary>
        internal bool Commit(float v, ulong tick)
        {
            bool moved = v != value;
            lastState = state;
            state = Math.Abs(v) > StateThreshold;
            value = v;
            if (moved || state != lastState) UpdateTick = tick;
            return (moved && v != 0) || (state && !lastState);
        }

        internal void Reset() { value = 0; state = lastState = false; }
    }

    public class InputControl : OneAxisInputControl
    {
        public static readonly InputControl Null = new InputControl(InputControlType.None);
        public string Handle { get; }
        public InputControlType Target { get; }
        public bool State { get { return IsPressed; } }

        public InputControl(InputControlType target)
        {
            Target = target;
            string n = target.ToString();
            // Raw controls of unknown devices carry the handle "Button 3" / "Analog 1".
            foreach (string raw in new[] { "Button", "Analog" })
                if (n.StartsWith(raw) && n.Length > raw.Length && char.IsDigit(n[raw.Length])) n = raw + " " + n.Substring(raw.Length);
            Handle = n;
        }
    }

    public class TwoAxisInputControl
    {
        float x, y;
        public float X { get { InputManager.Sync(); return x; } }
        public float Y { get { InputManager.Sync(); return y; } }
        internal void Set(float nx, float ny) { x = nx; y = ny; }
    }

    public static class Utility
    {
        /// <summary>True for controls that only mirror other controls of the device.</summary>
        public static bool TargetIsAlias(InputControlType target) { return target == InputControlType.Command; }
    }

    public class InputDevice
    {
        public static readonly InputDevice Null = new InputDevice("None", new InputControlType[0]);

        readonly Dictionary<InputControlType, InputControl> map = new Dictionary<InputControlType, InputControl>();
        readonly List<InputControl> list = new List<InputControl>();
        // Raw values as the host (pad) or the touch controls put them; read once per update. A value set and reset
        // between two updates is kept in `taps`, so a quick tap still reads pressed for one update.
        internal readonly Dictionary<InputControlType, float> raw = new Dictionary<InputControlType, float>();
        readonly Dictionary<InputControlType, float> taps = new Dictionary<InputControlType, float>();

        internal void SetRaw(InputControlType t, float v)
        {
            raw[t] = v;
            if (v != 0) taps[t] = v;
        }

        public string Name { get; }
        public bool IsUnknown { get; }
        public bool IsIos10 { get { return false; } }
        internal bool IsAttached { get; set; }
        internal ulong LastInputTick { get; private set; }
        public ReadOnlyCollection<InputControl> Controls { get; }
        public TwoAxisInputControl Direction { get; } = new TwoAxisInputControl();

        public InputDevice(string name, IEnumerable<InputControlType> targets, bool unknown = false)
        {
            Name = name;
            IsUnknown = unknown;
            foreach (InputControlType t in targets) { var c = new InputControl(t); map[t] = c; list.Add(c); }
            Controls = list.AsReadOnly();
        }

        public InputControl GetControl(InputControlType target)
        {
            return map.TryGetValue(target, out InputControl c) ? c : InputControl.Null;
        }

        public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
        public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
        public InputControl Action3 { get { return GetControl(InputControlType.Action3); } }
        public InputControl Action4 { get { return GetControl(InputControlType.Action4); } }
        public InputControl Action5 { get { return GetControl(InputControlType.Action5); } }
        public InputControl Action6 { get { return GetControl(InputControlType.Action6); } }
        public InputControl Action7 { get { return GetControl(InputControlType.Action7); } }
        public InputControl LeftBumper { get { return GetControl(InputControlType.LeftBumper); } }
        public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }
        public InputControl LeftTrigger { get { return GetControl(InputControlType.LeftTrigger); } }
        public InputControl RightTrigger { get { return GetControl(InputControlType.RightTrigger); } }

        float Raw(InputControlType t)
        {
            if (raw.TryGetValue(t, out float v) && v != 0) return v;
            return taps.TryGetValue(t, out v) ? v : 0f;
        }

        internal void Update(ulong tick)
        {
            bool input = false;
            foreach (InputControl c in list)
            {
                float v = Raw(c.Target);
                if (c.Target == InputControlType.Command) v = Math.Max(v, Math.Max(Raw(InputControlType.Start), Raw(InputControlType.Back)));
                input |= c.Commit(v, tick);
            }
            // The d-pad wins over the left stick; right and up are positive.
            float x = Raw(InputControlType.DPadRight) - Raw(InputControlType.DPadLeft);
            float y = Raw(InputControlType.DPadUp) - Raw(InputControlType.DPadDown);
            if (x == 0 && y == 0)
            {
                x = Raw(InputControlType.LeftStickRight) - Raw(InputControlType.LeftStickLeft);
                y = Raw(InputControlType.LeftStickUp) - Raw(InputControlType.LeftStickDown);
            }
            Direction.Set(Math.Clamp(x, -1f, 1f), Math.Clamp(y, -1f, 1f));
            taps.Clear();
            if (input) LastInputTick = tick;
        }

        internal void Clear() { raw.Clear(); taps.Clear(); foreach (InputControl c in list) c.Reset(); Direction.Set(0, 0); }
    }

    public static class InputManager
    {
        static readonly List<InputDevice> devices = new List<InputDevice>();
        internal static readonly List<PlayerActionSet> playerActionSets = new List<PlayerActionSet>();
        static InputDevice activeDevice;
        static ulong tick;
        static long syncedFrame = long.MinValue;

        /// <summary>The attached device that had input last; InputDevice.Null until one has.</summary>
        public static InputDevice ActiveDevice { get { Sync(); return activeDevice ?? InputDevice.Null; } }

        internal static void AttachDevice(InputDevice d)
        {
            if (d.IsAttached) return;
            d.IsAttached = true;
            devices.Add(d);
        }

        internal static void DetachDevice(InputDevice d)
        {
            if (!d.IsAttached) return;
            d.IsAttached = false;
            devices.Remove(d);
            d.Clear();
            if (activeDevice == d) activeDevice = null;
        }

        // Input advances once per engine frame, at the frame's start before any script's Update (a posted action that
        // posts itself again), or on the first read of a frame that comes earlier (scene loading before the first frame).
        static InputManager() { StandIn.Engine.Post(EachFrame); }
        static void EachFrame() { Sync(); StandIn.Engine.Post(EachFrame); }

        internal static void Sync()
        {
            long frame = UnityEngine.Time.frameCount;
            if (frame == syncedFrame) return;
            syncedFrame = frame;
            Update();
        }

        static void Update()
        {
            tick++;
            TouchManager.FeedDevice();
            foreach (InputDevice d in devices)
            {
                d.Update(tick);
                if (d.LastInputTick == tick && (activeDevice == null || activeDevice.LastInputTick != tick)) activeDevice = d;
            }
            foreach (PlayerActionSet set in playerActionSets.ToArray()) set.Update(tick, activeDevice ?? InputDevice.Null);
        }
    }
}
