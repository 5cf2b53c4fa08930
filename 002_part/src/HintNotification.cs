/*
 * Schedules a hint reminder for a player stuck on the current puzzle of the last started group.
 * Schedulable defers to is_hint_available, and the body fills the configured template from that
 * puzzle's solution. FireTime asks NotificationUtility to fit now plus m_hours_before_notification
 * into the base class window. NextDayNotification negates the same check, so the two are
 * schedulable in opposite states.
 */
using System.Collections;
using System;
using UnityEngine;

public class HintNotification : FourPicsNotification
{
	private const float DEFAULT_IDLE_VALUE = 120;

	[SerializeField] private string m_notification_name = "HintHourNotification";
	[SerializeField] private string m_notification_text = "Need a hint? The first letter is <letter>";

	[SerializeField] private float m_hours_before_notification = 1;

	#region Properties
	
	public override string Name
	{
		get
		{
			return m_notification_name;
		}
	}
	
	public override Hashtable CustomData
	{
		get
		{
            return null;
		}
	}
	
	public override void process_notification(Hashtable custom_data)
	{

	}

	public override bool Schedulable
	{
		get
		{
			return is_hint_available();
		}
	}

	#endregion

	#region Message Properties

	private string BodyText
	{
		get
		{
			// The current puzzle is read each time the text is built, so the text matches the
			// puzzle state when the property is read.
			Puzzle last_unsolved_puzzle = PuzzleGroupManager.Instance.LastPuzzleGroupStarted.CurrentPuzzle;

			// <letter> becomes the first character of the solution and <answer> the whole
			// solution; with the solution "PIANO" the default template reads "Need a hint? The
			// first letter is P".
			string primary_string = m_notification_text.Replace( "<letter>", last_unsolved_puzzle.PuzzleSolution[ 0 ].ToString() );
			return primary_string.Replace( "<answer>", last_unsolved_puzzle.PuzzleSolution );
		}
	}

	public override string AlertBodyText
	{
		get
		{
			return BodyText;
		}
	}

	public override string TickerText
	{
		get
		{
			return BodyText;
		}
	}

	#endregion

	#region Notification Logic

	public override DateTime FireTime
	{
		get
		{
			return NotificationUtility.get_ideal_notification_fire_time( DateTime.Now.AddHours( m_hours_before_notification ), get_ideal_notification_start_time(), get_ideal_notification_end_time() );
		}
	}
	#endregion

	#region Helper Methods

	public static bool is_hint_available()
	{
		// A non-positive remote value falls back to DEFAULT_IDLE_VALUE: 0 becomes 120, so the
		// puzzle's PuzzleTime must reach 120 before a hint is offered.
		float idle_value = ABVariables.STUCK_IDLE_TIME.Value;
		if (idle_value <= 0f)
		{
			idle_value = DEFAULT_IDLE_VALUE;
		}

		// The short-circuit order matters: the null check on the last started group must pass
		// before its completion flag and current puzzle are read.
		if ((ABVariables.STUCK_NOTIFICATION_ENABLED.Value != 0)
			&& (PuzzleGroupManager.Instance.LastPuzzleGroupStarted != null)
			&& !PuzzleGroupManager.Instance.LastPuzzleGroupStarted.IsPuzzleGroupComplete
			&& (PuzzleGroupManager.Instance.LastPuzzleGroupStarted.CurrentPuzzle.PuzzleTime >= idle_value))
		{
			return true;
		}

		return false;
	}

	#endregion
}
