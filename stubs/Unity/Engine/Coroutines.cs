// Stand-in for the Unity engine coroutines (UnityEngine.Coroutine, YieldInstruction, WaitForSeconds, WaitUntil, AsyncOperation, ...): run by Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        double until = -1;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.unscaled + seconds;
                if (Time.unscaled < until) return true;
                until = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal float progressValue;
        internal bool done;
        public bool isDone { get { return done; } }
        public float progress { get { return progressValue; } }
        public bool allowSceneActivation { get; set; } = true;
        /// <summary>
        /// priority is stored but never read here. Unity uses it to order pending async operations.
        /// </summary>
        public int priority { get; set; }
        /// <summary>
        /// Handlers run only from Finish, so a handler added after the operation is done never
        /// fires here. Unity calls a handler registered after completion straight away.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Finish()
        {
            progressValue = 1f;
            done = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        // what it waits for
        internal int readyFrame;
        internal double readyTime;
        internal bool endOfFrame;
        internal Coroutine waitingFor;
        internal AsyncOperation waitingOp;
    }

    /// <summary>Runs every coroutine: up to its first yield when started, then in the frame's coroutine phase
    /// (after Update) or its end-of-frame phase, as its last yield asks.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (owner.go == null || !owner.go.activeInHierarchy || owner.destroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        static bool Ready(Coroutine c, bool endPhase)
        {
            if (c.done) return false;
            if (c.endOfFrame) return endPhase && c.readyFrame <= Time.frameCount;
            if (endPhase) return false;
            if (c.waitingFor != null) return c.waitingFor.done;
            if (c.waitingOp != null) return c.waitingOp.isDone;
            return Time.frameCount >= c.readyFrame && Time.scaled >= c.readyTime;
        }

        /// <summary>Resumes every coroutine whose wait is over; endPhase is the end-of-frame pass.</summary>
        internal static void Run(bool endPhase)
        {
            foreach (Coroutine c in running.ToArray())
                if (Ready(c, endPhase) && c.owner.go != null && !c.owner.destroyed) Step(c);
            running.RemoveAll(c => c.done);
        }

        static void Step(Coroutine c)
        {
            c.endOfFrame = false; c.waitingFor = null; c.waitingOp = null; c.readyTime = 0;
            while (!c.done)
            {
                if (c.stack.Count == 0) { Finish(c); return; }
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.done) return; // stopped from inside
                if (!more) { c.stack.Pop(); continue; }
                object y = top.Current;
                switch (y)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSeconds w: c.readyFrame = Time.frameCount + 1; c.readyTime = Time.scaled + w.seconds - 1e-6; return;
                    case WaitForEndOfFrame _: c.endOfFrame = true; c.readyFrame = Engine.inEndOfFrame ? Time.frameCount + 1 : Time.frameCount; return;
                    case Coroutine other: if (other.done) continue; c.waitingFor = other; return;
                    case AsyncOperation op: if (op.isDone) continue; c.waitingOp = op; return;
                    // WaitForFixedUpdate, null and any other value all end up here and resume in
                    // the next frame's coroutine phase, because this stub has no fixed-timestep
                    // loop. Unity resumes WaitForFixedUpdate right after the next FixedUpdate.
                    default: c.readyFrame = Time.frameCount + 1; return;
                }
            }
        }

        static void Finish(Coroutine c) { c.done = true; c.stack.Clear(); }

        internal static void Stop(MonoBehaviour owner, Coroutine handle, IEnumerator routine, string methodName)
        {
            foreach (Coroutine c in running)
            {
                if (c.owner != owner || c.done) continue;
                if ((handle != null && c == handle) || (routine != null && c.routine == routine) || (methodName != null && c.methodName == methodName))
                    Finish(c);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running) if (c.owner == owner) Finish(c);
        }
    }
}
