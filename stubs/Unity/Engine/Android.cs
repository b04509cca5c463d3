// Stand-in for the Unity engine's Java bridge (UnityEngine.AndroidJavaObject, AndroidJavaClass): the Java side answered as a device would, from StandIn.Settings.
using System;
using System.Collections.Generic;
using System.IO;
using StandIn;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        internal readonly string className;
        internal readonly Dictionary<string, object> state = new Dictionary<string, object>();

        /// <summary>
        /// The arguments are ignored and no Java object is created; the real constructor calls the
        /// Java class's constructor with them.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) { AndroidDevice.Answer(this, methodName, args ?? new object[0], false); }
        public T Call<T>(string methodName, params object[] args) { return AndroidDevice.As<T>(AndroidDevice.Answer(this, methodName, args ?? new object[0], false)); }
        public void CallStatic(string methodName, params object[] args) { AndroidDevice.Answer(this, methodName, args ?? new object[0], true); }
        public T CallStatic<T>(string methodName, params object[] args) { return AndroidDevice.As<T>(AndroidDevice.Answer(this, methodName, args ?? new object[0], true)); }
        public T GetStatic<T>(string fieldName) { return AndroidDevice.As<T>(AndroidDevice.Field(this, fieldName)); }
        public T Get<T>(string fieldName) { return AndroidDevice.As<T>(AndroidDevice.Field(this, fieldName)); }
        /// <summary>
        /// This does nothing here; Unity's Dispose releases the Java reference the object holds.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// <summary>The Java classes the game calls, answered like the device: country, language and location permission
    /// from the settings "deviceCountry", "deviceLanguage", "locationPermission" (granted / denied / denied_forever);
    /// the notification prompt from "notificationPermission" (allow / deny; unset: the host answers with
    /// Engine.AnswerDevicePopup). Unknown calls are reported as "[device] call ..." and get a neutral answer.</summary>
    internal static class AndroidDevice
    {
        static readonly AndroidJavaObject activity = new AndroidJavaObject("android.app.Activity");
        static string location;
        static bool firebaseApp;

        // the object the location plugin sends its answer to (UnitySendMessage), as the game's Java plugin is built
        const string PermissionReceiver = "GameCore(Clone)";

        static string Location { get { return location ?? (location = Settings.Get("locationPermission", "granted")); } }

        internal static T As<T>(object v)
        {
            if (v == null) return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
            return v is T t ? t : (T)Convert.ChangeType(v, typeof(T));
        }

        internal static object Field(AndroidJavaObject o, string field)
        {
            if (field == "currentActivity") return activity;
            if (o.className == "android.content.Intent" && field.StartsWith("ACTION_")) return "android.intent.action." + field.Substring(7);
            if (o.className == "android.content.Intent" && field.StartsWith("EXTRA_")) return "android.intent.extra." + field.Substring(6);
            Console.Error.WriteLine("[device] get " + o.className + "." + field);
            // An unknown field is only logged and gives null here, which As turns into an empty
            // string or a default; Unity throws an AndroidJavaException when the Java field does
            // not exist.
            return null;
        }

        internal static object Answer(AndroidJavaObject o, string name, object[] args, bool isStatic)
        {
            switch (name)
            {
                case "getDeviceCountry": return Settings.Get("deviceCountry", "US");
                case "getDeviceLanguage": return Settings.Get("deviceLanguage", "English");
                case "isCoarseLocationPermissionGranted":
                case "IsCoarseLocationPermissionGranted": return Location == "granted";
                case "grantPermission":
                    {
                        // the system dialog: the player's answer is the setting; a grant sticks for the rest of the run
                        string answer = Location == "granted" ? "PERMISSION_GRANTED" : Location == "denied_forever" ? "PERMISSION_DENIED_NEVER_ASK_AGAIN" : "PERMISSION_DENIED";
                        Console.Error.WriteLine("[device] location permission asked: " + answer);
                        Engine.SendMessageLater(PermissionReceiver, "permissionRequestCallbackInternal", answer);
                        return null;
                    }
                case "ShowMessagePopup":
                    {
                        string title = Arg(args, 0), content = Arg(args, 1), receiver = Arg(args, 4), method = Arg(args, 5);
                        Console.Error.WriteLine("[device] popup " + title + ": " + content + " [" + Arg(args, 2) + " / " + Arg(args, 3) + "]");
                        Engine.AskDevicePopup(title + ": " + content, receiver, method);
                        return null;
                    }
                case "SaveData":
                    File.WriteAllText(Path.Combine(Application.persistentDataPath, Path.GetFileName(Arg(args, 0))), Arg(args, 1));
                    return null;
                case "ShowCustomTab": Application.OpenURL(Arg(args, 0)); return null;
                case "Vibrate": Console.Error.WriteLine("[device] vibrate " + Arg(args, 0) + " ms"); return null;
                case "myPid": return Environment.ProcessId;
                // The pid argument is ignored and no process is killed: this only asks the host to
                // quit, so the game's code after the call keeps running, unlike Android's
                // killProcess on the app's own pid.
                case "killProcess": Console.Error.WriteLine("[device] process killed"); Engine.QuitRequested = true; return null;
                case "moveTaskToBack": Console.Error.WriteLine("[device] app moved to the background"); return true;
                case "setAction": o.state["action"] = Arg(args, 0); return o;
                case "setType": o.state["type"] = Arg(args, 0); return o;
                case "putExtra": o.state[Arg(args, 0)] = args.Length > 1 ? args[1] : null; return o;
                case "startActivity":
                    {
                        var intent = args.Length > 0 ? args[0] as AndroidJavaObject : null;
                        if (intent != null && intent.state.TryGetValue("android.intent.extra.TEXT", out object text))
                        {
                            Console.Error.WriteLine("[device] share " + text);
                            lock (Engine.SharedTexts) Engine.SharedTexts.Add(Convert.ToString(text));
                        }
                        else Console.Error.WriteLine("[device] start activity");
                        return null;
                    }
                case "setApplicationId": case "setApiKey": case "setGcmSenderId": case "setProjectId": return o;
                case "build": return new AndroidJavaObject("com.google.firebase.FirebaseOptions");
                case "getApps": return new AndroidJavaObject("java.util.List") { state = { ["empty"] = !firebaseApp } };
                case "isEmpty": return o.state.TryGetValue("empty", out object e) && (bool)e;
                case "initializeApp": firebaseApp = true; return new AndroidJavaObject("com.google.firebase.FirebaseApp");
            }
            // An unknown method is logged and answered with null, which As turns into an empty
            // string or a default; Unity throws an AndroidJavaException when the Java method does
            // not exist.
            Console.Error.WriteLine("[device] call " + o.className + "." + name);
            return null;
        }

        static string Arg(object[] args, int i) { return i < args.Length ? Convert.ToString(args[i]) : ""; }
    }
}

namespace StandIn
{
    public static partial class Engine
    {
        /// <summary>Texts the game handed to the device's share sheet.</summary>
        public static readonly List<string> SharedTexts = new List<string>();

        /// <summary>A device prompt waiting for the player ("title: text"), or null.</summary>
        public static string PendingDevicePopup { get; private set; }
        static string popupReceiver, popupMethod;

        internal static void AskDevicePopup(string text, string receiver, string method)
        {
            string preset = Settings.Get("notificationPermission");
            if (preset == "allow" || preset == "deny") { SendMessageLater(receiver, method, preset == "allow" ? "1" : "0"); return; }
            PendingDevicePopup = text; popupReceiver = receiver; popupMethod = method;
        }

        /// <summary>The player answers the device prompt: the game's callback gets "1" (yes) or "0" in the next frame.</summary>
        public static bool AnswerDevicePopup(bool yes)
        {
            if (PendingDevicePopup == null) return false;
            PendingDevicePopup = null;
            SendMessageLater(popupReceiver, popupMethod, yes ? "1" : "0");
            return true;
        }
    }
}
