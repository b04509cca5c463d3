// Stand-in for Zenject (dependency injection): [Inject] field injection from bindings to one shared gameCore prefab instance.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute { }

    public class DiContainer
    {
        // One live instance per prefab, shared by every container: the object the bindings resolve into, kept across scenes.
        static readonly Dictionary<GameObject, GameObject> prefabInstances = new Dictionary<GameObject, GameObject>();
        readonly Dictionary<Type, Binding> bindings = new Dictionary<Type, Binding>();

        internal class Binding
        {
            public Type Contract, Concrete;
            public GameObject Prefab;
            public bool Single;
            public object Instance;
        }

        public BindBinder<TContract> Bind<TContract>()
        {
            var b = new Binding { Contract = typeof(TContract), Concrete = typeof(TContract) };
            bindings[b.Contract] = b;
            return new BindBinder<TContract>(b);
        }

        /// <summary>The bound object for a contract type, or null when it is not bound (or not resolvable).</summary>
        public object TryResolve(Type contract)
        {
            if (!bindings.TryGetValue(contract, out Binding b)) return null;
            if (b.Single && b.Instance is UnityEngine.Object uo && uo != null) return b.Instance;
            object result = null;
            if (b.Prefab != null)
            {
                GameObject go = PrefabInstance(b.Prefab);
                result = go == null ? null : (object)go.GetComponent(b.Concrete);
                if (result is UnityEngine.Object ro && ro == null) result = null;
            }
            if (b.Single) b.Instance = result;
            return result;
        }

        /// <summary>Fills every [Inject] instance field (any access, inherited too) whose type is bound; statics are never touched.</summary>
        public void Inject(object target)
        {
            if (target == null) return;
            foreach (FieldInfo f in InjectFields(target.GetType()))
            {
                if (!bindings.ContainsKey(f.FieldType)) continue;
                object value = TryResolve(f.FieldType);
                if (value != null) f.SetValue(target, value);
            }
        }

        static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        static List<FieldInfo> InjectFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> list)) return list;
            list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsDefined(typeof(InjectAttribute), true)) list.Add(f);
            fieldCache[type] = list;
            return list;
        }

        // The prefab is cloned while inactive, so its components get their fields injected before any Awake runs;
        // then the clone is activated (Awake/OnEnable) and kept across scene loads.
        GameObject PrefabInstance(GameObject prefab)
        {
            if (prefabInstances.TryGetValue(prefab, out GameObject live) && live != null) return live;
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            GameObject clone;
            try { clone = UnityEngine.Object.Instantiate(prefab); }
            finally { if (wasActive) prefab.SetActive(true); }
            clone.name = prefab.name + "(Clone)";
            prefabInstances[prefab] = clone;
            UnityEngine.Object.DontDestroyOnLoad(clone);
            foreach (MonoBehaviour mb in clone.GetComponentsInChildren<MonoBehaviour>(true)) Inject(mb);
            if (wasActive) clone.SetActive(true);
            return clone;
        }
    }

    public class ScopeBinder
    {
        internal readonly DiContainer.Binding binding;
        internal ScopeBinder(DiContainer.Binding b) { binding = b; }
        public ScopeBinder AsSingle() { binding.Single = true; return this; }
    }

    public class FromBinder : ScopeBinder
    {
        internal FromBinder(DiContainer.Binding b) : base(b) { }
        /// <summary>Resolves to the component of the bound concrete type on the (one shared) instance of this prefab.</summary>
        public ScopeBinder FromPrefab(GameObject prefab)
        {
            if (prefab == null) throw new ArgumentNullException(nameof(prefab), "Zenject: FromPrefab needs a prefab");
            binding.Prefab = prefab;
            return this;
        }
    }

    public class BindBinder<TContract> : FromBinder
    {
        internal BindBinder(DiContainer.Binding b) : base(b) { }
        public FromBinder To<TConcrete>() where TConcrete : TContract
        {
            binding.Concrete = typeof(TConcrete);
            return this;
        }
    }

    public abstract class MonoInstaller : MonoBehaviour
    {
        DiContainer container;
        bool installed;

        public DiContainer Container { get { return container ??= new DiContainer(); } }

        public virtual void InstallBindings() { }

        // Runs the bindings when the installer wakes (the host creates it in scene 0 before anything else),
        // then hands the engine the injector it calls for each MonoBehaviour just before Awake.
        protected void Awake() { Install(); }

        public void Install()
        {
            if (installed) return;
            installed = true;
            InstallBindings();
            DiContainer c = Container;
            StandIn.Engine.Injector = mb => c.Inject(mb);
        }
    }

    public abstract class MonoInstaller<TDerived> : MonoInstaller where TDerived : MonoInstaller<TDerived> { }
}
