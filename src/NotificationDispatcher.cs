/*
 * Schedules the comeback reminders. When PushNotificationManager reports notifications as enabled,
 * it picks an interval table by mode, computes a fire time for each entry of
 * GameConfigs.localNotificationData, and passes each entry to
 * PushNotificationManager.ScheduleNotifications with a rising notification type. The mode is set
 * to RELEASE at the start of every call, so each entry's own delay, hour and minute decide its
 * time.
 */
using UnityEngine;

public class NotificationDispatcher 
{
	// PUSH NOTIFICATION
	private const int HOUR = 3600;
	private const int DAY = 60 * 60 * 24;
	private static NOTIFICATION_MODE testMode = NOTIFICATION_MODE.RELEASE;

	private static int[] repeatIntervals = null;

	// TESTING
	private static int[] repeatIntervals_TEST = { 30, 30, 30, 30, 30, 30, 30 };

	// QA
	private static int[] repeatIntervals_QA = {1 * 60, 5 * 60, 5 * 60, 5 * 60, 5 * 60, 5 * 60, 5 * 60 };
	// RELEASE
	private static int[] repeatIntervals_RELEASE = {1 * 60, 5 * 60, 5 * 60, 5 * 60, 5 * 60, 5 * 60, 5 * 60 };

	/// <summary>
	/// Filled by FindObjectOfType when injection left it null, and kept afterwards.
	/// </summary>
	[Zenject.Inject] static PushNotificationManager	pushNotificationManager;


	public static void RemindUserToComeback()
	{
		// Because the mode is reset here on every call, the RELEASE branch below and the
		// calibration in GetScheduledTime both apply.
		testMode = NOTIFICATION_MODE.RELEASE;

		if (PushNotificationManager.IsNotificationEnabled)
        {
			if (pushNotificationManager == null) 
			{
				pushNotificationManager = GameObject.FindObjectOfType<PushNotificationManager>();
			}

            int channelId = 1;

            string largeIcon = "app_icon";

            string smallIcon = "app_icon";

			switch (testMode)
			{
			case NOTIFICATION_MODE.TEST:
				repeatIntervals = repeatIntervals_TEST;
				break;

			case NOTIFICATION_MODE.QA:
				repeatIntervals = repeatIntervals_QA;
				break;

			case NOTIFICATION_MODE.RELEASE:
				repeatIntervals = repeatIntervals_RELEASE;
				break;
			}

			PhoenixDebug.Log ("NOTIFICATION", "DEPLOYING " + "\n - MODE: " + testMode + "\n - TOTAL: " + repeatIntervals.Length);

			// Outside RELEASE, each entry also indexes repeatIntervals, which has seven values, so
			// that path needs at most seven entries.
			for (int id = 0; id < GameConfigs.localNotificationData.Length; id++) {

				System.DateTime scheduledTime;

				if (testMode == NOTIFICATION_MODE.RELEASE)
				{
					scheduledTime = GetScheduledTime(System.DateTime.Now.ToLocalTime(), GameConfigs.localNotificationData[id].delay, GameConfigs.localNotificationData[id].hour, GameConfigs.localNotificationData[id].minute);
				}
				else 
				{
					scheduledTime = GetScheduledTime(System.DateTime.Now.ToLocalTime(), repeatIntervals[id], 17, 15);
				}
					
				// channelId starts at 1 and increases after each use, so entry 0 gets TYPE_2,
				// entry 1 gets TYPE_3, and so on.
				pushNotificationManager.ScheduleNotifications (
					id,
					GameConfigs.localNotificationData[id].title, 
					GameConfigs.localNotificationData[id].content,
					scheduledTime, 
					(PushNotificationManager.NotificationType)channelId++,
					largeIcon,
					smallIcon, 
					true,
					true,
					true,
					0);
			}
		}
		else
        {
			PhoenixDebug.Log("NOTIFICATION", "NOTIFICATION NOT ALLOWED");
		}
	}
		
	/// <summary>
	/// Calibrate the "Original" time with "Seconds"
	/// When the delay is over an hour, the time of day is set to the given hour, minute and second.
	/// </summary>
	/// <returns>The scheduled time.</returns>
	/// <param name="originTime">Origin time.</param>
	/// <param name="seconds">Seconds. Delay time</param>
	private static System.DateTime GetScheduledTime(System.DateTime originTime, long seconds, int hour = 17, int minute = 15, int second = 0)
	{
		// Example: at 10:00, a delay of 86400 s lands on 10:00 the next day, and since that is
		// over an hour it becomes 17:15:00 that day. A delay of 1800 s stays 10:30. At 20:00, a 2
		// h delay calibrates to 17:15 today, which is already past.
		var rightTimeToPush = originTime.AddSeconds (seconds);

		// Calibrate again
		if (testMode == NOTIFICATION_MODE.RELEASE && seconds > HOUR) 
		{
			return new System.DateTime(rightTimeToPush.Year, rightTimeToPush.Month,
				rightTimeToPush.Day, hour, minute, second, System.DateTimeKind.Local);
		}

		return rightTimeToPush;
	}
}
