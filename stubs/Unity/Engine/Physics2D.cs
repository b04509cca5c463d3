// Stand-in for the Unity engine's 2D physics messages (UnityEngine.CircleCollider2D): circle overlaps raise OnCollisionEnter2D/Stay2D/Exit2D, and the mouse on a collider under the main camera raises OnMouseDown/Drag/Up.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    /// <summary>A circle of `radius` local units around its object, scaled with it.</summary>
    public sealed class CircleCollider2D : Behaviour
    {
        public float radius = 0.5f;

        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); } }
        internal bool Live { get { return isActiveAndEnabled; } }
        internal bool Contains(Vector3 p) { Vector3 c = transform.position; float dx = p.x - c.x, dy = p.y - c.y; return dx * dx + dy * dy <= WorldRadius * WorldRadius; }

        internal override void OnAttached() { Physics2DLoop.Ensure(); }
    }

    /// <summary>Runs at the start of each frame (before Update): contacts, then the mouse.</summary>
    static class Physics2DLoop
    {
        static bool posted;
        static readonly HashSet<(CircleCollider2D, CircleCollider2D)> contacts = new HashSet<(CircleCollider2D, CircleCollider2D)>();
        static CircleCollider2D pressed;

        internal static void Ensure() { if (!posted) { posted = true; Engine.Post(Step); } }

        static void Step()
        {
            Engine.Post(Step);
            var all = Engine.FindAll(typeof(CircleCollider2D)).Cast<CircleCollider2D>().Where(c => c.Live).ToList();
            var now = new HashSet<(CircleCollider2D, CircleCollider2D)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if (Vector3.Distance(all[i].transform.position, all[j].transform.position) < all[i].WorldRadius + all[j].WorldRadius) now.Add((all[i], all[j]));
            foreach (var p in now) Tell(p, contacts.Contains(p) ? "OnCollisionStay2D" : "OnCollisionEnter2D");
            foreach (var p in contacts.Where(p => !now.Contains(p)).ToList()) Tell(p, "OnCollisionExit2D");
            contacts.Clear();
            contacts.UnionWith(now);

            Camera cam = Camera.main;
            if (cam == null) return;
            if (Input.GetMouseButtonDown(0))
            {
                Vector3 at = cam.ScreenToWorldPoint(Input.mousePosition);
                pressed = all.LastOrDefault(c => c.Contains(at));
                pressed?.gameObject.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
            }
            else if (pressed != null && Input.GetMouseButton(0)) pressed.gameObject.SendMessage("OnMouseDrag", null, SendMessageOptions.DontRequireReceiver);
            if (pressed != null && Input.GetMouseButtonUp(0))
            {
                pressed.gameObject.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
                pressed = null;
            }
        }

        static void Tell((CircleCollider2D a, CircleCollider2D b) p, string message)
        {
            if (p.a != null && p.a.gameObject != null) p.a.gameObject.SendMessage(message, new Collision2D { gameObject = p.b.gameObject }, SendMessageOptions.DontRequireReceiver);
            if (p.b != null && p.b.gameObject != null) p.b.gameObject.SendMessage(message, new Collision2D { gameObject = p.a.gameObject }, SendMessageOptions.DontRequireReceiver);
        }
    }
}

namespace StandIn
{
    using UnityEngine;

    /// <summary>A finger (the mouse) on an object with a 2D collider, seen through the main camera.</summary>
    public static class Pointer
    {
        public static GameObject Find(string name)
        {
            return Engine.FindAll(typeof(CircleCollider2D)).Cast<CircleCollider2D>().Where(c => c.Live && string.Equals(c.name, name, StringComparison.OrdinalIgnoreCase))
                .Select(c => c.gameObject).LastOrDefault();
        }

        static Vector2 ScreenOf(GameObject g) { Vector3 s = Camera.main.WorldToScreenPoint(g.transform.position); return new Vector2(s.x, s.y); }

        /// <summary>A quick press and release on the object.</summary>
        public static void Click(GameObject g)
        {
            Engine.SetMouse(ScreenOf(g));
            Engine.PressKey(KeyCode.Mouse0);
            Engine.Frame();
            Engine.ReleaseKey(KeyCode.Mouse0);
            Engine.Frame();
        }

        /// <summary>Presses on the object, moves by (dx, dy) screen pixels in steps and lets go, taking a finger's time (0.3 s).</summary>
        public static void Drag(GameObject g, float dx, float dy)
        {
            Vector2 from = ScreenOf(g);
            Engine.SetMouse(from);
            Engine.PressKey(KeyCode.Mouse0);
            Engine.Frame();
            const int steps = 10;
            for (int i = 1; i <= steps; i++)
            {
                Engine.SetMouse(new Vector2(from.x + dx * i / steps, from.y + dy * i / steps));
                Engine.Frame();
                System.Threading.Thread.Sleep(30);
            }
            Engine.ReleaseKey(KeyCode.Mouse0);
            Engine.Frame();
        }
    }
}
