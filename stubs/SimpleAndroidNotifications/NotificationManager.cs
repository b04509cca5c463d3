// Stand-in for the Simple Android Notifications asset (Assets.SimpleAndroidNotifications): records the local notifications scheduled and cancelled.
using System;
using System.Reflection;
using StandIn;

namespace Assets.SimpleAndroidNotifications
{
    public enum NotificationIcon { Message }

    public static class NotificationManager
    {
        /// <summary>Takes the game's NotificationParams (declared with the game's files, so it is read by member name here).</summary>
        public static int SendCustom(object notificationParams)
        {
            int id = (int)Field(notificationParams, "Id");
            TimeSpan delay = (TimeSpan)Field(notificationParams, "Delay");
            SdkRecorder.Line("notification send id=" + id + " delay=" + (long)delay.TotalSeconds + " title=" + Field(notificationParams, "Title") + " message=" + Field(notificationParams, "Message"));
            return id;
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        public static void Cancel(int id) { SdkRecorder.Line("notification cancel id=" + id); }

        public static void CancelAll() { SdkRecorder.Line("notification cancel_all"); }
    }
}
