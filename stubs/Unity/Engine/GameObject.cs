// Stand-in for the Unity engine (UnityEngine.GameObject, Component, Behaviour, MonoBehaviour): plain object graph, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using StandIn;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformRef;
        internal bool activeSelfFlag = true;
        internal bool keepOnLoad;   // DontDestroyOnLoad (on roots)
        internal bool isAsset;      // prefab made by the host: in no scene, gets no messages
        internal int sceneIndex;
        string tagName = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
        {
            foreach (Type t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transformRef = rect ? new RectTransform() : new Transform();
            transformRef.go = this;
            this.components.Add(transformRef);
            Engine.Register(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return transformRef; } }
        public bool activeSelf { get { return activeSelfFlag; } internal set { activeSelfFlag = value; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transformRef; t != null; t = t.parentRef) if (!t.go.activeSelfFlag) return false;
                return true;
            }
        }
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        /// <summary>
        /// Any string is accepted as a tag here, and null becomes Untagged. Unity throws for a tag
        /// that is not defined in the tag manager, including in CompareTag and
        /// FindGameObjectWithTag.
        /// </summary>
        public string tag { get { return tagName; } set { tagName = value ?? "Untagged"; } }
        /// <summary>
        /// Any int is kept as the layer. Unity rejects values outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public bool CompareTag(string tag) { return tagName == tag; }
        public SceneManagement.Scene scene { get { return Engine.SceneOf(this); } }

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (!was && now) Engine.Activate(this);
            else if (was && !now) Engine.Deactivate(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("AddComponent: cannot add " + type); return null; }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            if (type == typeof(RectTransform)) { MakeRect(); return transformRef; }
            if (type == typeof(Transform)) return transformRef;
            Component c = AttachNew(type);
            if (activeInHierarchy) Engine.Activate(this, c);
            return c;
        }

        internal Component AttachNew(Type type)
        {
            if (type == typeof(RectTransform)) { MakeRect(); return transformRef; }
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Engine.Register(mb);
            c.OnAttached();
            return c;
        }

        // A plain Transform becomes a RectTransform when a UI component needs one, keeping its place in the tree.
        void MakeRect()
        {
            if (transformRef is RectTransform) return;
            Transform old = transformRef;
            var rt = new RectTransform { go = this, parentRef = old.parentRef };
            old.CopyLayoutTo(rt);
            if (old.parentRef != null) old.parentRef.children[old.parentRef.children.IndexOf(old)] = rt;
            else Engine.ReplaceRoot(old, rt);
            foreach (Transform ch in old.children) { ch.parentRef = rt; rt.children.Add(ch); }
            old.children.Clear();
            components[components.IndexOf(old)] = rt;
            transformRef = rt;
            old.destroyed = true;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (c.GetType().Name == type && !c.destroyed) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); Collect(this, typeof(T), l, false, false, true); return l.ToArray(); }
        public Component[] GetComponents(Type type) { var l = new List<Component>(); Collect(this, type, l, false, false, true); return l.ToArray(); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            Collect(this, type, l, true, includeInactive, false);
            return l.Count > 0 ? l[0] : null;
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(this, typeof(T), l, true, includeInactive, true); return l.ToArray(); }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformRef; t != null; t = t.parentRef)
                if (t.go.activeInHierarchy) { Component c = t.go.GetComponent(typeof(T)); if (c != null) return (T)(object)c; }
            return default(T);
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var l = new List<T>();
            for (Transform t = transformRef; t != null; t = t.parentRef)
                if (includeInactive || t.go.activeInHierarchy) Collect(t.go, typeof(T), l, false, true, true);
            return l.ToArray();
        }

        static void Collect<T>(GameObject g, Type type, List<T> into, bool deep, bool includeInactive, bool all)
        {
            if (!includeInactive && deep && !g.activeInHierarchy) return;
            foreach (Component c in g.components)
                if (type.IsInstanceOfType(c) && !c.destroyed) { into.Add((T)(object)c); if (!all) return; }
            if (!deep) return;
            foreach (Transform ch in g.transformRef.children.ToArray())
            {
                Collect(ch.go, type, into, true, includeInactive, all);
                if (!all && into.Count > 0) return;
            }
        }

        // ---- messages by name ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool any = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) any |= Messages.Send(mb, methodName, value);
            if (!any && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }
        /// <summary>
        /// options is passed down the tree, but every level sends with DontRequireReceiver, so a
        /// missing receiver is never reported. Unity logs an error when RequireReceiver finds no
        /// receiver anywhere.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (Transform ch in transformRef.children.ToArray()) ch.go.BroadcastMessage(methodName, parameter, options);
        }
        /// <summary>
        /// options is ignored here, and each object on the way up is sent the message with
        /// DontRequireReceiver. Unity reports a missing receiver under RequireReceiver.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            for (Transform t = transformRef; t != null; t = t.parentRef) t.go.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject g in Engine.LiveObjects())
                    if (g.name == name && g.activeInHierarchy) return g;
                return null;
            }
            string path = name.TrimStart('/');
            bool rooted = name.StartsWith("/");
            foreach (GameObject g in Engine.LiveObjects())
            {
                if (!g.activeInHierarchy || (rooted && g.transformRef.parentRef != null)) continue;
                string first = path.Split('/')[0];
                if (g.name != first) continue;
                Transform t = path.Length == first.Length ? g.transformRef : g.transformRef.Find(path.Substring(first.Length + 1));
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject g in Engine.LiveObjects()) if (g.tagName == tag && g.activeInHierarchy) return g;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (GameObject g in Engine.LiveObjects()) if (g.tagName == tag && g.activeInHierarchy) l.Add(g);
            return l.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go == null ? null : go.transformRef; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string tag) { return go.CompareTag(tag); }

        internal virtual void OnAttached() { }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public Component GetComponent(string type) { return go.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return go.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return go.GetComponents(type); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return go.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return go.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive = false) { return go.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { go.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(methodName, parameter, options); }
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && go != null && go.activeInHierarchy && !destroyed)
                {
                    if (value) Engine.Wake(mb); else Engine.Sleep(mb);
                }
            }
        }
        public bool isActiveAndEnabled { get { return enabledFlag && go != null && go.activeInHierarchy && !destroyed; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        public bool useGUILayout { get; set; }
        public static void print(object message) { Debug.Log(message); }

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value == null ? 0 : 1) ?? Messages.Find(GetType(), methodName, 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started: no such method on " + GetType().Name); return null; }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return Coroutines.Start(this, (IEnumerator)m.Invoke(this, args), methodName);
        }
        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, routine, null, null); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, null, routine, null); }
        public void StopCoroutine(string methodName) { Coroutines.Stop(this, null, null, methodName); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Engine.CancelInvoke(this, null); }
        public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
        public bool IsInvoking() { return Engine.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
    }

    /// <summary>Finds and calls the engine messages (Awake, Update, OnApplicationPause, ...) by name, whatever their access.</summary>
    internal static class Messages
    {
        const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (cache)
            {
                if (cache.TryGetValue(key, out MethodInfo found)) return found;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(Methods))
                        if (m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition) { found = m; break; }
                    if (found != null) break;
                }
                cache[key] = found;
                return found;
            }
        }

        /// <summary>Calls the message if the behaviour has it; an exception is logged, as the engine does, and the frame goes on.</summary>
        internal static object Call(MonoBehaviour mb, string name, params object[] args)
        {
            MethodInfo m = Find(mb.GetType(), name, args.Length);
            if (m == null) return null;
            return Invoke(mb, m, args);
        }

        internal static bool Has(MonoBehaviour mb, string name) { return Find(mb.GetType(), name, 0) != null; }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        internal static bool Send(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = value == null ? (Find(mb.GetType(), name, 0) ?? Find(mb.GetType(), name, 1)) : (Find(mb.GetType(), name, 1) ?? Find(mb.GetType(), name, 0));
            if (m == null) return false;
            Invoke(mb, m, m.GetParameters().Length == 0 ? new object[0] : new[] { value });
            return true;
        }
    }
}
