/*
 * Counts down in game time. TimerManager calls update each frame with that frame's delta, and
 * reaching zero fires on_timer_finished_event once with the timer's id. reset restores the full
 * duration and raises the reset event. save and clear do nothing, since this timer is never
 * persisted.
 */
using System;

namespace CyleBex
{
	/// <summary>
	/// Counts a duration down in game time, advanced by the TimerManager each frame; it is not saved.
	/// </summary>
	public class TimerStopwatch : Timer
	{
		/// <summary>
		/// One static event shared by every stopwatch; handlers tell timers apart by the id
		/// argument.
		/// </summary>
		public static event Action<string> on_timer_finished_event;

		public TimerStopwatch(string timer_id, TimeSpan duration)
		{
			TimerID = timer_id;
			TimerType = TimerType.Stopwatch;
			IsPersistent = false;
			m_original_duration = duration;
			m_time_remaining = duration;
		}

		public override TimeSpan TimeRemaining { get { return m_time_remaining; } }

		public void update(float delta_time)
		{
			// A finished timer returns early, so the finished event fires once until reset.
			if (m_time_remaining <= TimeSpan.Zero)
			{
				return;
			}

			m_time_remaining -= TimeSpan.FromSeconds(delta_time);
			if (m_time_remaining <= TimeSpan.Zero)
			{
				// Clamps the overshoot: 0.5 s left with a 0.8 s frame would be -0.3 s and becomes
				// zero.
				m_time_remaining = TimeSpan.Zero;
				if (on_timer_finished_event != null)
				{
					on_timer_finished_event(TimerID);
				}
			}
		}

		public override void reset()
		{
			m_time_remaining = m_original_duration;
			if (on_timer_reset_event != null)
			{
				on_timer_reset_event(TimerID);
			}
		}

		public override void save()
		{
		}

		public override void clear()
		{
		}

		private TimeSpan m_original_duration = TimeSpan.Zero;
		private TimeSpan m_time_remaining = TimeSpan.Zero;
	}
}
