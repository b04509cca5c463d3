// Host (Unity's part): loads scene 0, runs frames at the engine's fixed step, and reads typed lines as the player's hand
// and eyes (tap, call, key, type, toggle, wait, show, ...), printing what changed: scene loads, dialogs opened and closed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Plays the game from typed lines. It keeps the last state it printed (scene, dialogs,
    /// webview, URLs, device popup), and Report compares each frame against that. Start must run
    /// once before the first Execute.
    /// </summary>
    public class GameHost
    {
        /// <summary>
        /// Includes non-public and static members, so private fields such as a scene's dialog stack
        /// can be read.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        readonly TextWriter o;
        string lastScene = "";
        List<Component> lastDialogs = new List<Component>();
        string lastWeb = "";
        /// <summary>
        /// lastPopup is the hash of the last device popup text, 0 while none is open; lastUrls is
        /// how many opened URLs have been printed.
        /// </summary>
        int lastUrls, lastPopup;
        public bool Quit { get; private set; }

        public GameHost(TextWriter output) { o = output; }

        public static void ApplySettings(IEnumerable<string> args)
        {
            var a = args.ToList();
            for (int i = 0; i < a.Count; i++)
            {
                // Both "--set k=v" and "--set=k=v" are accepted. The key ends at the first '=', so
                // "--set=serverHost=a=b" sets serverHost to "a=b". Arguments with no '=' are
                // ignored.
                string kv = a[i] == "--set" && i + 1 < a.Count ? a[++i] : a[i].StartsWith("--set=") ? a[i].Substring(6) : null;
                if (kv != null && kv.Contains('=')) Settings.Overrides[kv.Substring(0, kv.IndexOf('='))] = kv.Substring(kv.IndexOf('=') + 1);
            }
        }

        /// <summary>Registers the scenes and loads scene 0, then lets the start run until it settles.</summary>
        public void Start()
        {
            o.WriteLine("settings: data " + Settings.GetPath("dataFolder", "data") + ", country " + Settings.Get("deviceCountry") + ", online "
                + Settings.Get("online") + ", server " + Settings.Get("serverHost") + ":" + Settings.Get("serverPort") + ", player " + Settings.Get("playerName"));
            // The scenes are registered before loading index 0, and then at least one second runs
            // before the first typed line.
            World.Register();
            SceneManager.LoadScene(0);
            Settle(1f);
        }

        public string SceneName { get { return SceneManager.GetActiveScene().name; } }

        /// <summary>One typed line; false once the player quits.</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            // Blank lines and lines starting with '#' do nothing, so scripts can hold notes.
            if (line.Length == 0 || line.StartsWith("#")) return !Quit;
            string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // rest is everything after the command word with inner spaces kept, as type, set and
            // link need whole text.
            string rest = line.Substring(w[0].Length).Trim();
            try
            {
                switch (w[0].ToLowerInvariant())
                {
                    case "tap":
                        // A sprite with a 2D collider under the main camera (the controls editor) takes a mouse click.
                        if (w.Length == 2 && StandIn.Pointer.Find(w[1]) is GameObject hit) { o.WriteLine("tap " + w[1]); StandIn.Pointer.Click(hit); break; }
                        // Otherwise any Selectable by that name, with an optional trailing index.
                        Tap(w.Skip(1).ToArray(), typeof(Selectable)); break;
                    case "toggle": Tap(w.Skip(1).ToArray(), typeof(Toggle)); break;
                    // The text is what follows the name, so "type Name John Smith" types "John
                    // Smith".
                    case "type": TypeText(w[1], rest.Substring(w[1].Length).Trim()); break;
                    case "call": Call(w[1], w.Skip(2).ToArray()); break;
                    case "key": Keys(w.Skip(1).ToArray()); break;
                    // wait has already run its frames and show must not advance time, so both
                    // return without the settle below.
                    case "wait": Run(float.Parse(w[1], CultureInfo.InvariantCulture)); return !Quit;
                    case "show": Show(); return !Quit;
                    // Without '=', Substring gets -1 and throws, and the catch below prints the
                    // error.
                    case "set": Settings.Overrides[rest.Substring(0, rest.IndexOf('='))] = rest.Substring(rest.IndexOf('=') + 1); o.WriteLine("set " + rest); break;
                    // pref only reads a stored value, so it returns at once without running
                    // frames.
                    case "pref": Pref(w[1]); return true;
                    // The last argument is where Hold finds its optional seconds: the third word
                    // for press and pad, the fifth for stick.
                    case "press": Hold(w, () => TouchControls.Press(w[1]), () => TouchControls.Release(w[1]), 2); break;
                    case "stick": Hold(w, () => TouchControls.Stick(w[1], F(w[2]), F(w[3])), () => TouchControls.ReleaseStick(w[1]), 4); break;
                    case "pad": Hold(w, () => { Pad.Press(Pad.Parse(w[1])); return true; }, () => Pad.Release(Pad.Parse(w[1])), 2); break;
                    case "drag":
                        // A sprite the pointer can hold is dragged first. Otherwise any reachable
                        // Transform of that name is dragged by the given offset from where it is.
                        if (StandIn.Pointer.Find(w[1]) is GameObject held) { StandIn.Pointer.Drag(held, F(w[2]), F(w[3])); o.WriteLine("dragged " + w[1]); break; }
                        GameObject dg = Pick(new[] { w[1] }, typeof(Transform));
                        if (dg == null) break;
                        Vector2 from = dg.transform.position;
                        o.WriteLine(UI.Drag(dg, from, from + new Vector2(F(w[2]), F(w[3]))) ? "dragged " + w[1] : "! " + w[1] + " does not move");
                        break;
                    // Both links go to GameCore(Clone): an http(s) address to the universal link
                    // handler, any other scheme to the deep link handler.
                    case "link": Engine.SendMessageLater("GameCore(Clone)", rest.StartsWith("http") ? "OnUniversalLinkCallBack" : "OnDeepLinkCallBack", rest); o.WriteLine("opening link " + rest); break;
                    case "app":
                        // Going to the background sends focus false and then pause true;
                        // "foreground" sends focus true and pause false.
                        bool away = w[1] == "background";
                        Engine.SendApplicationFocus(!away);
                        Engine.SendApplicationPause(away);
                        o.WriteLine("app " + w[1]);
                        break;
                    case "answer": o.WriteLine(Engine.AnswerDevicePopup(w[1].StartsWith("y")) ? "answered " + w[1] : "no device popup is open"); break;
                    // One frame runs so the quit request can take effect. It returns false at once
                    // with no settle.
                    case "quit": case "exit": Quit = true; Application.Quit(); Engine.Frame(); o.WriteLine("bye"); return false;
                    default: o.WriteLine("? commands: tap NAME [N], toggle NAME, type NAME TEXT, call Type.Method [args], key KEY.., press BUTTON [S], stick NAME X Y [S], pad CONTROL [S], drag NAME DX DY, wait S, show, set k=v, pref KEY, link URL, app background|foreground, answer yes|no, quit"); return true;
                }
            }
            catch (Exception e) { o.WriteLine("! " + (e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e).GetType().Name + ": " + (e.InnerException ?? e).Message); }
            // Each action is followed by at least half a second of frames, so what it opened or
            // loaded is printed before the next line is read.
            Settle(0.5f);
            return !Quit;
        }

        // ---------------- the hand ----------------
        /// <summary>Active objects in drawing order (later is on top): the scene's roots, then the ones kept across scenes.</summary>
        static List<GameObject> Drawn()
        {
            // The active scene's roots come first, then the roots of the scene holding
            // GameCore(Clone), so objects there count as drawn on top.
            var roots = SceneManager.GetActiveScene().GetRootGameObjects().ToList();
            GameObject core = GameObject.Find("GameCore(Clone)");
            if (core != null) roots.AddRange(core.scene.GetRootGameObjects());
            var list = new List<GameObject>();
            // Pre-order and depth first: a parent comes before its children and later siblings
            // after earlier ones. An inactive object's subtree is skipped whole.
            void Walk(Transform t) { if (!t.gameObject.activeInHierarchy) return; list.Add(t.gameObject); for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i)); }
            foreach (GameObject r in roots) Walk(r.transform);
            return list;
        }

        static string Caption(GameObject g)
        {
            // Only an active Text counts, since GetComponentInChildren skips inactive ones by
            // default.
            Text t = g.GetComponentInChildren<Text>();
            return t != null ? t.text : null;
        }

        /// <summary>What a button does, in a word: its handler ("OK", "Slot0"), or null when that says nothing more than its name.</summary>
        public static string Does(GameObject g)
        {
            Button b = g.GetComponent<Button>();
            // Only the first persistent call on the Button's onClick is read; a button with none
            // says nothing.
            if (b == null || b.onClick.GetPersistentEventCount() == 0) return null;
            string m = b.onClick.GetPersistentMethodName(0);
            if (string.IsNullOrEmpty(m) || Build.Generic(m)) return null;
            string n = Build.Label(m);
            // The stored argument is read from the private persistentCalls list of the event; if
            // the list is not found, the argument is taken as empty.
            var calls = typeof(UnityEngine.Events.UnityEventBase).GetField("persistentCalls", Any)?.GetValue(b.onClick) as IList;
            object arg = calls != null && calls.Count > 0 ? calls[0].GetType().GetField("argument")?.GetValue(calls[0]) : null;
            string a = arg is string s ? s : arg is int i ? i.ToString() : "";
            // An argument equal to the object's own name adds nothing.
            if (a.Length > 0 && a == g.name) return null;
            // A number is appended unless the label already ends with it: OnSlotClicked with
            // argument 0 reads "Slot0".
            if (a.Length > 0 && a.All(char.IsDigit) && !n.EndsWith(a)) n += a;
            // A handler that matches the object's label says nothing more: "btnOK" calling
            // OnOKClicked gives "OK" both ways, so the result is null.
            return string.Equals(n, Build.Label(g.name), StringComparison.OrdinalIgnoreCase) ? null : n;
        }

        static string ButtonName(GameObject g) { return Does(g) ?? Build.Label(g.name); }

        static bool Named(GameObject g, string name)
        {
            bool Eq(string a) { return a != null && string.Equals(a.Trim(), name, StringComparison.OrdinalIgnoreCase); }
            // A control answers to its name without "(Clone)", its label, its handler word or its
            // caption, trimmed and case-insensitively.
            return Eq(g.name.Replace("(Clone)", "")) || Eq(Build.Label(g.name)) || Eq(Does(g)) || Eq(Caption(g));
        }

        /// <summary>Controls of a kind called NAME that a finger can reach: above the dimming overlay when a dialog is open, or
        /// the dimmed background of a sample popup.</summary>
        List<GameObject> Reachable(string name, Type kind, out bool blocked)
        {
            List<GameObject> drawn = Drawn();
            // The topmost raycast-blocking Overlay or Dim image splits what a finger can reach.
            // Without one the index is -1, and every match is reachable.
            int overlay = drawn.FindLastIndex(g => (g.name == "Overlay" || g.name == "Dim") && g.GetComponent<Image>() is Image im && im.raycastTarget);
            var hits = Enumerable.Range(0, drawn.Count).Where(i => drawn[i].GetComponent(kind) != null && Named(drawn[i], name)).ToList();
            // blocked means there are matches but all of them are drawn below the overlay. With
            // btnPlay at 5, the overlay at 8 and nothing else matching, "Play" is reported as
            // under a dialog.
            blocked = hits.Count > 0 && hits.All(i => i < overlay);
            return hits.Where(i => i >= overlay).Select(i => drawn[i]).ToList();
        }

        GameObject Pick(string[] args, Type kind)
        {
            string name = args[0];
            // A trailing number is a 1-based index, and the words before it are the name: "tap
            // Slot 2" picks the second Slot. A lone "tap 3" has no index and looks for a control
            // called "3".
            int nth = args.Length > 1 && int.TryParse(args[args.Length - 1], out int n) ? n : 0;
            if (nth > 0) name = string.Join(" ", args.Take(args.Length - 1)); else name = string.Join(" ", args);
            List<GameObject> hits = Reachable(name, kind, out bool blocked);
            if (hits.Count == 0) { o.WriteLine(blocked ? "! " + name + " is under a dialog" : "! nothing called " + name + " here (try show)"); return null; }
            if (nth > hits.Count) { o.WriteLine("! only " + hits.Count + " called " + name); return null; }
            // Without an index, the last match is used, which is the topmost one drawn.
            return nth > 0 ? hits[nth - 1] : hits[hits.Count - 1];
        }

        void Tap(string[] args, Type kind)
        {
            GameObject g = Pick(args, kind);
            if (g == null) return;
            Selectable s = g.GetComponent<Selectable>();
            // A greyed-out or disabled control is reported and not clicked.
            if (s != null && (!s.interactable || !s.enabled)) { o.WriteLine("! " + ButtonName(g) + " does not respond (" + (!s.interactable ? "greyed out" : "disabled") + ")"); return; }
            o.WriteLine("tap " + Build.Label(g.name) + (Does(g) != null ? " -> " + Does(g) : ""));
            if (!UI.Tap(g)) o.WriteLine("! tapping " + ButtonName(g) + " did nothing");
        }

        void TypeText(string name, string text)
        {
            // A text field of that name first, else another control that takes a value (dropdown, slider, toggle).
            GameObject g = Pick(new[] { name }, Reachable(name, typeof(InputField), out bool _).Count > 0 ? typeof(InputField) : typeof(Selectable));
            if (g != null) o.WriteLine(UI.SetValue(g, text) ? "typed into " + name : "! " + name + " takes no text now");
        }

        /// <summary>What an inspector binding calls: a public Type.Method on the topmost active component of that type (or a static).</summary>
        void Call(string what, string[] args)
        {
            // The last dot separates the method, so "MyClasses.MyLogger.Foo" looks up the class
            // "MyClasses.MyLogger". A name with no dot makes Substring throw, and Execute prints
            // the error.
            int dot = what.LastIndexOf('.');
            Type t = Build.T(what.Substring(0, dot));
            string name = what.Substring(dot + 1);
            if (t == null) { o.WriteLine("! no class " + what.Substring(0, dot)); return; }
            // No typed line grants a purchase: the paid flags and PlayerPrefs are the game's own to write (tests set them by their own code).
            if (t == typeof(PlayerPrefs) && !name.StartsWith("Get") && name != "HasKey" || name == "setKeyIsEnableLocalIAP" || name == "ClampUserRole" || name == "CheckPurchase")
            { o.WriteLine("! " + t.Name + "." + name + " writes the purchase state or PlayerPrefs: only the game does that"); return; }
            // Candidates have at most as many required parameters as arguments given and at least
            // as many parameters in all. The one with the fewest parameters wins, and one without
            // an array beats one with an array.
            MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public).Where(x => x.Name == name && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length)
                .OrderBy(x => x.GetParameters().Length).ThenBy(x => x.GetParameters().Any(p => p.ParameterType.IsArray)).FirstOrDefault(); // a binding passes one plain value, never an array
            if (m == null) { o.WriteLine("! " + t.Name + " has no method " + name + " taking " + args.Length + " argument(s)"); return; }
            object target = null;
            if (!m.IsStatic)
            {
                List<GameObject> drawn = Drawn();
                // The last component found in drawing order is the topmost active instance.
                target = drawn.Select(g => g.GetComponent(t)).LastOrDefault(c => c != null);
                if (target == null) { o.WriteLine("! no active " + t.Name); return; }
            }
            ParameterInfo[] ps = m.GetParameters();
            // Each argument is converted by Build.Arg, and optional parameters left out get their
            // declared defaults.
            object[] values = ps.Select((p, i) => i < args.Length ? Build.Arg(p, args[i]) : p.DefaultValue).ToArray();
            object r = m.Invoke(target, values);
            // A returned IEnumerator is started as a coroutine on the target, because otherwise
            // its body would never run.
            if (r is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            o.WriteLine("called " + t.Name + "." + name + (m.ReturnType != typeof(void) && !(r is IEnumerator) ? " = " + (r ?? "null") : ""));
        }

        void Keys(string[] names)
        {
            foreach (string n in names)
            {
                // "back" stands for Escape; any other name is a KeyCode name, matched
                // case-insensitively.
                KeyCode k = n.Equals("back", StringComparison.OrdinalIgnoreCase) ? KeyCode.Escape : (KeyCode)Enum.Parse(typeof(KeyCode), n, true);
                o.WriteLine("press " + k);
                // Each key is down for one frame and up for the next, so the game sees a press and
                // then a release.
                Engine.PressKey(k);
                Step();
                Engine.ReleaseKey(k);
                Step();
            }
        }

        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

        /// <summary>An on-screen control or gamepad control held down for w[at] seconds (default 0.1), then let go.</summary>
        void Hold(string[] w, Func<bool> down, Action up, int at)
        {
            // down reports whether a control took the press; when none did, nothing is held and up
            // is not called.
            if (!down()) { o.WriteLine("! no on-screen control " + w[1] + " that takes a press now (try show)"); return; }
            o.WriteLine("hold " + w[1]);
            Run(w.Length > at ? F(w[at]) : 0.1f);
            up();
        }

        void Pref(string key)
        {
            if (!PlayerPrefs.HasKey(key)) { o.WriteLine(key + " is not set"); return; }
            string s = PlayerPrefs.GetString(key, null);
            // A string value is printed as is. Otherwise int.MinValue serves as the "not an int"
            // default, and the value is read as an int or else as a float.
            o.WriteLine(key + " = " + (s ?? (PlayerPrefs.GetInt(key, int.MinValue) != int.MinValue ? PlayerPrefs.GetInt(key).ToString() : PlayerPrefs.GetFloat(key).ToString(CultureInfo.InvariantCulture))));
        }

        // ---------------- time ----------------
        readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// paced is the clock time the last frame should end by.
        /// </summary>
        double paced;

        /// <summary>One frame. While the emulator core runs (on its own thread, in wall-clock time) frames keep to the
        /// clock, so a second of game is a second of emulation; elsewhere they run as fast as they can, but no faster than the clock
        /// while a network call is in flight.</summary>
        bool Step()
        {
            Engine.Frame();
            Type pm = Build.T("PhoenixManager");
            if (Settings.GetBool("hostRealTime", true) && pm != null && UnityEngine.Object.FindObjectOfType(pm) != null)
            {
                // paced moves one frame step ahead but never lags the clock by more than 0.1 s. At
                // a 1/60 step with the clock at 5.0 and paced 4.95, it becomes 4.9667 and there is
                // no sleep; with paced 5.0 it becomes 5.0167 and the thread sleeps 16 ms.
                paced = Math.Max(paced + Engine.FrameStep, clock.Elapsed.TotalSeconds - 0.1);
                int ms = (int)((paced - clock.Elapsed.TotalSeconds) * 1000);
                if (ms > 0) System.Threading.Thread.Sleep(ms);
            }
            else Net.WaitIdle(Engine.FrameStep); // while the network answers, a frame lasts as long as on a device
            // The result is whether this frame printed any change, which Settle uses to measure
            // quiet time.
            return Report();
        }

        /// <summary>Runs this many seconds of frames, reporting changes as they happen.</summary>
        public void Run(float seconds)
        {
            // The 1e-4 margin absorbs float error as the step adds up: 0.1 s at 1/60 runs 6
            // frames, not a seventh one when six steps sum to just under 0.1. A quit request also
            // ends the loop.
            for (float t = 0; t < seconds - 1e-4f && !Engine.QuitRequested; t += Engine.FrameStep) Step();
        }

        /// <summary>Runs at least min seconds, then on until nothing has changed for 1.5 s (at most 10 s).</summary>
        public void Settle(float min)
        {
            float t = 0, quiet = 0;
            while (t < 10f && !Engine.QuitRequested)
            {
                bool changed = Step();
                t += Engine.FrameStep;
                // Any printed change restarts the quiet count.
                quiet = changed ? 0 : quiet + Engine.FrameStep;
                // Settle stops only after min seconds and 1.5 s with no change, and the 10 s cap
                // ends it anyway.
                if (t >= min && quiet >= 1.5f) break;
            }
            // A quit the game requested on its own is printed once and then ends the session.
            if (Engine.QuitRequested && !Quit) { Quit = true; o.WriteLine("the app quit"); }
        }

        // ---------------- the eyes ----------------
        /// <summary>The current scene's dialog stack, bottom first.</summary>
        public static List<Component> Dialogs()
        {
            Type sc = Build.T("SceneController");
            Component ctl = sc == null ? null : (Component)UnityEngine.Object.FindObjectOfType(sc);
            // The controller's CurrentGameScene property gives the scene object; without a
            // controller or a live scene, the list is empty.
            object scene = ctl?.GetType().GetProperty("CurrentGameScene")?.GetValue(ctl);
            if (scene == null || (scene is UnityEngine.Object so && so == null)) return new List<Component>();
            var stack = Build.T("BaseGameScene").GetField("dStack", Any)?.GetValue(scene) as IEnumerable;
            // The stored collection lists the top dialog first, so it is reversed for bottom
            // first. Destroyed entries are dropped.
            return stack == null ? new List<Component>() : stack.Cast<Component>().Where(c => c != null).Reverse().ToList();
        }

        static string Web()
        {
            Type wt = Build.T("WebviewManager");
            Component w = wt == null ? null : (Component)UnityEngine.Object.FindObjectOfType(wt);
            // The result is "" when there is no webview manager or it is not showing, and "?" when
            // it is showing with no URL.
            if (w == null || !(w.GetType().GetProperty("IsShowing")?.GetValue(w) is bool on) || !on) return "";
            return w.GetType().GetField("mCurrentUrl", Any)?.GetValue(w) as string ?? "?";
        }

        bool Report()
        {
            bool changed = false;
            string scene = SceneName ?? "";
            List<Component> now = Dialogs();
            // Closed dialogs print before a scene change and opened ones after, so a switch reads
            // as closed, new scene, opened. Dialogs are compared by reference.
            foreach (Component d in lastDialogs.Where(d => !now.Contains(d))) { o.WriteLine("- " + Title(d)); changed = true; }
            if (scene != lastScene) { o.WriteLine("== scene " + scene); lastScene = scene; changed = true; }
            // A newly opened dialog is printed together with its texts and controls.
            foreach (Component d in now.Where(d => !lastDialogs.Contains(d))) { o.WriteLine("+ " + Title(d) + Contents(d.gameObject, "    ")); changed = true; }
            lastDialogs = now;
            string web = Web();
            if (web != lastWeb) { o.WriteLine(web.Length > 0 ? "webview shows " + web : "webview closed"); lastWeb = web; changed = true; }
            // Only URLs past the count already printed are shown.
            if (Engine.OpenedUrls.Count > lastUrls) { foreach (string u in Engine.OpenedUrls.Skip(lastUrls)) o.WriteLine("opened url " + u); lastUrls = Engine.OpenedUrls.Count; changed = true; }
            string popup = Engine.PendingDevicePopup;
            // The popup text is compared by hash; 0 stands for no popup, and a closed popup counts
            // as a change but prints nothing.
            if ((popup?.GetHashCode() ?? 0) != lastPopup) { if (popup != null) o.WriteLine("device asks: " + popup + " (answer yes|no)"); lastPopup = popup?.GetHashCode() ?? 0; changed = true; }
            return changed;
        }

        static string Title(Component d) { return ((object)d).GetType().Name; }

        static IEnumerable<GameObject> Own(GameObject g, HashSet<GameObject> dialogs = null)
        {
            if (!g.activeInHierarchy) yield break;
            yield return g;
            // The set of dialog objects is computed once at the top call and passed down, not
            // rebuilt at every level.
            dialogs ??= new HashSet<GameObject>(Dialogs().Select(d => d.gameObject));
            for (int i = 0; i < g.transform.childCount; i++)
            {
                GameObject c = g.transform.GetChild(i).gameObject;
                // A child that is itself a dialog is skipped with its whole subtree, since it is
                // listed on its own line.
                if (dialogs.Contains(c)) continue;
                foreach (GameObject x in Own(c, dialogs)) yield return x;
            }
        }

        /// <summary>The texts and controls of an object, not counting dialogs opened inside it.</summary>
        static string Contents(GameObject g, string indent)
        {
            var texts = new List<string>();
            var controls = new List<string>();
            foreach (GameObject x in Own(g))
            {
                foreach (Component c in x.GetComponents<Component>())
                {
                    // Any Graphic with a non-blank text property counts, unless it sits inside a
                    // Button, whose caption is shown with the control.
                    if (c is Graphic && c.GetType().GetProperty("text")?.GetValue(c) is string s && s.Trim().Length > 0 && x.GetComponentInParent<Button>() == null)
                        texts.Add("\"" + Shorten(s) + "\"");
                }
                Selectable sel = x.GetComponent<Selectable>();
                // Disabled controls are left out, except Buttons, which are listed and marked off.
                if (sel == null || !sel.enabled && !(sel is Button)) continue;
                string n = Build.Label(x.name), does = Does(x);
                // A Button shows its caption, a text field its text in quotes, and a toggle on or
                // off.
                string cap = sel is Button ? Caption(x) : sel is InputField f ? "'" + f.text + "'" : sel is Toggle tg ? (tg.isOn ? "on" : "off") : null;
                if (does != null) n += " -> " + does;
                // The caption is added only when it says more than the label or the raw name.
                if (cap != null && cap.Trim().Length > 0 && !string.Equals(cap.Trim(), Build.Label(x.name), StringComparison.OrdinalIgnoreCase) && cap.Trim() != x.name) n += ": " + Shorten(cap);
                if (!sel.interactable || !sel.enabled) n += " (off)";
                controls.Add(n);
            }
            // Controls sharing a first word are numbered in order, so "[Slot] [Slot]" becomes
            // "[Slot 1] [Slot 2]".
            foreach (var dup in controls.GroupBy(c => c.Split(' ')[0]).Where(d => d.Count() > 1).ToList())
            {
                int i = 0;
                for (int k = 0; k < controls.Count; k++) if (controls[k].Split(' ')[0] == dup.Key) controls[k] = dup.Key + " " + (++i) + controls[k].Substring(dup.Key.Length);
            }
            for (int k = 0; k < controls.Count; k++) controls[k] = "[" + controls[k] + "]";
            string r = "";
            if (texts.Count > 0) r += "\n" + indent + string.Join(" ", texts);
            if (controls.Count > 0) r += "\n" + indent + string.Join(" ", controls);
            return r;
        }

        static string Shorten(string s)
        {
            s = s.Replace("\r", "").Replace("\n", " / ").Trim();
            // Line breaks become " / ". Text over 140 characters is cut to 137 plus "...", 140 in
            // all.
            return s.Length > 140 ? s.Substring(0, 137) + "..." : s;
        }

        static string Px(Vector3 p) { return "(" + Math.Round(p.x) + "," + Math.Round(p.y) + ")"; }

        static string Placed(Component c)
        {
            object F(string n) { return c.GetType().GetField(n)?.GetValue(c); }
            // These public fields are read by reflection; Percent offsets are fractions of the
            // screen size.
            Vector2 off = (Vector2)F("Offset");
            if (F("OffsetUnitType").ToString() == "Percent") off = new Vector2(off.x * Screen.width, off.y * Screen.height);
            // With a BottomRight anchor, x is counted from the right edge: on a 1920-wide screen,
            // an offset of -200 puts it at 1720.
            float x = (F("Anchor").ToString() == "BottomRight" ? Screen.width : 0) + off.x;
            // A control placed off screen returns null and is not listed.
            if (x < 0 || x > Screen.width || off.y < 0 || off.y > Screen.height) return null;
            // The size and idle color come from the button sprite, or from the ring sprite when
            // there is no button.
            object sprite = F("button") ?? F("ring");
            Vector2 size = (Vector2)sprite.GetType().GetField("Size").GetValue(sprite);
            Color col = (Color)sprite.GetType().GetField("IdleColor").GetValue(sprite);
            return c.name + "@" + Px(new Vector3(x, off.y, 0)) + " size " + size.x.ToString("0.####", CultureInfo.InvariantCulture) + " alpha " + col.a.ToString("0.##", CultureInfo.InvariantCulture);
        }

        public void Show()
        {
            o.WriteLine("scene " + SceneName + " at " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + " s");
            // The screen is the root object of the active scene tagged Canvas.
            GameObject canvas = SceneManager.GetActiveScene().GetRootGameObjects().FirstOrDefault(g => g.CompareTag("Canvas"));
            if (canvas != null) o.WriteLine("  screen:" + Contents(canvas, "    "));
            GameObject samples = GameObject.Find("MyUGUIManager");
            if (samples != null) o.WriteLine("  sample screens:" + Contents(samples, "    "));
            // The pictures loaded from Resources that the screen shows (logos, covers), by file name.
            var pics = canvas == null ? new string[0] : Own(canvas).Select(g => g.GetComponent<Image>()?.sprite).Where(s => s != null && s.texture != null && s.name.Length > 0).Select(s => s.name).Distinct().ToArray();
            if (pics.Length > 0) o.WriteLine("  pictures: " + string.Join(" ", pics));
            foreach (Component d in Dialogs()) o.WriteLine("  dialog " + Title(d) + (d.gameObject.activeInHierarchy ? "" : " (hidden)") + ":" + Contents(d.gameObject, "    "));
            string web = Web();
            if (web.Length > 0) o.WriteLine("  webview: " + web);
            Type tc = Build.T("InControl.TouchControl"), pm = Build.T("PhoenixManager");
            var touch = tc == null ? new string[0] : Drawn().Where(g => g.GetComponent(tc) is Behaviour b && b.enabled).Select(g => g.name).ToArray();
            if (touch.Length > 0) o.WriteLine("  touch controls: " + string.Join(" ", touch));
            // On-screen controls in game: where each sits (pixels from the bottom-left), its size and opacity.
            var placed = tc == null ? new string[0] : UnityEngine.Object.FindObjectsOfType(tc).Cast<Component>().Where(c => c.gameObject.activeInHierarchy).Select(Placed).Where(x => x != null).ToArray();
            if (placed.Length > 0) o.WriteLine("  controls layout: " + string.Join(" ", placed));
            // The controls editor's sprites (world space under the main camera): screen position and size.
            Camera cam = Camera.main;
            // Objects with a CircleCollider2D are listed at their screen position through the main
            // camera, with their x scale.
            var handles = cam == null ? new string[0] : UnityEngine.Object.FindObjectsOfType<CircleCollider2D>().Select(c => c.name + "@" + Px(cam.WorldToScreenPoint(c.transform.position)) + "x" + c.transform.localScale.x.ToString("0.0#", CultureInfo.InvariantCulture)).ToArray();
            if (handles.Length > 0) o.WriteLine("  editor: " + string.Join(" ", handles));
            Component emu = pm == null ? null : (Component)UnityEngine.Object.FindObjectOfType(pm);
            if (emu != null)
            {
                var tex = (emu.GetType().GetField("mainTexture")?.GetValue(emu) as RawImage)?.texture as Texture2D;
                uint hash = 2166136261;
                // A 32-bit hash is folded over every raw pixel byte, xor and then multiply for
                // each byte, so a changed picture almost always shows as a changed number.
                if (tex != null) foreach (byte b in tex.GetRawTextureData()) hash = (hash ^ b) * 16777619;
                o.WriteLine("  emulator: " + emu.GetType().GetProperty("State")?.GetValue(emu) + (tex == null ? "" : ", screen " + tex.width + "x" + tex.height + " #" + hash.ToString("x8") + ", " + tex.filterMode
                    + (((Component)emu.GetType().GetField("mainTexture").GetValue(emu)).GetComponent<RectTransform>() is RectTransform rt ? ", drawn " + rt.sizeDelta.x + "x" + rt.sizeDelta.y : "")));
                // The core's own state blob (stubs/jEnesisDX): frame at 16, input bytes at 24, work RAM at 64 (P1 x,y at +0x10, keys at +0x20).
                byte[] st = emu.GetType().GetField("emulator", Any)?.GetValue(emu)?.GetType().GetMethod("GetGameState")?.Invoke(emu.GetType().GetField("emulator", Any).GetValue(emu), new object[] { false }) as byte[];
                // U reads n bytes at the given offset of the state blob as one big-endian number.
                int U(int at, int n) { int v = 0; for (int i = 0; i < n; i++) v = v << 8 | st[at + i]; return v; }
                if (st != null && st.Length > 0x10000 + 64)
                    o.WriteLine("  core: frame " + U(16, 4) + ", P1 at " + U(64 + 0x10, 2) + "," + U(64 + 0x12, 2) + ", keys " + string.Concat(st.Skip(24).Take(13).Select(b => b != 0 ? "1" : "0"))
                        + ", ram[ff0100] " + U(64 + 0x100, 2) + ", checksum " + U(64 + 0x24, 2) + ", P2 at " + U(64 + 0x14, 2) + "," + U(64 + 0x16, 2) + ", rom " + U(12, 4) + " bytes crc " + ((uint)U(8, 4)).ToString("x8") + ", " + (st[20] != 0 ? 6 : 3) + "-button pad");
            }
            // The "is true" test also covers a missing class or field, and then nothing is
            // printed.
            if (Build.T("MyClasses.MyLogger")?.GetField("ENABLE_LOG")?.GetValue(null) is true) o.WriteLine("  debug log: on");
            GameObject tut = GameObject.Find("TutorialFlow");
            // The tutorial line appears only when its contents hold some text or control.
            string tt = tut == null ? "" : Contents(tut, "    ");
            if (tt.Length > 0) o.WriteLine("  tutorial:" + tt);
        }
    }
}
