using UnityEngine;
using System;

public class BrakesLocalNotificationsService : LocalNotificationsService
{
	public static void Create()
	{
		Global.instance.gameObject.AddComponent<BrakesLocalNotificationsService>();
	}

	protected override void CreateLocalNotifications()
	{
		base.CreateLocalNotifications();

		TimeSpan time = GameData.TimeToNextPresent();
		// A gift notification is made only while the next present is still to come, for the time
		// it becomes due.
		if(time.TotalMilliseconds > 0)
		{
			CreateGiftNotification(time, Translation.Get("pushnotifications.gift"), Translation.Get("pushnotifications.gift.action"));
		}

		// Retention reminders pair delays with messages by index, so both arrays must stay the
		// same length.
		CreateRetentionNotifications(new int[] { 5, 10, 15, 30 }, new string[] {
			Translation.Get("pushnotifications.faily.retention.1"),
			Translation.Get("pushnotifications.faily.retention.2"),
			Translation.Get("pushnotifications.faily.retention.3"),
			Translation.Get("pushnotifications.faily.retention.4")
		});
	}
}
