// Stand-in support shared by the SDK stand-ins (not part of any SDK): records what they are given, and runs their callbacks on the game's frames.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace StandIn
{
    /// <summary>One line per thing an SDK stand-in was given: to {dataFolder}/standin-events.log and to standard error.</summary>
    public static class SdkRecorder
    {
        static readonly object gate = new object();

        public static void Line(string line)
        {
            lock (gate)
            {
                Console.Error.WriteLine("[sdk] " + line);
                try
                {
                    string dir = Settings.GetPath("dataFolder");
                    if (dir == null) return;
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, "standin-events.log"), line + "\n");
                }
                catch (IOException e) { Console.Error.WriteLine("[sdk] cannot write the event log: " + e.Message); }
            }
        }
    }

    /// <summary>
    /// Runs SDK callbacks the way a native plugin delivers them: on the main thread, in a later frame
    /// (Next), after some game time (After), or whenever a worker thread hands a result back (Post).
    /// </summary>
    public class SdkFrames : MonoBehaviour
    {
        static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
        static readonly List<KeyValuePair<float, Action>> timed = new List<KeyValuePair<float, Action>>();
        static float clock;
        static SdkFrames runner;
        static readonly object gate = new object();

        /// <summary>Makes the one runner; a game's task continuation may call this from a worker thread while the main
        /// thread does, and a second runner would run the clock twice as fast.</summary>
        public static void Prepare()
        {
            lock (gate)
            {
                if (runner != null) return;
                GameObject go = new GameObject("StandIn SDK callbacks");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<SdkFrames>();
            }
        }

        /// <summary>From any thread: runs on the main thread in the next frame.</summary>
        public static void Post(Action a) { posted.Enqueue(a); }

        /// <summary>From the main thread: runs in the next frame.</summary>
        public static void Next(Action a) { Prepare(); posted.Enqueue(a); }

        /// <summary>From the main thread: runs once this many seconds of game time have passed.</summary>
        public static void After(float seconds, Action a) { Prepare(); timed.Add(new KeyValuePair<float, Action>(clock + seconds, a)); }

        void Update()
        {
            clock += Time.deltaTime;
            for (int n = posted.Count; n > 0 && posted.TryDequeue(out Action a); n--) Run(a);
            for (int i = 0; i < timed.Count; i++)
            {
                if (timed[i].Key > clock) continue;
                Action a = timed[i].Value;
                timed.RemoveAt(i--);
                Run(a);
            }
        }

        static void Run(Action a)
        {
            try { a(); }
            catch (Exception e) { Console.Error.WriteLine("[sdk] exception in a callback: " + e); }
        }
    }
}
