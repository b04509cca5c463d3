// Stand-in support, not part of any SDK: counts the stand-ins' network calls in flight, so the host can keep game time
// to the clock while the game waits on the network (as on a device), instead of running frames ahead of the replies.
using System;
using System.Threading;

namespace StandIn
{
    public static class Net
    {
        static int pending;
        static readonly ManualResetEventSlim idle = new ManualResetEventSlim(true);

        public static void Begin() { if (Interlocked.Increment(ref pending) > 0) idle.Reset(); }

        public static void End() { if (Interlocked.Decrement(ref pending) <= 0) idle.Set(); }

        /// <summary>Blocks until no call is in flight or the time is up; true when idle.</summary>
        public static bool WaitIdle(double seconds) { return Volatile.Read(ref pending) <= 0 || idle.Wait(TimeSpan.FromSeconds(seconds)); }
    }
}
