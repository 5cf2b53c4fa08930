/*
 * init must run before stopwatch timers advance, because only the update listener moves them. Each
 * add method replaces whatever timer already had that id. Every lookup goes through get_timer,
 * which falls back to saved date and then network timers and caches what it loads.
 */
using System;
using System.Collections.Generic;

namespace CyleBex
{
	/// <summary>
	/// Registry of timers by id. Saved date and network timers are loaded on first lookup of their id,
	/// so they survive a restart; an unknown id has no time remaining.
	/// </summary>
	public static class TimerManager
	{
		private static Dictionary<string, Timer> s_timers = new Dictionary<string, Timer>();

		public static void init()
		{
			// Removing before adding leaves exactly one subscription however many times init runs.
			UnityEventManager.Instance.on_unity_update_event -= on_unity_update_listener;
			UnityEventManager.Instance.on_unity_update_event += on_unity_update_listener;
		}

		public static void add_date_timer(string timer_id, DateTime target_date_utc, bool persists = true)
		{
			s_timers[timer_id] = new TimerDate(timer_id, target_date_utc, persists);
		}

		public static void add_network_timer(string timer_id, TimeSpan duration)
		{
			s_timers[timer_id] = new TimerNetwork(timer_id, duration);
		}

		public static void add_stopwatch_timer(string timer_id, TimeSpan duration)
		{
			s_timers[timer_id] = new TimerStopwatch(timer_id, duration);
		}

		public static void clear_timer(string timer_id)
		{
			Timer timer = get_timer(timer_id);
			if (timer != null)
			{
				// The entry leaves the dictionary before cancel runs on the timer.
				s_timers.Remove(timer_id);
				timer.cancel();
			}
		}

		public static TimeSpan get_time_remaining(string timer_id)
		{
			Timer timer = get_timer(timer_id);
			return timer != null ? timer.TimeRemaining : TimeSpan.Zero;
		}

		public static DateTime get_target_date(string timer_id)
		{
			Timer timer = get_timer(timer_id);
			// With no timer, the current UTC time is returned, so the target reads as already
			// reached.
			return timer != null ? timer.TargetDate : DateTime.UtcNow;
		}

		private static Timer get_timer(string timer_id)
		{
			Timer timer;
			if (!s_timers.TryGetValue(timer_id, out timer))
			{
				// A saved date timer wins over a saved network timer with the same id. The cast
				// gives the two different timer types a common type for ??.
				timer = (Timer)TimerDate.load(timer_id) ?? TimerNetwork.load(timer_id);
				if (timer != null)
				{
					s_timers[timer_id] = timer;
				}
			}
			return timer;
		}

		private static void on_unity_update_listener(float delta_time)
		{
			// The copy lets a finished handler add or clear timers during the loop without
			// breaking enumeration.
			foreach (Timer timer in new List<Timer>(s_timers.Values))
			{
				var stopwatch = timer as TimerStopwatch;
				if (stopwatch != null)
				{
					stopwatch.update(delta_time);
				}
			}
		}
	}
}
