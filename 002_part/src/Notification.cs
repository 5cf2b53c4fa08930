using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One local notification: its texts, icon and payload, when it fires, whether it is to be
/// scheduled now, and what it does when the game is opened from it.
/// </summary>
public abstract class Notification : MonoBehaviour
{
	public abstract string Name { get; }

	public abstract bool Schedulable { get; }

	public abstract string AlertTitleText { get; }

	public abstract string AlertActionText { get; }

	public abstract string AlertTypeId { get; }

	public abstract string IconName { get; }

	public abstract string AlertBodyText { get; }

	public abstract string TickerText { get; }

	public abstract Hashtable CustomData { get; }

	public abstract DateTime FireTime { get; }

	public abstract void process_notification(Hashtable custom_data);
}
