/*
 * Shared base for the game's local notifications: it fixes the title, action label and icon, and
 * uses the subclass's Name as the type id. It also turns two serialized time-of-day strings into
 * today's delivery window, which each subclass passes to NotificationUtility when it computes
 * FireTime.
 */
using System;

public abstract class FourPicsNotification : Notification
{
	private const string GAME_NAME_PRITEZA = "4 Pics 1 Song";
	private const string ICON_NAME = "priteza_status_bar_icon";

	[UnityEngine.SerializeField] private string m_min_notification_time = "09:00:00";
	[UnityEngine.SerializeField] private string m_max_notification_time = "17:00:00";

	public override string AlertTitleText
	{
		get
		{
			return GAME_NAME_PRITEZA;
		}
	}

	public override string AlertActionText
	{
		get
		{
			return "Play!";
		}
	}

	public override string AlertTypeId
	{
		get
		{
			return Name;
		}
	}

	public override string IconName
	{
		get
		{
			return ICON_NAME;
		}
	}

	public DateTime get_ideal_notification_start_time()
	{
		DateTime min_notification_time;
		// A time-only string such as "09:00:00" parses to the current date at that time; if
		// parsing fails, the out value stays default(DateTime).
		if ( DateTime.TryParse( m_min_notification_time, out min_notification_time ) == false )
		{
		}

		return min_notification_time;
	}

	public DateTime get_ideal_notification_end_time()
	{
		DateTime max_notification_time;
		if ( DateTime.TryParse( m_max_notification_time, out max_notification_time ) == false )
		{
		}

		return max_notification_time;
	}
}
