/*
 * Reminder fired three days after scheduling, within the base class window, with a random body and
 * ticker from the serialized texts. It becomes schedulable only after RewardNotification has
 * granted its reward the full number of times, and so takes over from that notification.
 */
using System;
using UnityEngine;
using System.Collections;

public class ThreeDayNotification : FourPicsNotification
{
	[SerializeField] private string[] m_notification_texts;

	#region Properties

	public override string Name
	{
		get
		{
			return "ThreeDayNotification";
		}
	}

	#endregion

	#region Message Properties

	public override string AlertBodyText
	{
		get
		{
			return m_notification_texts[ UnityEngine.Random.Range( 0, m_notification_texts.Length ) ];
		}
	}

	public override string TickerText
	{
		get
		{
			return m_notification_texts[ UnityEngine.Random.Range( 0, m_notification_texts.Length ) ];
		}
	}

	public override Hashtable CustomData
	{
		get
		{
            return null;
		}
	}

	#endregion
	
	#region Notification Logic

	public override void process_notification(Hashtable custom_data)
	{
		
	}

	public override DateTime FireTime
	{
		get
		{
			return NotificationUtility.get_ideal_notification_fire_time( DateTime.Now.AddDays( 3 ), get_ideal_notification_start_time(), get_ideal_notification_end_time() );
		}
	}

	public override bool Schedulable
	{
		get
		{
			// Reads the same save key that RewardNotification increments: counts 0 to 2 return
			// false, and 3 or more return true.
			return (SaveSystem.get_int( RewardNotification.REWARD_SAVE_STRING, 0 ) >= RewardNotification.TIMES_REWARD_NOTIFICATION_FIRES);
		}
	}

	#endregion

}
