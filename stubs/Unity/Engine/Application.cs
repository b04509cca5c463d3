// Stand-in for the Unity engine (UnityEngine.Application): an Android device whose folders, version, language and network come from StandIn.Settings.
using System;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, tvOS = 31 }
    public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
        English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Icelandic = 19,
        Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27,
        Portuguese = 28, Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35,
        Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42, Hungarian = 18,
    }

    public static class Application
    {
        static string Folder(string path) { Directory.CreateDirectory(path); return path; }

        /// <summary>The data folder (setting "dataFolder"), created on first use.</summary>
        public static string persistentDataPath { get { return Folder(Settings.GetPath("dataFolder", "data")); } }
        public static string temporaryCachePath { get { return Folder(Path.Combine(persistentDataPath, "cache")); } }
        public static string dataPath { get { return Path.GetDirectoryName(Settings.GetPath("resourcesFolder", "src/Resources")); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>
        /// Always reports an Android device, whatever machine runs it, whereas Unity reports the
        /// platform actually running; isMobilePlatform, isEditor and isPlaying below are fixed in
        /// the same way.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version { get { return Settings.Get("appVersion", "1.0"); } }
        public static string productName { get { return Settings.Get("productName", "Game"); } }
        public static string companyName { get { return Settings.Get("companyName", "Company"); } }
        public static string identifier { get { return Settings.Get("appIdentifier", "com.standin.game"); } }
        public static string bundleIdentifier { get { return identifier; } }
        public static string unityVersion { get { return "2018.4.0f1"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static NetworkReachability internetReachability
        {
            // Gives only two answers: the "online" setting yields local-network reachability,
            // otherwise none. Carrier data is never reported, whereas Unity reads the device's
            // real connection.
            get { return Settings.GetBool("online", true) ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
        }

        public static SystemLanguage systemLanguage
        {
            // A deviceLanguage setting that names no enum member (case ignored) gives Unknown;
            // Unity reads the device's own language instead.
            get { return Enum.TryParse(Settings.Get("deviceLanguage", "English"), true, out SystemLanguage l) ? l : SystemLanguage.Unknown; }
        }

        public static string loadedLevelName { get { return SceneManagement.SceneManager.GetActiveScene().name; } }
        public static int loadedLevel { get { return SceneManagement.SceneManager.GetActiveScene().buildIndex; } }

        /// <summary>The device opens the page in its browser; here it is reported and listed in Engine.OpenedUrls.</summary>
        public static void OpenURL(string url)
        {
            Console.Error.WriteLine("[device] open url " + url);
            lock (Engine.OpenedUrls) Engine.OpenedUrls.Add(url);
        }

        /// <summary>Sets Engine.QuitRequested; OnApplicationQuit follows at the end of the frame.</summary>
        public static void Quit()
        {
            Console.Error.WriteLine("[device] quit");
            Engine.QuitRequested = true;
        }
        public static void Quit(int exitCode) { Quit(); }
    }
}
