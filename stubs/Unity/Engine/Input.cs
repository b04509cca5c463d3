// Stand-in for the Unity engine (UnityEngine.Input, KeyCode, Touch): keys, mouse and touches fed by the host through StandIn.Engine.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Holds only part of Unity's KeyCode members.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, Menu = 319,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6,
        JoystickButton7, JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13,
        JoystickButton14, JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
    public enum TouchType { Direct = 0, Indirect = 1, Stylus = 2 }
    public enum TouchScreenKeyboardType { Default = 0, ASCIICapable = 1, NumbersAndPunctuation = 2, URL = 3, NumberPad = 4, PhonePad = 5, NamePhonePad = 6, EmailAddress = 7, Social = 9, Search = 10 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> queuedDown = new HashSet<KeyCode>(), queuedUp = new HashSet<KeyCode>();
        internal static readonly List<Touch> touchList = new List<Touch>();
        internal static Vector3 mouse;
        internal static readonly object gate = new object();

        internal static void NextFrame()
        {
            lock (gate)
            {
                down.Clear(); up.Clear();
                down.UnionWith(queuedDown); up.UnionWith(queuedUp);
                queuedDown.Clear(); queuedUp.Clear();
            }
        }

        public static bool GetKey(KeyCode key) { lock (gate) return held.Contains(key) || down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { lock (gate) return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { lock (gate) return up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyOf(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyOf(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyOf(name)); }
        static KeyCode KeyOf(string name)
        {
            if (name == "escape") return KeyCode.Escape;
            if (name == "return" || name == "enter") return KeyCode.Return;
            // A name that is neither a KeyCode member name nor escape, return or enter gives
            // KeyCode.None here, so the string overloads return false, whereas Unity throws an
            // ArgumentException for an unknown key name. This also means Unity names with a space,
            // such as "left shift", give false here.
            return Enum.TryParse(name, true, out KeyCode k) ? k : KeyCode.None;
        }

        public static bool anyKey { get { lock (gate) return held.Count > 0 || down.Count > 0; } }
        public static bool anyKeyDown { get { lock (gate) return down.Count > 0; } }

        // The default input-manager buttons and axes.
        static KeyCode[] Button(string name)
        {
            switch (name)
            {
                case "Cancel": return new[] { KeyCode.Escape };
                case "Submit": return new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space };
                case "Jump": return new[] { KeyCode.Space };
                case "Fire1": return new[] { KeyCode.LeftControl, KeyCode.Mouse0 };
                case "Fire2": return new[] { KeyCode.LeftAlt, KeyCode.Mouse1 };
                default: throw new ArgumentException("Input Button " + name + " is not setup.");
            }
        }
        public static bool GetButton(string name) { foreach (KeyCode k in Button(name)) if (GetKey(k)) return true; return false; }
        public static bool GetButtonDown(string name) { foreach (KeyCode k in Button(name)) if (GetKeyDown(k)) return true; return false; }
        public static bool GetButtonUp(string name) { foreach (KeyCode k in Button(name)) if (GetKeyUp(k)) return true; return false; }
        public static float GetAxisRaw(string name)
        {
            switch (name)
            {
                case "Horizontal": return (GetKey(KeyCode.RightArrow) || GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.LeftArrow) || GetKey(KeyCode.A) ? 1 : 0);
                case "Vertical": return (GetKey(KeyCode.UpArrow) || GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.DownArrow) || GetKey(KeyCode.S) ? 1 : 0);
                // Any other axis name, including Unity's default mouse axes, gives 0 here, whereas
                // Unity throws an ArgumentException for an axis that is not set up.
                default: return 0;
            }
        }
        /// <summary>
        /// There is no smoothing here: the value jumps straight to -1, 0 or 1, unlike Unity, whose
        /// GetAxis eases toward the raw value over several frames.
        /// </summary>
        public static float GetAxis(string name) { return GetAxisRaw(name); }

        public static Vector3 mousePosition { get { lock (gate) return mouse; } }
        /// <summary>
        /// Always false here, whereas Unity reports whether a mouse is attached.
        /// </summary>
        public static bool mousePresent { get { return false; } }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        public static int touchCount { get { lock (gate) return touchList.Count; } }
        public static Touch GetTouch(int index) { lock (gate) return touchList[index]; }
        public static Touch[] touches { get { lock (gate) return touchList.ToArray(); } }
        public static bool touchSupported { get { return true; } }
        public static bool touchPressureSupported { get { return false; } }
        /// <summary>
        /// Setting this changes nothing here, and every touch passed to SetTouches is still
        /// reported, while Unity reports only one touch when it is false.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Always empty here, unlike Unity, which returns the characters typed during the frame.
        /// </summary>
        public static string inputString { get { return ""; } }
    }
}

namespace StandIn
{
    using UnityEngine;

    public static partial class Engine
    {
        /// <summary>The key goes down: GetKeyDown is true in the next frame, GetKey until ReleaseKey.</summary>
        public static void PressKey(KeyCode key)
        {
            lock (Input.gate) { Input.held.Add(key); Input.queuedDown.Add(key); }
        }

        /// <summary>The key goes up: GetKeyUp is true in the next frame.</summary>
        public static void ReleaseKey(KeyCode key)
        {
            lock (Input.gate) { Input.held.Remove(key); Input.queuedUp.Add(key); }
        }

        /// <summary>The pointer moves to a screen position (pixels, origin bottom left).</summary>
        public static void SetMouse(Vector2 position) { lock (Input.gate) Input.mouse = new Vector3(position.x, position.y, 0); }

        /// <summary>The fingers on the screen from the next frame on (an empty list lifts them all).</summary>
        public static void SetTouches(params Touch[] touches)
        {
            lock (Input.gate) { Input.touchList.Clear(); Input.touchList.AddRange(touches); }
        }
    }
}
