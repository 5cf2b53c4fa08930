using System;
using UnityEngine;

namespace CyleBex
{
	/// <summary>
	/// A timer that fires when a date has passed.
	///
	/// NOTE: This timer does not stop for pausing. Date Times will continue to run while app is closed.
	///
	/// You can save, reload, clear, respawn, and reset this type of timer.
	/// </summary>
	///
	public class TimerDate : Timer
	{
		///<summary>The timer date constant string that is for its target date save tag.</summary>
		private const string TIMER_TARGET_DATE_KEY = "TargetDate";

		///<summary>Private constructor</summary>
		private TimerDate(string timer_id)
		{
			// Used only by load: it sets just the ID and skips save, so loading never overwrites
			// stored values with defaults.
			TimerID = timer_id;
		}

		///<summary>Initializes a new instance of the <see cref="CyleBex.TimerDate"/> class.</summary>
		public TimerDate(string timer_id, System.TimeSpan duration, bool savable = true) : this(timer_id, System.DateTime.UtcNow.Add(duration), savable)
		{}

		///<summary>Initializes a new instance of the <see cref="CyleBex.TimerDate"/> class.</summary>
		public TimerDate(string timer_id, System.DateTime target_date, bool persists = true )
		{
			TimerID = timer_id;
			IsPersistent = persists;
			TimerType = TimerType.Date;

			m_target_date = target_date;
			// Measured against a second read of UtcNow, so the TimeSpan overload can come out a
			// few ticks short of the requested duration. A target already in the past gives a
			// negative duration.
			m_original_duration = target_date - System.DateTime.UtcNow;

			// With persists false this writes nothing.
			save();
		}

		/// <summary>
		/// Goes negative once the target date has passed; nothing clamps it at zero.
		/// </summary>
		public override TimeSpan TimeRemaining { get { return m_target_date - System.DateTime.UtcNow; } }

		public override TimeSpan OriginalDuration { get { return m_original_duration; } }

		public override DateTime TargetDate { get { return m_target_date; } }

		///<summary>Loads a timer by id string.</summary>
		///<returns>TimerDate.</returns>
		public static TimerDate load(string timer_id)
		{
			// Returns null when either stored value is missing or invalid. A loaded timer keeps
			// the base default of IsPersistent true.
			var loaded_timer = new TimerDate(timer_id);
			if (loaded_timer.load_timer())
			{
				return loaded_timer;
			}

			return null;
		}

		///<summary>resets the date timer.</summary>
		///<returns>void.</returns>
		public override void reset()
		{
			// Restarts from the current time with the original duration. The new target lives only
			// in memory until save is called.
			m_target_date = System.DateTime.UtcNow.Add(m_original_duration);
			if (on_timer_reset_event != null)
			{
				on_timer_reset_event(TimerID);
			}
		}

		///<summary>clears/destroys a date timer.</summary>
		///<returns>void.</returns>
		public override void clear()
		{
			// Deletes both keys whether or not the timer is persistent.
			TimeSaver.delete_data(build_save_key() + ":" + TIMER_ORIGINAL_DURATION_KEY);
			TimeSaver.delete_data(build_save_key() + ":" + TIMER_TARGET_DATE_KEY);
		}

		///<summary>saves the date timer.</summary>
		///<returns>void.</returns>
		public override void save()
		{
			if (IsPersistent)
			{
				save_data();
			}
		}

		///<summary>writes the save data</summary>
		///<returns>void.</returns>
		private void save_data()
		{
			TimeSaver.save_time_span(build_save_key() + ":" + TIMER_ORIGINAL_DURATION_KEY, m_original_duration);
			TimeSaver.save_date(build_save_key() + ":" + TIMER_TARGET_DATE_KEY, m_target_date);
		}

		///<summary>Loads the timer.</summary>
		///<returns><c>true</c>, if timer was loaded, <c>false</c> otherwise.</returns>
		private bool load_timer()
		{
			m_original_duration = TimeSaver.load_time_span(build_save_key() + ":" + TIMER_ORIGINAL_DURATION_KEY, System.TimeSpan.Zero);
			m_target_date = TimeSaver.load_date(build_save_key() + ":" + TIMER_TARGET_DATE_KEY, default(System.DateTime));

			TimerType = TimerType.Date;

			// If either of these values are set to their default value, this timer should be considered invalid
			if (m_original_duration == System.TimeSpan.Zero || m_target_date == default(System.DateTime))
			{
				// A zero duration, such as a target equal to the construction time, is also
				// rejected here.
				return false;
			}

			return true;
		}

		///<summary>Returns debug information describing this timer</summary>
		///<returns>string.</returns>
		public override string ToString()
		{
			return base.ToString() + string.Format(", CurrentTargetDate{0}, OriginalDuration={1}s, RemainingDuration={2}s",
												   m_target_date.ToString(),
												   m_original_duration.TotalSeconds,
												   (m_target_date - DateTime.UtcNow).TotalSeconds);
		}

		// Privates
		private System.DateTime m_target_date = default(System.DateTime);
		private System.TimeSpan m_original_duration = System.TimeSpan.Zero;
	}
}
