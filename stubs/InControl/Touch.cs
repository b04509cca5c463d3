// Stand-in for InControl (on-screen touch controls, TouchManager, SingletonMonoBehavior, InControlInputModule): touch controls feed the "Touch Input Device".
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InControl
{
    /// <summary>The one instance of T: the one in the scene, or a new object made on first use.</summary>
    public abstract class SingletonMonoBehavior<T> : MonoBehaviour where T : MonoBehaviour
    {
        static T instance;
        public static T Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<T>();
                if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }
    }

    public enum TouchControlAnchor { BottomLeft, BottomRight }
    public enum TouchUnitType { Pixels, Percent }

    [Serializable]
    public class TouchSprite
    {
        public Sprite IdleSprite, BusySprite;
        public Sprite[] BusySprites = new Sprite[8]; // the ring's sprite per pressed direction, clockwise from up
        public Color IdleColor = new Color(1, 1, 1, 1), BusyColor = new Color(1, 1, 1, 1);
        public Vector2 Size;
    }

    public abstract class TouchControl : MonoBehaviour
    {
        public enum SnapAngles { None, Eight }

        public TouchControlAnchor Anchor = TouchControlAnchor.BottomLeft;
        public Vector2 Offset;
        public TouchUnitType OffsetUnitType = TouchUnitType.Pixels;

        /// <summary>Where the control sits on the screen, in pixels from the bottom-left corner.</summary>
        internal Vector2 ScreenPosition
        {
            get
            {
                Vector2 o = OffsetUnitType == TouchUnitType.Percent ? new Vector2(Offset.x * Screen.width, Offset.y * Screen.height) : Offset;
                return new Vector2((Anchor == TouchControlAnchor.BottomRight ? Screen.width : 0) + o.x, o.y);
            }
        }

        /// <summary>A finger can reach it: active, and its place is on the screen (layouts park unused buttons past the edge).</summary>
        internal bool Touchable
        {
            get
            {
                Vector2 p = ScreenPosition;
                return isActiveAndEnabled && p.x >= 0 && p.x <= Screen.width && p.y >= 0 && p.y <= Screen.height;
            }
        }

        /// <summary>A touch on a control first brings hidden controls back when a TouchManager allows it; false when it is not taken.</summary>
        internal bool BeginTouch()
        {
            if (!Touchable) return false;
            if (!TouchManager.ControlsEnabled && TouchManager.EnableOnTouch()) TouchManager.ControlsEnabled = true;
            return TouchManager.ControlsEnabled;
        }
    }

    /// <summary>An on-screen button; while pressed its target control of the touch device reads pressed.</summary>
    public class TouchButtonControl : TouchControl, IPointerDownHandler, IPointerUpHandler
    {
        public TouchSprite button = new TouchSprite();
        public InputControlType target = InputControlType.Action1;
        internal bool down, latched; // latched: pressed since the last input update, so a quick tap still counts once

        public bool Press()
        {
            if (!BeginTouch()) return false;
            down = latched = true;
            return true;
        }

        public void Release() { down = false; }

        public void OnPointerDown(PointerEventData eventData) { Press(); }
        public void OnPointerUp(PointerEventData eventData) { Release(); }

        void OnEnable() { TouchManager.buttons.Add(this); }
        void OnDisable() { TouchManager.buttons.Remove(this); down = latched = false; }
    }

    /// <summary>An on-screen stick; its direction (x right, y up, length up to 1) drives the touch device's left stick.</summary>
    public class TouchStickControl : TouchControl, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        public TouchSprite ring = new TouchSprite(), knob = new TouchSprite();
        public SnapAngles snapAngles = SnapAngles.None;
        Vector2 direction, latchedDirection, fed;
        bool down, latched, fedPressed;

        // The state of the current input update.
        public bool IsPressed { get { InputManager.Sync(); return fedPressed; } }
        public Vector2 Direction { get { InputManager.Sync(); return fed; } }

        /// <summary>Puts the finger on the stick, pushed toward `dir` (clamped to length 1, snapped to 45 degrees with SnapAngles.Eight).</summary>
        public bool Press(Vector2 dir)
        {
            if (!down && !BeginTouch()) return false;
            float len = Mathf.Min(1f, dir.magnitude);
            if (len > 0 && snapAngles == SnapAngles.Eight)
            {
                double a = Math.Round(Math.Atan2(dir.y, dir.x) / (Math.PI / 4)) * (Math.PI / 4);
                dir = new Vector2((float)Math.Cos(a), (float)Math.Sin(a));
            }
            else if (len > 0) dir = dir.normalized;
            direction = latchedDirection = dir * len;
            down = latched = true;
            return true;
        }

        public void Release() { down = false; }

        // A drag moves the knob from where the finger went down; a tenth of the screen height is full deflection.
        Vector2 pressAt;
        public void OnPointerDown(PointerEventData eventData) { pressAt = eventData.position; Press(Vector2.zero); }
        public void OnDrag(PointerEventData eventData) { if (down) Press((eventData.position - pressAt) / (0.1f * Screen.height)); }
        public void OnPointerUp(PointerEventData eventData) { Release(); }

        internal Vector2 Feed()
        {
            fedPressed = TouchManager.ControlsEnabled && (down || latched);
            fed = !fedPressed ? Vector2.zero : down ? direction : latchedDirection;
            latched = false;
            return fed;
        }

        void OnEnable() { TouchManager.sticks.Add(this); }
        void OnDisable() { TouchManager.sticks.Remove(this); down = latched = fedPressed = false; fed = Vector2.zero; }
    }

    /// <summary>Owns the touch device; attached to the InputManager while a TouchManager is enabled.</summary>
    public class TouchManager : SingletonMonoBehavior<TouchManager>
    {
        public bool enableControlsOnTouch;

        internal static readonly List<TouchButtonControl> buttons = new List<TouchButtonControl>();
        internal static readonly List<TouchStickControl> sticks = new List<TouchStickControl>();
        static readonly List<TouchManager> live = new List<TouchManager>();

        public static readonly InputDevice Device = new InputDevice("Touch Input Device", new[] {
            InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4,
            InputControlType.Action5, InputControlType.Action6, InputControlType.Action7,
            InputControlType.LeftBumper, InputControlType.RightBumper, InputControlType.LeftTrigger, InputControlType.RightTrigger,
            InputControlType.LeftStickUp, InputControlType.LeftStickDown, InputControlType.LeftStickLeft, InputControlType.LeftStickRight });

        /// <summary>While false the touch controls give no input (a touch may switch them back on, see enableControlsOnTouch).</summary>
        public static bool ControlsEnabled { get; set; } = true;

        /// <summary>The stick on screen now, or null.</summary>
        public static TouchStickControl StickControl { get { return sticks.Count > 0 ? sticks[sticks.Count - 1] : null; } }

        internal static bool EnableOnTouch()
        {
            foreach (TouchManager m in live) if (m.enableControlsOnTouch) return true;
            return false;
        }

        void OnEnable() { live.Add(this); InputManager.AttachDevice(Device); }
        void OnDisable() { live.Remove(this); if (live.Count == 0) InputManager.DetachDevice(Device); }

        // Called by the InputManager at each update, before the devices read their raw values.
        internal static void FeedDevice()
        {
            Device.raw.Clear();
            foreach (TouchButtonControl b in buttons)
            {
                bool on = b.down || b.latched;
                b.latched = false;
                if (on && ControlsEnabled) Device.raw[b.target] = 1f;
            }
            Vector2 d = Vector2.zero;
            foreach (TouchStickControl s in sticks) { Vector2 v = s.Feed(); if (v != Vector2.zero) d = v; }
            if (!ControlsEnabled) return;
            Device.raw[InputControlType.LeftStickRight] = Math.Max(0f, d.x);
            Device.raw[InputControlType.LeftStickLeft] = Math.Max(0f, -d.x);
            Device.raw[InputControlType.LeftStickUp] = Math.Max(0f, d.y);
            Device.raw[InputControlType.LeftStickDown] = Math.Max(0f, -d.y);
        }
    }

    /// <summary>Drives the UI with the active gamepad: left/right follow the selected control's navigation, Action1 clicks it.</summary>
    public class InControlInputModule : MonoBehaviour
    {
        public bool forceModuleActive;
        float lastX;

        void Update()
        {
            InputDevice device = InputManager.ActiveDevice;
            EventSystem es = EventSystem.current;
            if (es == null || device == InputDevice.Null || device == TouchManager.Device) return;
            GameObject selected = es.currentSelectedGameObject;
            Selectable sel = selected == null ? null : selected.GetComponent<Selectable>();
            float x = device.Direction.X;
            int step = x > 0.5f && lastX <= 0.5f ? 1 : x < -0.5f && lastX >= -0.5f ? -1 : 0;
            lastX = x;
            if (sel != null && step != 0)
            {
                Selectable next = step > 0 ? sel.navigation.selectOnRight : sel.navigation.selectOnLeft;
                if (next != null && next.isActiveAndEnabled && next.interactable) es.SetSelectedGameObject(next.gameObject);
            }
            else if (sel is Button button && device.Action1.WasPressed && button.isActiveAndEnabled && button.interactable)
                button.onClick.Invoke();
        }
    }
}
