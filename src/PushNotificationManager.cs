using UnityEngine;
using System;
using Assets.SimpleAndroidNotifications;

public class PushNotificationManager : MonoBehaviour
{
	// MARK: Variables
	private AndroidJavaClass nativeNotification;
    private AndroidJavaClass customFirebaseInstanceIDService;
	bool wasRunningInBackground;

    public enum NotificationType
    {
        TYPE_1 = 0,
        TYPE_2,
        TYPE_3,
        TYPE_4,
        TYPE_5,
        TYPE_6,
        TYPE_7,
        TYPE_8,
        TYPE_9,
        TYPE_10,
        TYPE_11,
        TYPE_12,
        TYPE_13,
        TYPE_14,
        TYPE_15
    }

	// MARK: OPTIONS
    public static bool IsNotificationEnabled
    {
        get
        {
            if (GameConfigs.IsInGDPRRegion && (AccountManager.Instance.IsUnderAge || !GameConfigs.ConsentAccepted))
            {
                return false;
            }
			return PlayerPrefs.GetInt("KEY_ENABLE_NOTIFICATION", 1) == 1;
        }
		set
        {
            PlayerPrefs.SetInt("KEY_ENABLE_NOTIFICATION", value ? 1 : 0);
        }
    }

	void Awake()
	{
		this.wasRunningInBackground = false;
	}

	/// <summary>
	/// Tracks whether the app went to the background.
	/// </summary>
	/// <param name="pauseStatus">If set to <c>true</c> pause status.</param>
	void OnApplicationPause(bool pauseStatus)
	{
		if (pauseStatus) {
			if (!wasRunningInBackground) {
				wasRunningInBackground = true;
			}

		} else {
			if (wasRunningInBackground) {
				wasRunningInBackground = false;
			}
		}
	}

	/// <summary>
	/// Lose focus -> need remind
	/// </summary>
	/// <param name="hasFocus">If set to <c>true</c> has focus.</param>
	void OnApplicationFocus(bool hasFocus)
	{
		// Everything is cancelled before rescheduling, so repeated focus losses replace the
		// pending reminders rather than add more.
		if (!hasFocus) {
			DeployLocalNotifications ("LOSE FOCUS");
		} 
	}

	/// <summary>
	/// Deploy the notification.
	/// NOT BE ABLE TO RUN COROUTINE onAppPaused() Because the app is pause
	/// </summary>
	void OnApplicationQuit()
	{
		DeployLocalNotifications ("QUIT");
	}

	public void RegisterForNotification () {
	}
                     
    /// <summary>
    /// Pending notifications are cancelled on both branches, so disabling also removes anything
    /// scheduled earlier.
    /// </summary>
    private void DeployLocalNotifications(string launchPoint = "")
    {
		if (IsNotificationEnabled) {
			if (!launchPoint.Equals (string.Empty)) {
				PhoenixDebug.Log ("NOTIFICATION", "Scheduling local notifications on " + launchPoint);
			}
            CancelAllNotifications ();
			ClearAllNotification ();
            NotificationDispatcher.RemindUserToComeback();

        } else {
			PhoenixDebug.Log ("NOTIFICATION", "Notification is disabled");
            CancelAllNotifications();
			ClearAllNotification ();
        }
    }

	/// <summary>
	/// Schedules a local notification.
	/// </summary>
	/// <param name="id">Id.</param>
	/// <param name="title">Title.</param>
	/// <param name="message">Message.</param>
	/// <param name="scheduledTime">Scheduled time.</param>
    public void ScheduleNotifications (
        int id, 
		string title, 
		string message, 
		DateTime scheduledTime,
        NotificationType notiType = NotificationType.TYPE_1, // top of enum - Default setting
		string largeIcon = "",
		string smallIcon = "", 
		bool sound = true, 
		bool vibrate = true, 
		bool lights = true, 
		int colorRGB = 0
        )
    {
        PhoenixDebug.Log("NOTIFICATION",
            id + 1
            + "\n - TITLE  : " + title
            + "\n - TEXT   : " + message
            + "\n - CURRENT: " + System.DateTime.Now.ToLocalTime().ToString() 
            + "\n - NEXT   : " + scheduledTime.ToLocalTime().ToString()
        );

        // The native id is random and the id argument is only logged. Individual notifications
        // cannot be targeted later, only cancelled all together.
        NotificationParams notificationParams = new NotificationParams
        {
            Id = UnityEngine.Random.Range(0, Int32.MaxValue),
            Delay = scheduledTime.ToLocalTime() - System.DateTime.Now.ToLocalTime(),
            Title = title,
            Message = message,
            // Sound, vibration and light follow the caller; the icons and colour stay fixed, and the
            // icon names passed in are not used.
            Sound = sound,
            Vibrate = vibrate,
            Light = lights,
            SmallIcon = NotificationIcon.Message,
            SmallIconColor = new Color(0, 0.5f, 0),
            LargeIcon = "app_icon"
        };

        NotificationManager.SendCustom(notificationParams);
	}

    private void CancelAllNotifications()
    {
        NotificationManager.Cancel(10);
        NotificationManager.CancelAll();
    }

    private void ClearAllNotification()
    {
    }
}
