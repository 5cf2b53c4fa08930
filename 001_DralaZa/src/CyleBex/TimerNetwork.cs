using System;

namespace CyleBex
{
	/// <summary>
	/// A date timer on the confirmed network date (NetworkTime.ProjectedDate), so changing the device
	/// clock does not move it. Until the network date is known it does not run out; its whole duration
	/// counts from the moment that date is known.
	/// </summary>
	public class TimerNetwork : Timer
	{
		private const string TIMER_NETWORK_TARGET_DATE_KEY = "NetworkTargetDate";

		private TimerNetwork(string timer_id)
		{
			TimerID = timer_id;
			TimerType = TimerType.Network;
		}

		public TimerNetwork(string timer_id, TimeSpan duration) : this(timer_id)
		{
			m_original_duration = duration;
			reset_target_date();
			save();
		}

		public override TimeSpan TimeRemaining
		{
			get
			{
				if (!NetworkTime.IsLoginDateSet)
				{
					return m_original_duration;
				}
				if (m_target_date == default(DateTime))
				{
					reset_target_date();
					save();
				}
				return m_target_date - NetworkTime.ProjectedDate;
			}
		}

		public override DateTime TargetDate { get { return m_target_date; } }

		public static TimerNetwork load(string timer_id)
		{
			var loaded_timer = new TimerNetwork(timer_id);
			loaded_timer.m_original_duration = TimeSaver.load_time_span(loaded_timer.build_save_key() + ":" + TIMER_ORIGINAL_DURATION_KEY, TimeSpan.Zero);
			loaded_timer.m_target_date = TimeSaver.load_date(loaded_timer.build_save_key() + ":" + TIMER_NETWORK_TARGET_DATE_KEY, default(DateTime));
			if (loaded_timer.m_original_duration == TimeSpan.Zero || !TimeSaver.has_data(loaded_timer.build_save_key() + ":" + TIMER_NETWORK_TARGET_DATE_KEY))
			{
				return null;
			}
			return loaded_timer;
		}

		public override void reset()
		{
			reset_target_date();
			save();
			if (on_timer_reset_event != null)
			{
				on_timer_reset_event(TimerID);
			}
		}

		// The target stays unset (default) until the network date is known.
		private void reset_target_date()
		{
			m_target_date = NetworkTime.IsLoginDateSet ? NetworkTime.ProjectedDate.Add(m_original_duration) : default(DateTime);
		}

		public override void save()
		{
			if (IsPersistent)
			{
				TimeSaver.save_time_span(build_save_key() + ":" + TIMER_ORIGINAL_DURATION_KEY, m_original_duration);
				TimeSaver.save_date(build_save_key() + ":" + TIMER_NETWORK_TARGET_DATE_KEY, m_target_date);
			}
		}

		public override void clear()
		{
			TimeSaver.delete_data(build_save_key() + ":" + TIMER_ORIGINAL_DURATION_KEY);
			TimeSaver.delete_data(build_save_key() + ":" + TIMER_NETWORK_TARGET_DATE_KEY);
		}

		private DateTime m_target_date = default(DateTime);
		private TimeSpan m_original_duration = TimeSpan.Zero;
	}
}
