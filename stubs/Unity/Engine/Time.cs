// Stand-in for the Unity engine (UnityEngine.Time, Screen, SleepTimeout, Debug, Handheld): a fixed-step clock, a settings-sized screen, logs on standard error.
using System;
using StandIn;

namespace UnityEngine
{
    /// <summary>Advanced only by Engine.Frame, one fixed step per frame, so runs repeat exactly.</summary>
    public static class Time
    {
        internal static double scaled, unscaled, levelStart;
        internal static float delta, unscaledDelta;
        static float scale = 1f;

        public static float time { get { return (float)scaled; } }
        public static float deltaTime { get { return delta; } }
        public static float unscaledTime { get { return (float)unscaled; } }
        public static float unscaledDeltaTime { get { return unscaledDelta; } }
        public static float realtimeSinceStartup { get { return (float)unscaled; } }
        public static float timeSinceLevelLoad { get { return (float)(scaled - levelStart); } }
        public static float smoothDeltaTime { get { return delta; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get { return (float)scaled; } }
        public static int frameCount { get; internal set; }
        public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
    }

    public struct Resolution
    {
        public int width, height, refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }

    /// <summary>Size from the settings "screenWidth"/"screenHeight" (default 1920x1080) and "screenDpi" (default 320).</summary>
    public static class Screen
    {
        public static int width { get { return Settings.GetInt("screenWidth", 1920); } }
        public static int height { get { return Settings.GetInt("screenHeight", 1080); } }
        public static float dpi { get { return Settings.GetInt("screenDpi", 320); } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
        public static Resolution[] resolutions { get { return new[] { currentResolution }; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool fullScreen { get; set; } = true;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
        public static void SetResolution(int w, int h, bool full) { Settings.Overrides["screenWidth"] = w.ToString(); Settings.Overrides["screenHeight"] = h.ToString(); fullScreen = full; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    /// <summary>Every line goes to standard error with its level; standard output belongs to the host.</summary>
    public static class Debug
    {
        static readonly object gate = new object();
        public static bool isDebugBuild { get { return true; } }

        internal static void Write(string level, object message)
        {
            lock (gate) Console.Error.WriteLine("[" + level + "] " + (message == null ? "Null" : message.ToString()));
        }
        public static void Log(object message) { Write("log", message); }
        public static void Log(object message, Object context) { Write("log", message); }
        public static void LogFormat(string format, params object[] args) { Write("log", string.Format(format, args)); }
        public static void LogWarning(object message) { Write("warning", message); }
        public static void LogWarning(object message, Object context) { Write("warning", message); }
        public static void LogWarningFormat(string format, params object[] args) { Write("warning", string.Format(format, args)); }
        public static void LogError(object message) { Write("error", message); }
        public static void LogError(object message, Object context) { Write("error", message); }
        public static void LogErrorFormat(string format, params object[] args) { Write("error", string.Format(format, args)); }
        public static void LogException(Exception exception) { Write("exception", exception); }
        public static void LogException(Exception exception, Object context) { Write("exception", exception); }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { Write("draw", start + " -> " + end + " for " + duration + " s"); }
        public static void Assert(bool condition) { if (!condition) Write("assert", "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write("assert", message); }
    }

    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }

    public class Handheld
    {
        /// <summary>The device plays the movie and returns when it ends, the network answering meanwhile; here it is
        /// reported and "ends" once the calls in flight are answered (at most the setting "movieSeconds").</summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
        {
            Console.Error.WriteLine("[device] play movie " + path);
            StandIn.Net.WaitIdle(StandIn.Settings.GetInt("movieSeconds", 3));
            return true;
        }
        public static void Vibrate() { Console.Error.WriteLine("[device] vibrate"); }
    }
}
