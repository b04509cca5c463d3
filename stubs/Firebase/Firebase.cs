// Stand-in for the Firebase Unity SDK (Firebase, Firebase.Analytics, Firebase.Messaging): records what it is given (a reserved user property name is refused, as the SDK does); the push token is made for the local player.
using System;
using System.Threading.Tasks;
using StandIn;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public sealed class FirebaseApp
    {
        /// <summary>Completes on a worker thread, as the SDK's check does; nothing is missing here.</summary>
        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            return Task.Run(() => DependencyStatus.Available);
        }
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        static bool collecting = true;

        public static void SetAnalyticsCollectionEnabled(bool enabled)
        {
            collecting = enabled;
            SdkRecorder.Line("analytics collection " + (enabled ? "enabled" : "disabled"));
        }

        /// <summary>A reserved name (user_id, first_open_time, last_deep_link_referrer, or a firebase_, google_ or ga_ prefix) is
        /// refused, as the SDK does.</summary>
        public static void SetUserProperty(string name, string property)
        {
            if (!collecting) return;
            bool reserved = name == "user_id" || name == "first_open_time" || name == "last_deep_link_referrer"
                || name.StartsWith("firebase_") || name.StartsWith("google_") || name.StartsWith("ga_");
            SdkRecorder.Line("analytics user_property " + name + (reserved ? " refused: reserved name" : "=" + property));
        }

        public static void SetUserId(string userId)
        {
            if (collecting) SdkRecorder.Line("analytics user_id " + userId);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            if (collecting) SdkRecorder.Line("analytics event " + name + " " + parameterName + " " + parameterValue);
        }
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessage
    {
        public string From { get; internal set; }
        public byte[] RawData { get; internal set; }
    }

    public sealed class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }
        public TokenReceivedEventArgs(string token) { Token = token; }
    }

    public sealed class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; private set; }
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
    }

    public static class FirebaseMessaging
    {
        static EventHandler<TokenReceivedEventArgs> tokenReceived;

        public static bool TokenRegistrationOnInitEnabled { get; set; }

        /// <summary>No server sends pushes here, so this never fires.</summary>
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;

        /// <summary>A new listener gets the device's token in a later frame, once registration is on.</summary>
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add
            {
                tokenReceived += value;
                if (!TokenRegistrationOnInitEnabled) return;
                string token = "fcm-" + Settings.Get("playerId", "device");
                SdkRecorder.Line("push token " + token);
                SdkFrames.Next(() => value(null, new TokenReceivedEventArgs(token)));
            }
            remove { tokenReceived -= value; }
        }

        public static void Subscribe(string topic) { SdkRecorder.Line("push subscribe " + topic); }

        public static void Unsubscribe(string topic) { SdkRecorder.Line("push unsubscribe " + topic); }
    }
}
