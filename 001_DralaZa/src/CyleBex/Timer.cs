using System;
using UnityEngine;

namespace CyleBex
{
	/// <summary>
	/// Timers are associated with a single <seealso href="CyleBex.TimerManager">TimerManager</seealso>, managed by
	/// that TimerManager and all of its information is encapsulated in the Timer class.
	/// </summary>
	public abstract class Timer
	{
		protected const string TIMER_ORIGINAL_DURATION_KEY = "OriginalDuration";
		protected const string TIMER_PARENT_OBJECT_NAME = "TimerManager";

		/// <summary>
		/// Persistence is on by default; a subclass turns it off through IsPersistent.
		/// </summary>
		protected Timer()
		{
			// Default to true
			m_timer_persists = true;
		}

		/// <summary>
		/// Called when a timer is reset by this timer's ID is in the TimerManager it is managed by
		/// </summary>
		public static Action<string> on_timer_reset_event = null;

		/// <summary>
		/// Called when a timer is cancelled in the TimerManager it is managed by
		/// </summary>
		public static Action<string> on_timer_cancelled_event;

		public string TimerID { get; protected set; }

		public bool Paused { get; protected set; }

		public TimerType TimerType { get; protected set; }

		/// <summary>
		/// Whether or not this Timer saves and restores to disk internally
		/// </summary>
		public bool IsPersistent
		{
			get { return m_timer_persists; }
			set { m_timer_persists = value; }
		}

		public virtual bool IsNetworkReliant
		{
			get { return false; }
			// Assignments are ignored, so this reads false whatever a caller sets.
			set { /* Sets always succeed but do nothing, this timer type is not network reliant */ }
		}

		/// <summary>
		/// Returns a TimeSpan of the time remaining in this timer.
		///
		/// Values may differ depending on the implementation of the timer.
		/// </summary>
		public virtual TimeSpan TimeRemaining
		{
			get
			{
				return new System.TimeSpan();
			}
		}

		/// <summary>
		/// Returns a TimeSpan of the time duration that the timer was started with.
		///
		/// Values may differ depending on the implementation of the timer.
		/// </summary>
		public virtual TimeSpan OriginalDuration
		{
			get
			{
				return new System.TimeSpan();
			}
		}

		/// <summary>
		/// Returns the target or timeout date. Typically the date when the timer is over independent of whether or not it is running, paused or reset.
		///
		/// Values may differ depending on the implementation of the timer.
		/// </summary>
		public virtual System.DateTime TargetDate
		{
			get
			{
				// Base defaults: zero remaining and a target of the current moment, re-read on
				// every call.
				return System.DateTime.UtcNow;
			}
		}

		///<summary>saves the timer.</summary>
		///<returns>void.</returns>
		public abstract void save();

		///<summary>clears the timer's save data.</summary>
		///<returns>void.</returns>
		public abstract void clear();

		///<summary>resets the timer to its original duration.</summary>
		///<returns>void.</returns>
		public abstract void reset();

		/// <summary>
		/// Cancels the timer and removes it from its listeners.
		/// </summary>
		public virtual void cancel()
		{
			// clear runs before the event, so cancel handlers see the timer's stored data already
			// deleted.
			clear();
			if (on_timer_cancelled_event != null)
			{
				on_timer_cancelled_event(TimerID);
			}
		}

		/// <summary>
		/// Builds the save key for types that want to save down information.
		/// </summary>
		protected string build_save_key()
		{
			// Keys depend only on TimerID, so two timers with the same ID read and overwrite the
			// same entries. Example: ID "daily" gives "TimerManager::Timer_daily".
			return "TimerManager::Timer_" + TimerID;
		}

		/// <summary>
		/// Debug helper function that describes all the information associated with this timer.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Type<{0}>: ID={1}, TimeRemaining={2}, Savable={3}", this.GetType().ToString(), TimerID, this.TimeRemaining, IsPersistent);
		}

		private bool m_timer_persists = true;
	}
}
