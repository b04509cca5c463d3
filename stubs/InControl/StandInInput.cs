// Stand-in support for the InControl stand-in, not part of any SDK: the host's gamepad and touch-control hands.
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;

namespace StandIn
{
    /// <summary>
    /// One gamepad, named by the setting "gamepadName" (default "Gamepad"; "Unknown Device" makes it a device with no
    /// profile: raw Button0..19 and Analog0..7 controls). Pressing attaches it. A press that is released before the
    /// next input update still reads pressed for that one update.
    /// </summary>
    public static class Pad
    {
        static InputDevice device;

        public static InputDevice Device
        {
            get
            {
                if (device != null) return device;
                string name = Settings.Get("gamepadName", "Gamepad");
                bool unknown = name == "Unknown Device";
                var targets = new List<InputControlType>();
                foreach (InputControlType t in Enum.GetValues(typeof(InputControlType)))
                {
                    bool raw = t >= InputControlType.Button0;
                    if (t != InputControlType.None && raw == unknown) targets.Add(t);
                }
                device = new InputDevice(name, targets, unknown);
                return device;
            }
        }

        public static bool Attached { get { return device != null && device.IsAttached; } }
        public static void Attach() { InputManager.AttachDevice(Device); }
        public static void Detach() { if (device != null) InputManager.DetachDevice(device); }

        public static void Press(InputControlType control) { Set(control, 1f); }
        public static void Release(InputControlType control) { Set(control, 0f); }

        /// <summary>Puts a control at a value (-1..1 for an analog, 0..1 for a button).</summary>
        public static void Set(InputControlType control, float value)
        {
            Attach();
            Device.SetRaw(control, value);
        }

        /// <summary>The control names the host may type ("Action1", "DPadLeft", "Button13", ...).</summary>
        public static InputControlType Parse(string name) { return (InputControlType)Enum.Parse(typeof(InputControlType), name, true); }
    }

    /// <summary>A finger on InControl's on-screen controls (the host can also reach them with StandIn.UI.Tap / Drag).</summary>
    public static class TouchControls
    {
        static T Named<T>(string name) where T : TouchControl
        {
            foreach (T c in UnityEngine.Object.FindObjectsOfType<T>()) if (c.name == name) return c;
            return null;
        }

        /// <summary>Presses the on-screen button on the object of that name; false when missing, off screen or controls are off.</summary>
        public static bool Press(string name) { TouchButtonControl b = Named<TouchButtonControl>(name); return b != null && b.Press(); }
        public static bool Release(string name) { TouchButtonControl b = Named<TouchButtonControl>(name); b?.Release(); return b != null; }

        /// <summary>Holds the stick toward (x, y); Release(stick) lets go.</summary>
        public static bool Stick(string name, float x, float y) { TouchStickControl s = Named<TouchStickControl>(name); return s != null && s.Press(new Vector2(x, y)); }
        public static bool ReleaseStick(string name) { TouchStickControl s = Named<TouchStickControl>(name); s?.Release(); return s != null; }
    }
}
