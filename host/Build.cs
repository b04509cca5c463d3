// Host (Unity's part): makes GameObjects the way the editor would have saved them, prefabs and scene objects, by reflection
// over each component's serialized fields, with a short spec per class where the field alone does not say what it holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// Static helpers that keep their caches (type index, dialog prefabs, named prefabs) for the
    /// whole process. Specs and Hooks are keyed by simple class name, and they must be filled
    /// before Fill runs for that class, because Fill reads them only when it runs.
    /// </summary>
    public static class Build
    {
        /// <summary>
        /// DeclaredOnly matters because several loops walk up the base types one level at a time.
        /// Each level then yields only its own members, so an inherited field or method is not seen
        /// again at every derived level.
        /// </summary>
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        /// <summary>
        /// IsProject compares against this assembly, so only types loaded from the assembly named
        /// Game count as the game's own classes.
        /// </summary>
        public static readonly Assembly Game = Assembly.Load("Game");
        static readonly Assembly Engine_ = typeof(GameObject).Assembly;
        /// <summary>
        /// Built lazily by the first call to T and never rebuilt, so it covers only the two
        /// assemblies scanned there.
        /// </summary>
        static Dictionary<string, Type> types;
        /// <summary>
        /// Keyed by the exact dialog type, so each class gets one prefab no matter how many fields
        /// refer to it.
        /// </summary>
        static readonly Dictionary<Type, Component> dialogs = new Dictionary<Type, Component>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>Per class: what its fields hold and which buttons call its methods (see Apply for the forms).</summary>
        public static Dictionary<string, string> Specs = new Dictionary<string, string>();
        /// <summary>Per class: a few lines of code where a spec cannot say it.</summary>
        public static Dictionary<string, Action<Component>> Hooks = new Dictionary<string, Action<Component>>();

        /// <summary>A type of the game or the stand-ins by full or simple name; null while it is not in the build.</summary>
        public static Type T(string name)
        {
            // The index is filled once, scanning Game before the engine assembly, so on a name
            // clash the game's type is the one kept.
            if (types == null)
            {
                types = new Dictionary<string, Type>();
                foreach (Assembly a in new[] { Game, Engine_ })
                {
                    Type[] all;
                    // When some types cannot load, GetTypes throws. The exception's Types array
                    // still holds the ones that loaded and has nulls for the failures, so the
                    // nulls are dropped and the rest are indexed.
                    try { all = a.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                    foreach (Type t in all)
                    {
                        // Generic parameters and some constructed types have no FullName and are
                        // skipped.
                        if (t.FullName == null) continue;
                        // Nested types are written Outer+Inner by reflection; storing them as
                        // Outer.Inner lets specs and typed lines use the dotted form. TryAdd keeps
                        // the first type seen under a key.
                        types.TryAdd(t.FullName.Replace('+', '.'), t);
                        types.TryAdd(t.Name, t);
                    }
                }
            }
            // A null name returns null here instead of reaching TryGetValue, which throws on a
            // null key.
            return name != null && types.TryGetValue(name, out Type found) ? found : null;
        }

        static bool IsProject(Type t) { return t.Assembly == Game; }
        static Type BaseDialog { get { return T("BaseGameDialog"); } }

        /// <summary>
        /// Every object gets a RectTransform, and parenting with worldPositionStays false keeps its
        /// local values as made. Null types are skipped and a type already present is not added
        /// twice.
        /// </summary>
        public static GameObject Obj(string name, Transform parent, params Type[] comps)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (Type t in comps) if (t != null && go.GetComponent(t) == null) go.AddComponent(t);
            return go;
        }

        /// <summary>A component of the named type (added if missing), its fields filled; null while the class is not built.</summary>
        public static Component Add(GameObject go, string typeName, int depth = 0)
        {
            // An unknown class is reported and yields null, so callers and specs can name classes
            // that are not in the build yet.
            Type t = T(typeName);
            if (t == null) { Console.Error.WriteLine("[host] no class " + typeName + " in the build yet"); return null; }
            Component c = go.GetComponent(t);
            // An existing component is returned as is, without a second Fill, so each component's
            // fields are filled once, when it is first added.
            if (c != null) return c;
            c = go.AddComponent(t);
            Fill(c, depth);
            return c;
        }

        /// <summary>The one prefab asset of a dialog (or other component) class, made on first use.</summary>
        public static Component Dialog(Type t)
        {
            // A null type returns null at once, so a lookup that found no class produces no
            // prefab.
            if (t == null) return null;
            if (dialogs.TryGetValue(t, out Component c)) return c;
            Engine.Prefab(t.Name, g =>
            {
                g.AddComponent(typeof(RectTransform));
                // The component goes into the cache before Fill. If a field of the dialog refers
                // back to its own class, Dialog then returns this component instead of making the
                // prefab again.
                c = dialogs[t] = g.AddComponent(t);
                Fill(c, 0);
            });
            return c;
        }

        /// <summary>A plain prefab asset (a GameObject with components), named and made once.</summary>
        public static GameObject Prefab(string name, params string[] comps)
        {
            // Named prefabs are made once. The entry is stored before the components are added, so
            // a component that refers back to the same name gets this prefab.
            if (prefabs.TryGetValue(name, out GameObject g)) return g;
            g = prefabs[name] = Engine.Prefab(name, p => p.AddComponent(typeof(RectTransform)));
            foreach (string cn in comps) AddAny(g, cn);
            return g;
        }

        static void AddAny(GameObject go, string typeName)
        {
            Type t = T(typeName);
            if (t == null) { Console.Error.WriteLine("[host] no class " + typeName + " in the build yet"); return; }
            // A Button goes through AddButton, so it also gets an Image and a label child with the
            // object's name.
            if (t == typeof(Button)) { AddButton(go, go.name); return; }
            // Game classes are added with Add at depth 1 so their own fields get filled; engine
            // components are only added, with nothing filled.
            if (IsProject(t)) Add(go, typeName, 1); else if (go.GetComponent(t) == null) go.AddComponent(t);
        }

        public static Button AddButton(GameObject go, string label)
        {
            // Calling this again on the same object returns the existing Button, so wiring several
            // handlers to one object adds only one.
            Button b = go.GetComponent<Button>();
            if (b != null) return b;
            // An Image is added only when the object has no Graphic of any kind.
            if (go.GetComponent<Graphic>() == null) go.AddComponent<Image>();
            b = go.AddComponent<Button>();
            // A label child is made only when there is no Text anywhere below, inactive ones
            // included, and the object's graphic is an Image.
            if (go.GetComponentInChildren<Text>(true) == null && go.GetComponent<Graphic>() is Image)
                Obj("Text", go.transform, typeof(Text)).GetComponent<Text>().text = label;
            return b;
        }

        /// <summary>What the inspector would bind: target.method on this object's Button, with a fixed argument if it takes one.</summary>
        public static Selectable Wire(GameObject go, Component target, string method, string arg = null)
        {
            // The method is looked up by name through the base types, and it must have at most one
            // non-array parameter (see FindMethod).
            MethodInfo m = FindMethod(target.GetType(), method);
            if (m == null) { Console.Error.WriteLine("[host] no method " + target.GetType().Name + "." + method); return null; }
            ParameterInfo[] ps = m.GetParameters();
            // The first value control found decides the event: Dropdown, then Slider, then Toggle,
            // then InputField end-edit. Only when none is present is a Button added and its
            // onClick used.
            UnityEngine.Events.UnityEventBase ev = go.GetComponent<Dropdown>()?.onValueChanged ?? go.GetComponent<Slider>()?.onValueChanged
                ?? go.GetComponent<Toggle>()?.onValueChanged ?? (UnityEngine.Events.UnityEventBase)go.GetComponent<InputField>()?.onEndEdit;
            Selectable sel = go.GetComponent<Selectable>();
            if (ev == null) { Button b = AddButton(go, Label(go.name)); ev = b.onClick; sel = b; }
            // The no-argument binding is used when the method takes no parameters, or when it is a
            // value or end-edit event and no argument was given. Otherwise a fixed argument from
            // Arg is stored; for example, a Button bound to a one-parameter method with no
            // argument gets that parameter's default.
            if (ps.Length == 0 || (ev != (sel as Button)?.onClick && arg == null)) ev.AddPersistentListener(target, method);
            else ev.AddPersistentListener(target, method, Arg(ps[0], arg));
            return sel;
        }

        public static MethodInfo FindMethod(Type t, string name)
        {
            // The walk starts at the given type and moves up, so a derived class's method is found
            // before a base method of the same name. The first candidate with at most one
            // non-array parameter wins.
            for (; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Inst))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.GetParameters().Any(p => p.ParameterType.IsArray)) return m;
            return null;
        }

        /// <summary>A typed argument from text: the parameter's default when none is given.</summary>
        public static object Arg(ParameterInfo p, string text)
        {
            // With no text, the parameter's own default comes first. Failing that, a string gets
            // "", a bool gets true, another value type its zero (an int gets 0), and a reference
            // type null.
            Type t = p.ParameterType;
            if (text == null)
            {
                if (p.HasDefaultValue) return p.DefaultValue;
                if (t == typeof(string)) return "";
                if (t == typeof(bool)) return true;
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
            if (t == typeof(string)) return text;
            // Enum names are matched case-insensitively here, so "easy" fits a member named Easy.
            if (t.IsEnum) return Enum.Parse(t, text, true);
            // A class name stands for that dialog's prefab (what an inspector field would hold), e.g. DialogOpener.OpenDialog DialogLeaderBoards.
            if (typeof(UnityEngine.Object).IsAssignableFrom(t)) return T(text) is Type dt && t.IsAssignableFrom(dt) ? Dialog(dt) : null;
            // The invariant culture makes "1.5" parse the same whatever the machine's locale is.
            return Convert.ChangeType(text, t, CultureInfo.InvariantCulture);
        }

        // ---- names a person can type ----
        static readonly string[] prefixes = { "btn", "button", "Btn", "Button", "Click", "On", "prefab", "Prefab", "perfab" };
        /// <summary>
        /// These are removed in repeated passes until none applies, so stacked forms come off one
        /// after another: "OnButtonOKPressed" loses On, then Button, then Pressed, leaving "OK".
        /// Matching is case-sensitive, which is why case variants are listed separately.
        /// </summary>
        static readonly string[] suffixes = { "Clicked", "Click", "ClicK", "Pressed", "Press", "Button", "Btn" };

        /// <summary>"mBtnEditAge" -> "EditAge", "OnButtonOKPressed" -> "OK", "okButton" -> "ok".</summary>
        public static string Label(string name)
        {
            // Stripping can leave nothing: "OnClick" loses On and then Click. In that case the
            // whole name minus "(Clone)" is used, so a label is never empty.
            string n = Strip(name);
            return n.Length > 0 ? n : name.Replace("(Clone)", "");
        }

        /// <summary>A handler whose name says nothing but "click" (OnClick, OnButtonClicked): it sits on its own object.</summary>
        public static bool Generic(string method) { return Strip(method).Length == 0; }

        static string Strip(string name)
        {
            string n = name.Replace("(Clone)", "").Trim();
            // A leading m counts as a member prefix only before an uppercase letter, so "mBtnOK"
            // loses it and "mode" keeps it.
            if (n.Length > 1 && n[0] == 'm' && char.IsUpper(n[1])) n = n.Substring(1);
            for (bool again = true; again;)
            {
                again = false;
                foreach (string p in prefixes)
                    if (n.StartsWith(p) && (n.Length == p.Length || char.IsUpper(n[p.Length]) || char.IsDigit(n[p.Length]))) { n = n.Substring(p.Length); again = true; }
                foreach (string s in suffixes)
                    if (n.EndsWith(s)) { n = n.Substring(0, n.Length - s.Length); again = true; }
            }
            return n;
        }

        static bool IsHandler(MethodInfo m)
        {
            // Only public void methods count. IsSpecialName leaves out property and event
            // accessors.
            if (m.ReturnType != typeof(void) || !m.IsPublic || m.IsSpecialName) return false;
            // An override returns a base definition declared elsewhere, so it is skipped. The
            // method is then taken at the level where it was first declared, once the walk reaches
            // that level.
            if (m.GetBaseDefinition().DeclaringType != m.DeclaringType) return false;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length > 1) return false;
            // A single parameter is allowed when it has a default, or when it is a bool, string or
            // GameObject.
            if (ps.Length == 1 && !ps[0].HasDefaultValue && ps[0].ParameterType != typeof(bool) && ps[0].ParameterType != typeof(string) && ps[0].ParameterType != typeof(GameObject)) return false;
            string n = m.Name;
            // The name must look like a click handler: an OnClick/OnBtn/OnButton start, or On plus
            // a Clicked/Pressed/ClicK/Click ending.
            return n.StartsWith("OnClick") || n.StartsWith("OnBtn") || n.StartsWith("OnButton")
                || (n.StartsWith("On") && (n.EndsWith("Clicked") || n.EndsWith("Pressed") || n.EndsWith("ClicK") || n.EndsWith("Click")));
        }

        // ---- filling a component ----
        static IEnumerable<FieldInfo> Serialized(Type t)
        {
            // Only game classes are walked, so fields of engine base classes are never filled. The
            // derived class's fields come before its bases' fields.
            for (; t != null && IsProject(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Inst))
                    if (!f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }

        static FieldInfo Field(Type t, string name)
        {
            // Derived fields come first in Serialized, so a name declared at several levels
            // resolves to the most derived one.
            return Serialized(t).FirstOrDefault(f => f.Name == name);
        }

        static string SpecOf(Type t)
        {
            var parts = new List<string>();
            for (; t != null && IsProject(t); t = t.BaseType)
                if (Specs.TryGetValue(t.Name, out string s)) parts.Insert(0, s);
            return string.Join(";", parts);
        }

        /// <summary>
        /// Spec items, ';'-separated. `f=Type`: field f gets that prefab (dialogs, "prefab" fields) or component (found in
        /// the tree, else on a new child); `f=value`: a plain value; `f*N`: an array/list of N; `-f`: stays empty; `~f`:
        /// made inactive; `f@p`: f's object goes under p; `f#N`: a Dropdown with N options; `name:A,B`: the object
        /// (field, child path a/b, or "." itself) gets components; `name>Method(arg)`: its Button (or Dropdown, Slider,
        /// Toggle, InputField event) calls Method, `0..9>M(#)` makes ten, `name>Comp.Method` calls another component;
        /// `!Method`: no automatic button; `new`: project-class fields get new children too.
        /// </summary>
        public static void Fill(Component c, int depth)
        {
            Type type = c.GetType();
            string[] items = SpecOf(type).Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
            // done holds the field names a spec item has already handled, so the automatic pass
            // leaves those fields alone.
            var done = new HashSet<string>();
            var noAuto = new HashSet<string>();
            var inactive = new List<string>();
            // "new" lets Auto create children for fields of game classes too, which it otherwise
            // only reuses from the tree.
            bool make = items.Contains("new");
            // Items without '>' run first, so the fields and objects they set exist before any
            // wiring looks them up.
            foreach (string it in items.Where(i => !i.Contains('>')))
            {
                // A marker item only records the name, and later steps consult it: "-f" keeps f
                // out of Auto, "!M" keeps M from automatic wiring, and "~f" deactivates f at the
                // end.
                if (it.StartsWith("-")) { done.Add(it.Substring(1)); continue; }
                if (it.StartsWith("!")) { noAuto.Add(it.Substring(1)); continue; }
                if (it.StartsWith("~")) { inactive.Add(it.Substring(1)); continue; }
                if (it == "new") continue;
                int hash = it.IndexOf('#');
                // "list#3" adds options "option 0" to "option 2" to the Dropdown on that object,
                // plus a Label text when it has no caption. An object without a Dropdown is left
                // as it is.
                if (hash > 0)
                {
                    Dropdown d = At(c, it.Substring(0, hash), depth).GetComponent<Dropdown>();
                    for (int i = 0; d != null && i < int.Parse(it.Substring(hash + 1)); i++) d.options.Add(new Dropdown.OptionData("option " + i));
                    if (d != null && d.captionText == null) d.captionText = Obj("Label", d.transform, typeof(Text)).GetComponent<Text>();
                    continue;
                }
                int at = it.IndexOf('@');
                // "f@p" reparents f's object under p's, keeping local values. f is marked done so
                // Auto does not replace it.
                if (at > 0) { done.Add(it.Substring(0, at)); At(c, it.Substring(0, at), depth).transform.SetParent(At(c, it.Substring(at + 1), depth).transform, false); continue; }
                // '=' is tested before '*' and ':', so an item holding '=' is always read as a
                // value even if the rest holds the others.
                int eq = it.IndexOf('='), star = it.IndexOf('*'), colon = it.IndexOf(':');
                if (eq > 0) { done.Add(it.Substring(0, eq)); SetField(c, it.Substring(0, eq), it.Substring(eq + 1), depth); }
                else if (star > 0) { done.Add(it.Substring(0, star)); MakeArray(c, it.Substring(0, star), int.Parse(it.Substring(star + 1)), depth); }
                else if (colon > 0)
                {
                    string name = it.Substring(0, colon);
                    done.Add(name);
                    GameObject go = At(c, name, depth);
                    foreach (string cn in it.Substring(colon + 1).Split(',')) AddAny(go, cn.Trim());
                }
                else { done.Add(it); At(c, it, depth); }
            }
            foreach (FieldInfo f in Serialized(type))
                if (!done.Contains(f.Name)) Auto(c, f, depth, make);
            var wired = new HashSet<string>();
            foreach (string it in items.Where(i => i.Contains('>')))
            {
                string lhs = it.Substring(0, it.IndexOf('>')), rhs = it.Substring(it.IndexOf('>') + 1), arg = null;
                // "ok>Close(1)" gives lhs "ok", rhs "Close" and arg "1". Without parentheses, arg
                // stays null and Arg picks a default later.
                if (rhs.EndsWith(")")) { arg = rhs.Substring(rhs.IndexOf('(') + 1).TrimEnd(')'); rhs = rhs.Substring(0, rhs.IndexOf('(')); }
                // Recording the method here keeps the automatic pass below from wiring it a second
                // time.
                wired.Add(rhs);
                int dots = lhs.IndexOf("..");
                // "name>Comp.Method" binds to another component on the named object. If that
                // object has no such component, nothing is wired.
                if (rhs.Contains('.'))
                {
                    GameObject on = At(c, lhs, depth);
                    Component target = on.GetComponent(T(rhs.Substring(0, rhs.LastIndexOf('.'))));
                    if (target != null) Wire(on, target, rhs.Substring(rhs.LastIndexOf('.') + 1), arg);
                    continue;
                }
                // "0..9>Pick(#)" wires objects named "0" to "9", both ends included, each with '#'
                // in the argument replaced by its number: Pick(0) to Pick(9).
                if (dots > 0)
                    for (int i = int.Parse(lhs.Substring(0, dots)); i <= int.Parse(lhs.Substring(dots + 2)); i++)
                        Wire(At(c, i.ToString(), depth), c, rhs, arg?.Replace("#", i.ToString()));
                else Wire(At(c, lhs, depth), c, rhs, arg);
            }
            // Maps the label of each field's object to that object, case-insensitively. Only
            // objects below this component count, not its own object and not Text fields, and the
            // first field with a given label is kept.
            var fieldLabels = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
            foreach (FieldInfo f in Serialized(type))
            {
                GameObject g = (f.GetValue(c) as GameObject) ?? (f.GetValue(c) as Component)?.gameObject;
                if (g != null && g.transform.IsChildOf(c.transform) && g != c.gameObject && !(f.GetValue(c) is Text)) fieldLabels.TryAdd(Label(f.Name), g);
            }
            // The walk stops at BaseGameDialog and BaseGameScene, so handlers declared on those
            // two classes or their bases are never wired automatically.
            for (Type t = type; t != null && IsProject(t) && t.Name != "BaseGameDialog" && t.Name != "BaseGameScene"; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(Inst).Where(IsHandler))
                {
                    if (wired.Contains(m.Name) || noAuto.Contains(m.Name)) continue;
                    wired.Add(m.Name);
                    string label = Label(m.Name);
                    // A handler named only "click" goes on the component's own object. Otherwise
                    // it goes on the field with the same label, or on a child with that name, made
                    // if missing. OnCloseClicked is labeled "Close", so a field mBtnClose, also
                    // "Close", receives it.
                    Wire(Generic(m.Name) ? c.gameObject : fieldLabels.TryGetValue(label, out GameObject g) ? g : Child(c.transform, label), c, m.Name);
                }
            // The class's hook runs after all wiring, so it sees the finished object and can
            // change it.
            if (Hooks.TryGetValue(type.Name, out Action<Component> hook)) hook(c);
            // Deactivation is the last step, after the hook. At still makes the object if nothing
            // before did.
            foreach (string n in inactive) At(c, n, depth).SetActive(false);
        }

        /// <summary>The object a spec name stands for: a field's object (made if empty), else a child path (made if missing).</summary>
        static GameObject At(Component c, string name, int depth)
        {
            // "." names the component's own object.
            if (name == ".") return c.gameObject;
            int slash = name.IndexOf('/');
            if (slash > 0)
            {
                // "panel/ok/Text": the first segment resolves like any name (field or child), and
                // the rest are children, made where missing.
                Transform t = At(c, name.Substring(0, slash), depth).transform;
                foreach (string part in name.Substring(slash + 1).Split('/')) t = Child(t, part).transform;
                return t.gameObject;
            }
            FieldInfo f = Field(c.GetType(), name);
            if (f != null)
            {
                object v = f.GetValue(c);
                // A destroyed or missing Unity object compares equal to null through its
                // overloaded ==, so it counts as empty and is filled by Auto like a real null.
                if (v == null || (v is UnityEngine.Object uo && uo == null)) { Auto(c, f, depth); v = f.GetValue(c); }
                if (v is GameObject g) return g;
                if (v is Component comp) return comp.gameObject;
            }
            // A field of a type that is no object, or one Auto leaves empty, falls through to a
            // child of the same name.
            return Child(c.transform, name);
        }

        static GameObject Child(Transform parent, string name)
        {
            // With no slash, Transform.Find looks only at direct children, inactive ones included.
            Transform t = parent.Find(name);
            return t != null ? t.gameObject : Obj(name, parent);
        }

        static void SetField(Component c, string name, string value, int depth)
        {
            FieldInfo f = Field(c.GetType(), name);
            if (f == null) { Console.Error.WriteLine("[host] " + c.GetType().Name + " has no field " + name); return; }
            Type ft = f.FieldType;
            // Strings, primitives and enums take the text directly. Numbers use the invariant
            // culture, and enums here are matched case-sensitively.
            if (ft == typeof(string) || ft.IsPrimitive || ft.IsEnum)
            {
                f.SetValue(c, ft == typeof(string) ? value : ft.IsEnum ? Enum.Parse(ft, value) : Convert.ChangeType(value, ft, CultureInfo.InvariantCulture));
                return;
            }
            // "f=." points the field at this object itself, or at the field type's component on
            // it, which may be null.
            if (value == ".") { f.SetValue(c, ft == typeof(GameObject) ? (object)c.gameObject : c.GetComponent(ft)); return; }
            Type vt = T(value);
            if (vt == null) { Console.Error.WriteLine("[host] " + c.GetType().Name + "." + name + ": no class " + value + " yet"); return; }
            // A field named with "prefab" and holding a non-dialog class gets a shared prefab
            // named by the field's label: "prefabRow=RowItem" uses the prefab "Row" with a
            // RowItem. Anything else goes through Make, with creation allowed.
            object made = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 && !(BaseDialog?.IsAssignableFrom(vt) ?? false)
                ? Prefab(Label(name), value).GetComponent(vt) : Make(c, f.Name, vt, depth, true);
            // A GameObject field gets the object of the component that was made.
            if (made is Component mc && ft == typeof(GameObject)) made = mc.gameObject;
            // A result that does not fit the field's type is dropped, and the field is left as it
            // was.
            if (made != null && ft.IsInstanceOfType(made)) f.SetValue(c, made);
        }

        static void MakeArray(Component c, string name, int n, int depth)
        {
            FieldInfo f = Field(c.GetType(), name);
            if (f == null) { Console.Error.WriteLine("[host] " + c.GetType().Name + " has no field " + name); return; }
            // Generic fields are taken as List<T> with the element type as the first type
            // argument; the rest are arrays.
            bool list = f.FieldType.IsGenericType;
            Type et = list ? f.FieldType.GetGenericArguments()[0] : f.FieldType.GetElementType();
            var items = new List<object>();
            // Elements are named after the field with their index, so "slots*3" makes "slots0",
            // "slots1" and "slots2".
            for (int i = 0; i < n; i++) items.Add(Element(c, name + i, et, depth));
            if (list) { var l = (IList)Activator.CreateInstance(f.FieldType); foreach (object o in items) l.Add(o); f.SetValue(c, l); }
            else { Array a = Array.CreateInstance(et, n); for (int i = 0; i < n; i++) a.SetValue(items[i], i); f.SetValue(c, a); }
        }

        static object Element(Component c, string name, Type et, int depth)
        {
            // Each GameObject element is a fresh child.
            if (et == typeof(GameObject)) return Obj(name, c.transform);
            // reuse is false, so every component element is a new child instead of one component
            // found again in the tree.
            if (typeof(Component).IsAssignableFrom(et)) return Make(c, name, et, depth, true, false);
            if (typeof(UnityEngine.Object).IsAssignableFrom(et)) return Placeholder(et, name);
            // Strings get "" and plain serialized classes get a new instance, so no element is
            // null there.
            if (et == typeof(string)) return "";
            // A serialized class without a parameterless constructor is made the way the editor's serializer makes it.
            try { return Activator.CreateInstance(et, true); } catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(et); }
        }

        /// <summary>An object of class t for field `name` of c: a dialog prefab, a component already in the tree, or a new child
        /// (project classes only when the spec asks: `create`).</summary>
        static Component Make(Component c, string name, Type t, int depth, bool create, bool reuse = true)
        {
            Type bd = BaseDialog;
            // With reuse, this object is checked first and then the whole tree from its root,
            // depth first.
            Component there = reuse ? c.gameObject.GetComponent(t) ?? InTree(c.transform.root, t) : null;
            // Dialog classes never become children: the result is an instance already in the tree
            // or, when creation is allowed and the class is concrete, its prefab.
            if (bd != null && bd.IsAssignableFrom(t)) return there ?? (create && !t.IsAbstract ? Dialog(t) : null);
            if (IsProject(t))
            {
                // Nesting stops at depth 2. Fill at depth 0 may add a child filled at depth 1,
                // that one a child at 2, and that one a child at 3. A Fill at depth 3 creates
                // none, so a class that holds its own type cannot recurse without end.
                if (there != null || !create || depth > 2 || t.IsAbstract) return there;
                return Add(Obj(name, c.transform), t.FullName, depth + 1);
            }
            if (t.IsAbstract) return null;
            // Transform fields always get a new child, even with reuse.
            if (t == typeof(Transform) || t == typeof(RectTransform)) return Obj(name, c.transform).transform;
            // An engine component already on this object is reused before a child is made.
            if (reuse && c.gameObject.GetComponent(t) != null) return c.gameObject.GetComponent(t);
            GameObject go = Obj(name, c.transform);
            if (t == typeof(Button)) return AddButton(go, Label(name));
            // A new object already has a RectTransform, so asking for one returns that instead of
            // adding a second.
            return go.GetComponent(t) ?? go.AddComponent(t);
        }

        public static Component InTree(Transform t, Type type)
        {
            Component c = t.gameObject.GetComponent(type);
            // Depth-first and pre-order: the first match found is the highest one, leftmost among
            // equals.
            for (int i = 0; c == null && i < t.childCount; i++) c = InTree(t.GetChild(i), type);
            return c;
        }

        static object Placeholder(Type t, string name)
        {
            // Objects that only exist in a scene (GameObjects and components) or cannot be
            // instantiated get no placeholder.
            if (t.IsAbstract || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) return null;
            // Any failure in construction or naming yields null, and the caller then leaves the
            // field empty.
            try { var o = (UnityEngine.Object)Activator.CreateInstance(t, true); o.name = name; return o; }
            catch (Exception) { return null; }
        }

        /// <summary>A field left to the editor's defaults: child objects for UI parts, dialog prefabs by name, blank art.</summary>
        static void Auto(Component c, FieldInfo f, int depth, bool make = false)
        {
            Type ft = f.FieldType;
            object cur = f.GetValue(c);
            // A field already holding a live object is kept, so spec items and earlier fills are
            // never overwritten.
            if (cur is UnityEngine.Object uo && uo != null) return;
            // Fields of non-Unity types (numbers, strings, plain classes) keep their initializers.
            if (!typeof(UnityEngine.Object).IsAssignableFrom(ft)) return;
            string n = f.Name;
            if (ft == typeof(GameObject))
            {
                // GameObject fields named prefab, perfab or mPrefab get the shared prefab named by
                // their label; any other GameObject field gets a new child.
                bool isPrefab = n.StartsWith("prefab", StringComparison.OrdinalIgnoreCase) || n.StartsWith("perfab") || n.StartsWith("mPrefab");
                f.SetValue(c, isPrefab ? Prefab(Label(n)) : Obj(n, c.transform));
                return;
            }
            Type bd = BaseDialog;
            // A field typed as the base dialog class and not named prefab gets whatever dialog is
            // already in the tree, possibly none.
            if (bd != null && ft == bd && n.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) < 0)
            {
                f.SetValue(c, InTree(c.transform.root, bd));
                return;
            }
            if (bd != null && ft == bd)
            {
                // The dialog class is taken from the field name: "prefabLeaderBoard" becomes
                // "LeaderBoard" and then "DialogLeaderBoard", and the plural "DialogLeaderBoards"
                // is tried next. mPrefab is removed before prefab so its m does not remain.
                string rest = n.Replace("mPrefab", "").Replace("prefab", "").Replace("Prefab", "");
                if (!rest.StartsWith("Dialog")) rest = "Dialog" + rest;
                Type dt = T(rest) ?? T(rest + "s");
                if (dt == null || !bd.IsAssignableFrom(dt)) { Console.Error.WriteLine("[host] " + c.GetType().Name + "." + n + ": which dialog?"); return; }
                f.SetValue(c, Dialog(dt));
                return;
            }
            bool prefabName = n.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            // Component fields can create a child when the spec says "new", when the name holds
            // "prefab", or when the type is an engine type. Game classes are otherwise only reused
            // from the tree. Other Unity objects get a placeholder.
            object v = typeof(Component).IsAssignableFrom(ft) ? Make(c, n, ft, depth, make || prefabName || !IsProject(ft)) : Placeholder(ft, n);
            if (v != null) f.SetValue(c, v);
        }
    }
}
