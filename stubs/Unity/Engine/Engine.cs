// Stand-in for the Unity engine's player loop (not a Unity API): the host registers scenes and prefabs, then drives frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static partial class Engine
    {
        /// <summary>Seconds per frame: fixed, so a run repeats exactly.</summary>
        public const float FrameStep = 1f / 30f;

        /// <summary>Called for every MonoBehaviour just before its Awake (the Zenject stand-in fills [Inject] fields).</summary>
        public static Action<MonoBehaviour> Injector;
        public static bool QuitRequested { get; internal set; }
        public static readonly List<string> OpenedUrls = new List<string>();

        internal static int suspended;          // > 0: building a scene or a clone; no messages yet
        internal static int assetMode;          // > 0: new GameObjects are prefabs (assets)
        internal static bool inFrame, inEndOfFrame;

        static readonly List<GameObject> all = new List<GameObject>();
        static readonly List<Transform> roots = new List<Transform>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        static bool quitSent;

        class Invocation { public MonoBehaviour mb; public string method; public double due; public float repeat; public bool gone; }

        // ---------------- scenes ----------------
        internal static readonly List<KeyValuePair<string, Action>> scenes = new List<KeyValuePair<string, Action>>();
        internal static int activeHandle, activeIndex = -1, loadingHandle;
        static int pendingLoad = -1;
        static bool building;
        static readonly List<GameObject> born = new List<GameObject>();   // made while a scene is built: woken after it
        static readonly List<KeyValuePair<int, AsyncOperation>> asyncLoads = new List<KeyValuePair<int, AsyncOperation>>();

        /// <summary>Adds a scene at the next build index; build creates its GameObjects.</summary>
        public static void RegisterScene(string name, Action build) { scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        internal static void RequestLoad(int index)
        {
            if (inFrame) pendingLoad = index; else LoadNow(index);
        }

        internal static AsyncOperation RequestLoadAsync(int index)
        {
            var op = new AsyncOperation();
            asyncLoads.Add(new KeyValuePair<int, AsyncOperation>(index, op));
            return op;
        }

        static void LoadNow(int index)
        {
            bool first = activeIndex < 0;
            foreach (Transform r in roots.ToArray())
                if (!r.go.keepOnLoad) DestroyNow(r.go);
            activeHandle = ++loadingHandle;
            activeIndex = index;
            Time.levelStart = Time.scaled;
            suspended++;
            building = true;
            try { scenes[index].Value?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { suspended--; building = false; }
            GameObject[] made = born.ToArray();
            born.Clear();
            foreach (GameObject g in made)
                if (g.activeInHierarchy && !g.destroyed) Activate(g);
            DestroyDue(); // what destroyed itself while waking (a duplicate singleton) is gone before any Start
            Scene s = SceneManager.GetActiveScene();
            Console.Error.WriteLine("[engine] scene " + s.name + " loaded");
            if (first) return;
            SceneManager.RaiseLoaded(s);
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Messages.Call(mb, "OnLevelWasLoaded", index);
        }

        internal static Scene SceneOf(GameObject go)
        {
            GameObject root = go.transform.root.gameObject;
            return root.keepOnLoad ? new Scene(-1, -1) : new Scene(root.sceneIndex, root.sceneIndex == activeHandle ? activeIndex : -1);
        }

        internal static GameObject[] RootsOf(int handle)
        {
            var l = new List<GameObject>();
            foreach (Transform r in roots)
                if (!r.go.destroyed && (handle == -1 ? r.go.keepOnLoad : !r.go.keepOnLoad && r.go.sceneIndex == handle)) l.Add(r.go);
            return l.ToArray();
        }

        // ---------------- prefabs ----------------
        /// <summary>Builds a prefab: every GameObject made inside fill is an asset (in no scene, no messages, not found by Find).</summary>
        public static GameObject Prefab(string name, Action<GameObject> fill)
        {
            assetMode++;
            try { var go = new GameObject(name); fill?.Invoke(go); return go; }
            finally { assetMode--; }
        }

        /// <summary>Resources.Load(path) answers with this prefab (or the component asked for on it).</summary>
        public static void RegisterPrefab(string path, GameObject prefab)
        {
            MarkAsset(prefab, true);
            prefabs[path.Replace('\\', '/')] = prefab;
        }

        internal static GameObject FindPrefab(string path)
        {
            return prefabs.TryGetValue(path.Replace('\\', '/'), out GameObject g) ? g : null;
        }

        internal static void MarkAsset(GameObject go, bool asset)
        {
            if (go.isAsset == asset) return;
            go.isAsset = asset;
            if (asset) { all.Remove(go); roots.Remove(go.transform); }
            else { all.Add(go); if (go.transform.parentRef == null) roots.Add(go.transform); }
            foreach (Transform c in go.transform.children) MarkAsset(c.go, asset);
        }

        // ---------------- registry ----------------
        internal static void Register(GameObject go)
        {
            go.isAsset = assetMode > 0;
            go.sceneIndex = activeHandle;
            if (go.isAsset) return;
            if (building) born.Add(go);
            all.Add(go);
            roots.Add(go.transform);
        }
        internal static void Register(MonoBehaviour mb) { behaviours.Add(mb); }
        internal static void AddRoot(Transform t) { if (!t.go.isAsset && !roots.Contains(t)) roots.Add(t); }
        internal static void RemoveRoot(Transform t) { roots.Remove(t); }
        internal static void ReplaceRoot(Transform old, Transform now) { int i = roots.IndexOf(old); if (i >= 0) roots[i] = now; }
        internal static List<Transform> Roots(Transform t) { return roots; }

        static bool Hidden(GameObject g)
        {
            for (Transform t = g.transform; t != null; t = t.parentRef) if (t.go.hidden || t.go.destroyed) return true;
            return false;
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject g in all.ToArray()) if (!g.destroyed && !Hidden(g)) yield return g;
        }

        /// <summary>Active objects (or their components) of a type, as FindObjectOfType sees them.</summary>
        internal static IEnumerable<Object> FindAll(Type type)
        {
            foreach (GameObject g in LiveObjects())
            {
                if (!g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) { yield return g; continue; }
                foreach (Component c in g.components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.destroyed && !c.hidden) yield return c;
            }
        }

        // ---------------- lifecycle ----------------
        internal static void Activate(GameObject go)
        {
            if (suspended > 0 || go.isAsset || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!go.activeInHierarchy || go.destroyed) return;
                if (c is MonoBehaviour mb && !mb.destroyed) WakeUp(mb);
            }
            foreach (Transform ch in go.transform.children.ToArray())
                if (ch.go.activeSelf && go.activeInHierarchy) Activate(ch.go);
        }

        internal static void Activate(GameObject go, Component c)
        {
            if (suspended > 0 || go.isAsset || !(c is MonoBehaviour mb)) return;
            WakeUp(mb);
        }

        static void WakeUp(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                try { Injector?.Invoke(mb); } catch (Exception e) { Debug.LogException(e); }
                Messages.Call(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.destroyed && mb.go.activeInHierarchy) Wake(mb);
        }

        /// <summary>OnEnable, and Start queued for the next frame's start.</summary>
        internal static void Wake(MonoBehaviour mb)
        {
            if (suspended > 0 || mb.go.isAsset || !mb.awoken || mb.live) return;
            mb.live = true;
            Messages.Call(mb, "OnEnable");
            if (!mb.started && !startQueue.Contains(mb)) startQueue.Add(mb);
        }

        internal static void Sleep(MonoBehaviour mb)
        {
            if (!mb.live) return;
            mb.live = false;
            Messages.Call(mb, "OnDisable");
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) { Sleep(mb); Coroutines.StopAll(mb); }
                else if (c is Animator a) a.Rewind();
            }
            foreach (Transform ch in go.transform.children.ToArray()) Deactivate(ch.go);
        }

        // ---------------- destroying ----------------
        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.scaled + Math.Max(0f, t)));
        }

        static void DestroyDue()
        {
            foreach (var d in destroyQueue.ToArray())
                if (d.Value <= Time.scaled + 1e-6) { destroyQueue.Remove(d); DestroyNow(d.Key); }
        }

        internal static void DestroyNow(Object o)
        {
            if (Object.IsNull(o)) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy && !g.isAsset) Deactivate(g);
                SendDestroy(g);
                g.transform.Detach();
                MarkDestroyed(g);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Sleep(mb);
                    Coroutines.StopAll(mb);
                    CancelInvoke(mb, null);
                    if (mb.awoken) Messages.Call(mb, "OnDestroy");
                }
                c.go?.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void SendDestroy(GameObject g)
        {
            foreach (Component c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                Coroutines.StopAll(mb);
                CancelInvoke(mb, null);
                if (mb.awoken && !mb.destroyed) Messages.Call(mb, "OnDestroy");
            }
            foreach (Transform ch in g.transform.children.ToArray()) SendDestroy(ch.go);
        }

        static void MarkDestroyed(GameObject g)
        {
            g.destroyed = true;
            foreach (Component c in g.components) c.destroyed = true;
            foreach (Transform ch in g.transform.children.ToArray()) MarkDestroyed(ch.go);
        }

        // ---------------- Invoke ----------------
        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            invokes.Add(new Invocation { mb = mb, method = method, due = Time.scaled + Math.Max(0f, time), repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour mb, string method)
        {
            foreach (Invocation i in invokes) if (i.mb == mb && (method == null || i.method == method)) i.gone = true;
        }
        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            foreach (Invocation i in invokes) if (!i.gone && i.mb == mb && (method == null || i.method == method)) return true;
            return false;
        }
        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.gone || i.due > Time.scaled + 1e-6) continue;
                if (i.mb.destroyed) { i.gone = true; continue; }
                if (i.repeat > 0) i.due += i.repeat; else i.gone = true;
                var m = Messages.Find(i.mb.GetType(), i.method, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.mb.GetType().Name + "." + i.method + " couldn't be called.");
                else Messages.Invoke(i.mb, m, new object[0]);
            }
            invokes.RemoveAll(i => i.gone);
        }

        // ---------------- the frame ----------------
        /// <summary>Runs code on the main thread at the start of the next frame (safe from any thread).</summary>
        public static void Post(Action action) { mainThread.Enqueue(action); }

        /// <summary>What a native plugin does with UnitySendMessage: the named object gets the call in the next frame.</summary>
        public static void SendMessageLater(string objectName, string method, string argument)
        {
            Post(() =>
            {
                GameObject g = GameObject.Find(objectName);
                if (g == null) Console.Error.WriteLine("[device] no object " + objectName + " for " + method);
                else g.SendMessage(method, argument, SendMessageOptions.DontRequireReceiver);
            });
        }

        /// <summary>One frame of FrameStep seconds: starts, Update, Invoke, coroutines, LateUpdate, end of frame, destroys, scene loads.</summary>
        public static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("Engine.Frame called from inside a frame");
            inFrame = true;
            try
            {
                Time.frameCount++;
                Time.unscaledDelta = FrameStep;
                Time.delta = FrameStep * Time.timeScale;
                Time.unscaled += FrameStep;
                Time.scaled += Time.delta;
                UnityEngine.Input.NextFrame();
                for (int n = mainThread.Count; n > 0 && mainThread.TryDequeue(out Action a); n--)
                {
                    try { a(); } catch (Exception e) { Debug.LogException(e); }
                }
                AdvanceAsyncLoads();

                foreach (MonoBehaviour mb in startQueue.ToArray())
                {
                    startQueue.Remove(mb);
                    if (mb.started || mb.destroyed || !mb.live) continue;
                    mb.started = true;
                    if (Messages.Call(mb, "Start") is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
                }
                // Only Update and LateUpdate are sent each frame. FixedUpdate, OnGUI and physics
                // or rendering callbacks never run, whereas Unity calls FixedUpdate on its fixed
                // timestep before Update.
                Each("Update");
                RunInvokes();
                Coroutines.Run(false);
                Each("LateUpdate");
                inEndOfFrame = true;
                Coroutines.Run(true);
                inEndOfFrame = false;

                DestroyDue();
                if (pendingLoad >= 0) { int i = pendingLoad; pendingLoad = -1; LoadNow(i); }
                foreach (var l in asyncLoads.ToArray())
                {
                    if (l.Value.progressValue < 0.9f || !l.Value.allowSceneActivation) continue;
                    asyncLoads.Remove(l);
                    LoadNow(l.Key);
                    l.Value.Finish();
                }
                // Quitting sends OnApplicationQuit and then OnDisable, saves PlayerPrefs, and
                // leaves every object alive. It never sends OnDestroy, and later calls to Frame
                // keep running. Unity follows OnDisable with OnDestroy for every object as the
                // application closes.
                if (QuitRequested && !quitSent)
                {
                    quitSent = true;
                    Broadcast("OnApplicationQuit");
                    // As the app closes every enabled behaviour is disabled (what some keep in OnDisable gets saved).
                    foreach (MonoBehaviour mb in behaviours.ToArray())
                        if (mb.awoken && !mb.destroyed && mb.enabled && mb.go.activeInHierarchy) Messages.Call(mb, "OnDisable");
                    PlayerPrefs.Save();
                }
                all.RemoveAll(g => g.destroyed);
                behaviours.RemoveAll(b => b.destroyed);
            }
            finally { inFrame = inEndOfFrame = false; }
        }

        static void AdvanceAsyncLoads()
        {
            // Progress grows by a fixed 0.45 per frame, capped at 0.9, instead of following real
            // loading as in Unity. An operation requested before a frame reads 0.45 after that
            // frame and 0.9 after the next one. The scene then loads at the end of that second
            // frame, unless allowSceneActivation is false.
            foreach (var l in asyncLoads) l.Value.progressValue = Math.Min(0.9f, l.Value.progressValue + 0.45f);
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.live && mb.started && !mb.destroyed) Messages.Call(mb, message);
        }

        static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Messages.Call(mb, message, args);
        }

        /// <summary>Runs frames until this much game time (unscaled) has passed.</summary>
        public static void RunSeconds(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameStep - 1e-4);
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>The app goes to the background (true) or comes back (false).</summary>
        public static void SendApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }
        public static void SendApplicationFocus(bool focused) { Broadcast("OnApplicationFocus", focused); }
    }
}
