using System.Collections;
using UnityEngine;

/// <summary>
/// While notifications are enabled, schedules the Notification components on its object and its
/// children with the OS when the game is paused or quit, each at its fire time, and cancels them
/// when the game comes back. A game opened from one of them runs that notification's
/// process_notification with the custom data it carried.
/// </summary>
public class NotificationsManager : MonoBehaviourSingleton<NotificationsManager>
{
	private const string NOTIFICATIONS_ENABLED_SAVE_KEY = "NotificationsManager::notifications_enabled";
	private const string ALERT_TYPE_ID_KEY = "alert_type_id";

	public bool NotificationsEnabled
	{
		get { return SaveSystem.get_bool(NOTIFICATIONS_ENABLED_SAVE_KEY, true); }
		set { SaveSystem.set_bool(NOTIFICATIONS_ENABLED_SAVE_KEY, value); }
	}

	private void Awake()
	{
		MonoBehaviourSingleton<NotificationsManager>.Instance = this;
		SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
		SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
		SessionManager.OnApplicationQuitEvent += schedule_notifications;
	}

	private void Start()
	{
		LocalNotificationService.cancel_all();

		if (LocalNotificationService.LaunchNotificationData != null)
		{
			process_launch_notification(LocalNotificationService.LaunchNotificationData.hash_table_from_json());
		}
	}

	private void on_application_pause_listener(bool new_session)
	{
		schedule_notifications();
	}

	private void on_application_resume_listener(bool new_session)
	{
		LocalNotificationService.cancel_all();
	}

	private void schedule_notifications()
	{
		LocalNotificationService.cancel_all();

		if (!NotificationsEnabled)
		{
			return;
		}

		Notification[] notifications = GetComponentsInChildren<Notification>(true);
		for (int i = 0; i < notifications.Length; ++i)
		{
			Notification notification = notifications[i];
			if (notification.Schedulable)
			{
				// The alert type id travels in the custom data so the notification can be found
				// again when the game is opened from it.
				Hashtable custom_data = notification.CustomData ?? new Hashtable();
				custom_data[ALERT_TYPE_ID_KEY] = notification.AlertTypeId;

				LocalNotificationService.schedule(i, notification.AlertTitleText, notification.AlertBodyText, notification.TickerText,
					notification.IconName, notification.FireTime, custom_data.to_json());
			}
		}
	}

	private void process_launch_notification(Hashtable custom_data)
	{
		Notification[] notifications = GetComponentsInChildren<Notification>(true);
		for (int i = 0; i < notifications.Length; ++i)
		{
			if (notifications[i].AlertTypeId == (custom_data[ALERT_TYPE_ID_KEY] as string))
			{
				notifications[i].process_notification(custom_data);
				return;
			}
		}
	}
}
