/*
 * Reminder timed to the next puzzle group unlock. FireTime adds PuzzleGroupManager's shortest time
 * until the next unlock to now and fits the result into the base class window; texts are picked at
 * random like the other reminders.
 */
using System;
using System.Collections;
using CyleBex;
using UnityEngine;

public class TimedUnlockNotification : FourPicsNotification
{
	[SerializeField] private string[] m_notification_texts;

	#region Properties

	public override string Name
	{
		get
		{
			return "TimedUnlockNotification";
		}
	}

	public override bool Schedulable
	{
		get
		{
			// TimeSpan.MaxValue is excluded because adding it to DateTime.Now in FireTime would go
			// past DateTime's range and throw.
			return ( PuzzleGroupManager.Instance.ShortestTimeUntilNextUnlock != TimeSpan.MaxValue );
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
			// The manager property is read again here rather than cached, so it matches the state
			// when FireTime is evaluated.
			return NotificationUtility.get_ideal_notification_fire_time( (DateTime.Now + PuzzleGroupManager.Instance.ShortestTimeUntilNextUnlock), get_ideal_notification_start_time(), get_ideal_notification_end_time() );
		}
	}
	#endregion
}
