// Stand-in for the Unity engine's input and event system dispatch (what a finger on the screen does to uGUI), for the host: StandIn.UI.Tap, Drag, SetValue.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
    public static class UI
    {
        /// <summary>
        /// A touch press and release on `target`, in the order uGUI sends them: enter, down, up, click, exit.
        /// Down goes to the nearest object (target or a parent) with an enabled IPointerDownHandler, click to the
        /// nearest with an IPointerClickHandler; click is sent only when both are the same object, as with a real
        /// press. False when the object is missing or inactive, or nothing handles the press.
        /// </summary>
        public static bool Tap(GameObject target)
        {
            if (target == null || !target.activeInHierarchy) return false;
            PointerEventData data = Press(target, Center(target));
            GameObject down = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            GameObject click = Nearest(target, typeof(IPointerClickHandler));
            GameObject press = down != null ? down : click;
            data.pointerPress = press;
            if (press != null)
            {
                Execute<IPointerUpHandler>(press, h => h.OnPointerUp(data));
                if (press == click) Execute<IPointerClickHandler>(click, h => h.OnPointerClick(data));
            }
            Exit(target, data);
            return press != null;
        }

        /// <summary>
        /// A touch that presses on `target` at `from`, moves in a few steps to `to` and lifts: enter, down, begin drag,
        /// drag per step, up, end drag, exit. The drag events go to the nearest object (target or a parent) that has
        /// any drag handler. No click follows a drag. False when the object is missing or inactive, or nothing handles the drag.
        /// </summary>
        public static bool Drag(GameObject target, Vector2 from, Vector2 to)
        {
            if (target == null || !target.activeInHierarchy) return false;
            PointerEventData data = Press(target, from);
            data.pointerPress = ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            GameObject drag = Nearest(target, typeof(IBeginDragHandler), typeof(IDragHandler), typeof(IEndDragHandler));
            data.pointerDrag = drag;
            const int steps = 4;
            Vector2 last = from;
            for (int i = 1; i <= steps && drag != null; i++)
            {
                Vector2 p = new Vector2(from.x + (to.x - from.x) * i / steps, from.y + (to.y - from.y) * i / steps);
                data.position = p;
                data.delta = new Vector2(p.x - last.x, p.y - last.y);
                last = p;
                if (i == 1)
                {
                    data.dragging = true;
                    Execute<IBeginDragHandler>(drag, h => h.OnBeginDrag(data));
                }
                Execute<IDragHandler>(drag, h => h.OnDrag(data));
            }
            data.delta = new Vector2(0f, 0f);
            if (data.pointerPress != null) Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
            if (drag != null) Execute<IEndDragHandler>(drag, h => h.OnEndDrag(data));
            data.dragging = false;
            Exit(target, data);
            return drag != null || data.pointerPress != null;
        }

        /// <summary>
        /// Enters a value the way a player does on the control of `target`: an InputField gets the text and then
        /// ends editing; a Dropdown picks the option with that index or text; a Slider moves to the number; a
        /// Toggle is set to true/false. Only active, interactable controls take it. False when none did.
        /// </summary>
        public static bool SetValue(GameObject target, string value)
        {
            if (target == null || !target.activeInHierarchy) return false;
            InputField field = target.GetComponent<InputField>();
            if (Usable(field))
            {
                field.text = value;
                field.onEndEdit.Invoke(field.text);
                return true;
            }
            Dropdown dropdown = target.GetComponent<Dropdown>();
            if (Usable(dropdown))
            {
                int index;
                if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                    index = dropdown.options.FindIndex(o => o.text == value);
                if (index < 0 || index >= dropdown.options.Count) return false;
                dropdown.value = index;
                return true;
            }
            Slider slider = target.GetComponent<Slider>();
            float number;
            if (Usable(slider) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                slider.value = number;
                return true;
            }
            Toggle toggle = target.GetComponent<Toggle>();
            bool on;
            if (Usable(toggle) && bool.TryParse(value, out on))
            {
                toggle.isOn = on;
                return true;
            }
            return false;
        }

        static bool Usable(Selectable s) { return s != null && s.IsActive() && s.IsInteractable(); }

        static PointerEventData Press(GameObject target, Vector2 at)
        {
            PointerEventData data = new PointerEventData(EventSystem.current)
            {
                pointerId = 0,
                button = PointerEventData.InputButton.Left,
                position = at,
                pressPosition = at,
            };
            for (Transform t = target.transform; t != null; t = t.parent)
                Execute<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
            return data;
        }

        static void Exit(GameObject target, PointerEventData data)
        {
            for (Transform t = target.transform; t != null; t = t.parent)
                if (t.gameObject != null) Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
        }

        /// <summary>The middle of the object's rectangle (screen-space canvas: world is screen).</summary>
        static Vector2 Center(GameObject target)
        {
            RectTransform rt = target.transform as RectTransform;
            if (rt == null) return new Vector2(target.transform.position.x, target.transform.position.y);
            Vector3[] corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            return new Vector2((corners[0].x + corners[2].x) / 2f, (corners[0].y + corners[2].y) / 2f);
        }

        /// <summary>The components of `go` that implement T and are enabled (components that are not Behaviours always are).</summary>
        static List<T> Handlers<T>(GameObject go) where T : class
        {
            List<T> list = new List<T>();
            if (go == null || !go.activeInHierarchy) return list;
            foreach (Component c in go.GetComponents<Component>())
            {
                T h = c as T;
                Behaviour b = c as Behaviour;
                if (h != null && (b == null || b.isActiveAndEnabled)) list.Add(h);
            }
            return list;
        }

        static bool Execute<T>(GameObject go, Action<T> call) where T : class
        {
            List<T> handlers = Handlers<T>(go);
            foreach (T h in handlers) call(h);
            return handlers.Count > 0;
        }

        static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, call)) return t.gameObject;
            return null;
        }

        static GameObject Nearest(GameObject go, params Type[] kinds)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (Type k in kinds)
                    if (Handlers<object>(t.gameObject).Exists(h => k.IsInstanceOfType(h))) return t.gameObject;
            return null;
        }
    }
}
