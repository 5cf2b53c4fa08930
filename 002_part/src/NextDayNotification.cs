/*
 * Come-back reminder fired one day after scheduling, within the base class time window, and
 * offered only when no hint is available. The body and ticker each pick a random entry from the
 * serialized texts.
 */
using UnityEngine;
using System;
using System.Collections;

public class NextDayNotification : FourPicsNotification
{
	[SerializeField] private string[] m_notification_texts;

	#region Properties

	public override string Name
	{
		get
		{
			return "NextDayNotification";
		}
	}

	public override bool Schedulable
	{
		get
		{
			return !HintNotification.is_hint_available();
		}
	}

	#endregion

	#region Message Properties

	public override string AlertBodyText
	{
		get
		{
			// Random.Range with int arguments excludes the upper bound, so the index runs from 0
			// to Length-1. The ticker makes its own pick, so the two texts can differ.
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
			return NotificationUtility.get_ideal_notification_fire_time( DateTime.Now.AddDays( 1 ), get_ideal_notification_start_time(), get_ideal_notification_end_time() );
		}
	}

	#endregion
}
