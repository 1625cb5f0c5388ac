using System;
using UnityEngine;

/// <summary>
/// Local push notifications, scheduled when the game goes to the background and cancelled when it
/// comes back. The device's notification service is the engine's Android device stand-in: each
/// scheduling call is written to the log.
/// </summary>
public abstract class LocalNotificationsService : MonoBehaviour
{
	const string NOTIFICATIONS_CLASS = "com.draranor.notifications.LocalNotifications";
	const int GIFT_ID = 1;
	const int RETENTION_FIRST_ID = 100;

	void OnApplicationPause(bool paused)
	{
		if (paused)
			CreateLocalNotifications();
		else
			CancelAll();
	}

	/// <summary>
	/// Schedules the notifications for a stay in the background. The base clears what an earlier
	/// pause scheduled.
	/// </summary>
	protected virtual void CreateLocalNotifications()
	{
		CancelAll();
	}

	/// <summary>
	/// The present is ready after the given time (now when it is zero or less).
	/// </summary>
	protected void CreateGiftNotification(TimeSpan time, string message, string action)
	{
		Schedule(GIFT_ID, Math.Max(0, (long)time.TotalSeconds), message, action);
	}

	/// <summary>
	/// One reminder per delay in days, with the message of the same index.
	/// </summary>
	protected void CreateRetentionNotifications(int[] days, string[] messages)
	{
		for (int i = 0; i < days.Length; i++)
			Schedule(RETENTION_FIRST_ID + i, (long)TimeSpan.FromDays(days[i]).TotalSeconds, messages[i], null);
	}

	static void Schedule(int id, long delaySeconds, string message, string action)
	{
		using (var notifications = new AndroidJavaClass(NOTIFICATIONS_CLASS))
		{
			notifications.CallStatic("schedule", id, delaySeconds, message, action);
		}
	}

	static void CancelAll()
	{
		using (var notifications = new AndroidJavaClass(NOTIFICATIONS_CLASS))
		{
			notifications.CallStatic("cancelAll");
		}
	}
}
