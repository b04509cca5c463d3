// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform, RectTransformUtility): the parent/child tree and plain 2D/3D layout maths.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        internal virtual void CopyLayoutTo(Transform t) { t.localRot = localRot; t.localScl = localScl; t.localPosition = localPosition; }

        public virtual Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }
        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        // world position, rotation and scale in one walk up the tree
        internal void World(out Vector3 p, out Quaternion r, out Vector3 s)
        {
            if (parentRef == null) { p = localPosition; r = localRot; s = localScl; return; }
            parentRef.World(out Vector3 pp, out Quaternion pr, out Vector3 ps);
            p = pp + pr * Vector3.Scale(ps, localPosition);
            r = pr * localRot;
            s = Vector3.Scale(ps, localScl);
        }

        public Vector3 position
        {
            get { World(out Vector3 p, out Quaternion r, out Vector3 s); return p; }
            set { localPosition = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { World(out Vector3 p, out Quaternion r, out Vector3 s); return r; }
            set { localRot = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { World(out Vector3 p, out Quaternion r, out Vector3 s); return s; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 v) { World(out Vector3 p, out Quaternion r, out Vector3 s); return p + r * Vector3.Scale(s, v); }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 v)
        {
            World(out Vector3 p, out Quaternion r, out Vector3 s);
            v = Quaternion.Inverse(r) * (v - p);
            return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public void Translate(Vector3 t) { position += rotation * t; }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 euler) { localRot = localRot * Quaternion.Euler(euler); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

        // ---- tree ----
        public Transform parent { get { return parentRef; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentRef) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        /// <summary>A direct child by name, or a path of names ("a/b/c").</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children) if (c.go.name == part && !c.destroyed) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string n) { return Find(n); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRef) return;
            if (p != null && p.IsChildOf(this)) { Debug.LogError("SetParent: a transform cannot be its own ancestor"); return; }
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool was = go.activeInHierarchy;
            Detach();
            AttachTo(p);
            if (p != null && (go.isAsset != p.go.isAsset)) Engine.MarkAsset(go, p.go.isAsset);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(ps.x == 0 ? 0 : ws.x / ps.x, ps.y == 0 ? 0 : ws.y / ps.y, ps.z == 0 ? 0 : ws.z / ps.z);
            }
            bool now = go.activeInHierarchy;
            if (!was && now) Engine.Activate(go);
            else if (was && !now) Engine.Deactivate(go);
        }

        internal void Detach()
        {
            if (parentRef != null) parentRef.children.Remove(this);
            else Engine.RemoveRoot(this);
            parentRef = null;
        }

        internal void AttachTo(Transform p)
        {
            parentRef = p;
            if (p != null) p.children.Add(this);
            else Engine.AddRoot(this);
        }

        List<Transform> Siblings { get { return parentRef != null ? parentRef.children : Engine.Roots(this); } }
        public int GetSiblingIndex() { return Math.Max(0, Siblings.IndexOf(this)); }
        public void SetSiblingIndex(int index)
        {
            List<Transform> s = Siblings;
            if (!s.Remove(this)) return;
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public void DetachChildren() { foreach (Transform c in children.ToArray()) c.SetParent(null); }
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        Vector2 anchored, size, aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f);
        float z;

        internal override void CopyLayoutTo(Transform t)
        {
            if (!(t is RectTransform r)) { base.CopyLayoutTo(t); return; }
            r.localRot = localRot; r.localScl = localScl;
            r.anchored = anchored; r.size = size; r.aMin = aMin; r.aMax = aMax; r.piv = piv; r.z = z;
        }

        // The parent's rect in the parent's own space; a root rect sits in a screen-sized area.
        Rect ParentRect
        {
            get
            {
                if (parentRef is RectTransform p) return p.rect;
                return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
            }
        }
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 a = new Vector2(Mathf.Lerp(aMin.x, aMax.x, piv.x), Mathf.Lerp(aMin.y, aMax.y, piv.y));
                return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 r = AnchorReference; return new Vector3(r.x + anchored.x, r.y + anchored.y, z); }
            set { Vector2 r = AnchorReference; anchored = new Vector2(value.x - r.x, value.y - r.y); z = value.z; }
        }
        public Vector2 anchoredPosition { get { return anchored; } set { anchored = value; } }
        public Vector3 anchoredPosition3D { get { return new Vector3(anchored.x, anchored.y, z); } set { anchored = value; z = value.z; } }
        public Vector2 sizeDelta { get { return size; } set { size = value; } }
        public Vector2 anchorMin { get { return aMin; } set { aMin = value; } }
        public Vector2 anchorMax { get { return aMax; } set { aMax = value; } }
        public Vector2 pivot { get { return piv; } set { piv = value; } }
        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                Vector2 s = new Vector2(size.x + pr.width * (aMax.x - aMin.x), size.y + pr.height * (aMax.y - aMin.y));
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }
        public Vector2 offsetMin
        {
            get { return anchored - Vector2.Scale(size, piv); }
            set { Vector2 d = value - offsetMin; size -= d; anchored += Vector2.Scale(d, Vector2.one - piv); }
        }
        public Vector2 offsetMax
        {
            get { return anchored + Vector2.Scale(size, Vector2.one - piv); }
            set { Vector2 d = value - offsetMax; size += d; anchored += Vector2.Scale(d, piv); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float s)
        {
            Rect pr = ParentRect;
            int i = (int)axis;
            float parentSize = i == 0 ? pr.width : pr.height;
            Vector2 v = size;
            v[i] = s - parentSize * (aMax[i] - aMin[i]);
            size = v;
        }
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float s)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float a = end ? 1 : 0;
            Vector2 mn = aMin, mx = aMax, sd = size, ap = anchored;
            mn[i] = a; mx[i] = a; sd[i] = s;
            ap[i] = end ? -inset - s * (1 - piv[i]) : inset + s * piv[i];
            aMin = mn; aMax = mx; size = sd; anchored = ap;
        }

        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }

    public static class RectTransformUtility
    {
        static Vector3 ScreenToWorld(Vector2 screenPoint, Camera cam)
        {
            return cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(ScreenToWorld(screenPoint, cam));
            return true;
        }
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = ScreenToWorld(screenPoint, cam);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 p);
            return rect.rect.Contains(p);
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }
}
