// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvents with persistent (inspector) and runtime listeners.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

    /// <summary>One inspector binding: a method of a target object by name (remapped by Instantiate like any
    /// serialized reference), with an optional fixed argument; or a plain delegate the host wired.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;
        public bool hasArgument;
        public Delegate call;

        internal void Invoke(object[] eventArgs)
        {
            if (call != null) { call.DynamicInvoke(call.Method.GetParameters().Length == 0 ? null : eventArgs); return; }
            if (target == null) return;
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (MethodInfo m in target.GetType().GetMethods(all))
            {
                // A method is matched by name and parameter count only, taking the first overload
                // that GetMethods lists. An argument of the wrong type throws, and InvokeAll logs
                // it. Unity's persistent calls also match the stored argument types.
                if (m.Name != methodName) continue;
                int n = m.GetParameters().Length;
                object[] args = n == 0 ? null : hasArgument ? new[] { argument } : n == eventArgs.Length ? eventArgs : null;
                if (n > 0 && args == null) continue;
                m.Invoke(target, args);
                return;
            }
            Debug.LogError("UnityEvent: no method " + methodName + " on " + target);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> persistentCalls = new List<PersistentCall>();
        [NonSerialized] readonly List<Delegate> runtime = new List<Delegate>();

        public int GetPersistentEventCount() { return persistentCalls.Count; }
        public Object GetPersistentTarget(int index) { return persistentCalls[index].target; }
        public string GetPersistentMethodName(int index) { return persistentCalls[index].methodName; }

        /// <summary>For the host: what the inspector would bind. A delegate on a UnityEngine.Object method is kept as
        /// target + method name, so an Instantiate'd copy calls its own copy of the target.</summary>
        public void AddPersistentListener(Delegate call)
        {
            if (call.Target is Object o && call.GetInvocationList().Length == 1)
                persistentCalls.Add(new PersistentCall { target = o, methodName = call.Method.Name });
            else persistentCalls.Add(new PersistentCall { call = call });
        }
        public void AddPersistentListener(Object target, string methodName) { persistentCalls.Add(new PersistentCall { target = target, methodName = methodName }); }
        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument, hasArgument = true });
        }

        protected void AddCall(Delegate d) { if (d != null) runtime.Add(d); }
        protected void RemoveCall(Delegate d) { runtime.Remove(d); }
        public void RemoveAllListeners() { runtime.Clear(); }

        /// <summary>Inspector listeners first, then runtime ones; a listener that throws is logged and the rest still run.</summary>
        protected void InvokeAll(object[] args, Action<Delegate> runtimeCall)
        {
            foreach (PersistentCall p in persistentCalls.ToArray())
            {
                try { p.Invoke(args); }
                catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
            }
            foreach (Delegate d in runtime.ToArray())
            {
                try { runtimeCall(d); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { InvokeAll(new object[0], d => ((UnityAction)d)()); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { InvokeAll(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0)); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1) { InvokeAll(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1)); }
    }
}
