// Stand-in for the OS side of local notifications, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the scheduled notifications in memory; nothing is ever shown. The app was opened from a
/// notification only if a test's own call test_open_from says so.
/// </summary>
public static class LocalNotificationService
{
	public class ScheduledNotification
	{
		public int Id { get; internal set; }
		public string Title { get; internal set; }
		public string Body { get; internal set; }
		public DateTime FireTime { get; internal set; }
		public string CustomDataJson { get; internal set; }
	}

	private static readonly List<ScheduledNotification> s_scheduled = new List<ScheduledNotification>();

	public static IList<ScheduledNotification> Scheduled
	{
		get
		{
			return s_scheduled.AsReadOnly();
		}
	}

	public static string LaunchNotificationData { get; private set; }

	public static void test_open_from(string custom_data_json)
	{
		LaunchNotificationData = custom_data_json;
	}

	/// <summary>A notification with the id of one already scheduled replaces it.</summary>
	public static void schedule(int id, string title, string body, string ticker, string icon, DateTime fire_time, string custom_data_json)
	{
		s_scheduled.RemoveAll(n => n.Id == id);
		s_scheduled.Add(new ScheduledNotification
		{
			Id = id,
			Title = title,
			Body = body,
			FireTime = fire_time,
			CustomDataJson = custom_data_json
		});
	}

	public static void cancel_all()
	{
		s_scheduled.Clear();
	}
}
