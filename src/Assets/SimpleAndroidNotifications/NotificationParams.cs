/*
 * Plain data holder for one notification: an id, a delay, the texts, sound, vibration and light
 * switches that all default to on, and icon settings.
 */
using UnityEngine;
using System;

namespace Assets.SimpleAndroidNotifications
{
    public class NotificationParams
    {
        public int Id;
        public TimeSpan Delay;

        public string Title;
        public string Message;
        public string Ticker;

        public bool Sound = true;
        public bool Vibrate = true;
        public bool Light = true;

        public NotificationIcon SmallIcon;
        public Color SmallIconColor;
        public string LargeIcon;
    }
}
