/*
 * Time helpers that compute differences in whole seconds between DateTimes, keep a DateTime's
 * 64-bit binary form in a TimeStruct of two ints, and format durations as text. Each difference is
 * a DateTime subtraction whose TotalSeconds is truncated to int, so an "old" time later than the
 * new one gives a negative result. A static logon time, set once by register_logon_time, feeds
 * get_timestamp_since_logon.
 */
using UnityEngine;
using System;

public class TimeHelper
{
	public const int MILLISECONDS_IN_A_SECOND = 1000;
	public const int SECONDS_IN_A_MINUTE = 60;
	public const int MINUTES_IN_AN_HOUR = 60;
	public const int HOURS_IN_A_DAY = 24;

	// Use this function to calculate the difference between two dates, but DOES NOT OFFSET BY TIME ZONE
	public static int get_time_difference_in_seconds(int old_year, int old_month, int old_day, int old_hour, int old_minutes, int old_seconds,
		int new_year, int new_month, int new_day, int new_hour, int new_minutes, int new_seconds)
	{
		// The constructor throws ArgumentOutOfRangeException for parts out of range, such as month
		// 13. Both values have Unspecified kind, so the subtraction ignores time zones.
		DateTime odt = new DateTime(old_year, old_month, old_day, old_hour, old_minutes, old_seconds);
		DateTime newdt = new DateTime(new_year, new_month, new_day, new_hour, new_minutes, new_seconds);

		System.TimeSpan time_diff = newdt - odt;

		return (int)time_diff.TotalSeconds;
	}

	public static int get_time_difference_in_seconds(int year, int month, int day, int hour, int minutes, int seconds)
	{
		// new DateTime uses the local time by default (.Now)
		DateTime old = new DateTime(year, month, day, hour, minutes, seconds);
		// Now is local, so the passed parts are read as local time; a moment one hour ago gives
		// 3600.
		DateTime now = System.DateTime.Now;

		System.TimeSpan time_diff = now - old;

		return (int)time_diff.TotalSeconds;
	}

	public static int get_time_difference_in_seconds(TimeStruct binary_time)
	{
		// Rebuilds the 64-bit value. The top half is shifted into the high 32 bits, and the bottom
		// half is cast to uint so that a negative int adds its unsigned value; for example, -1
		// adds 4294967295.
		long binary_combined = (((long)binary_time.top_half) << 32) + (uint)binary_time.bottom_half;

		DateTime old = DateTime.FromBinary(binary_combined);
		DateTime now = System.DateTime.Now;

		System.TimeSpan time_diff = now - old;

		return (int)time_diff.TotalSeconds;
	}

	public static int get_time_difference_in_seconds(TimeStruct binary_time, TimeStruct now_time) {

		long binary_combined = (((long)binary_time.top_half) << 32) + (uint)binary_time.bottom_half;
		long binary_combined_now = (((long)now_time.top_half) << 32) + (uint)now_time.bottom_half;

		DateTime old = System.DateTime.FromBinary(binary_combined);
		DateTime newdt = System.DateTime.FromBinary(binary_combined_now);
		
		System.TimeSpan time_diff = newdt - old;
		
		return (int)time_diff.TotalSeconds;
	}


	public static TimeStruct get_current_time_struct()
	{
		DateTime right_now = System.DateTime.Now;
		
		TimeStruct time_struct = new TimeStruct();
		
		// convert current time into binary
		time_struct.top_half = (int)(right_now.ToBinary() >> 32);
		// The mask keeps the low 32 bits, and the int cast may turn them negative, which the uint
		// cast on reading undoes.
		time_struct.bottom_half = (int)(right_now.ToBinary() & 0xFFFFFFFF);
		
		return time_struct;
	}

	public static DateTime get_date_time_from_time_struct(TimeStruct time)
	{
		long binary_combined = (((long)time.top_half) << 32) + (uint)time.bottom_half;
			
		return DateTime.FromBinary(binary_combined);
	}

	public static TimeStruct get_midnight_tomorrow()
	{
		// Today is local midnight, so adding one day gives the next local midnight.
		DateTime tomorrow = DateTime.Today.AddDays(1);

		TimeStruct time_struct = new TimeStruct();
		
		// convert tomorrow's midnight into binary
		time_struct.top_half = (int)(tomorrow.ToBinary() >> 32);
		time_struct.bottom_half = (int)(tomorrow.ToBinary() & 0xFFFFFFFF);
		
		return time_struct;

	}

	public static void print_time_struct(TimeStruct time, string name)
	{
		DateTime dt = get_date_time_from_time_struct(time);

		Debug.Log(name + ": " + dt.ToString());
	}

	/// <summary>
	/// Null until register_logon_time runs; later calls keep the first value.
	/// </summary>
	static private TimeStruct m_logon_time = null;
	public static void register_logon_time()
	{
		if (m_logon_time == null)
		{
			m_logon_time = get_current_time_struct();
		}
	}

	public static string get_timestamp_since_logon()
	{
		if (m_logon_time != null)
		{
			// For example, 3725 seconds since logon returns "01:02:05".
			int time_since_logon = get_time_difference_in_seconds(m_logon_time);

			return format_time(time_since_logon);
		}
		return string.Empty;
	}
	
	
	/// <summary>
	/// Because this is a class, assignment shares one instance; copy duplicates the two halves
	/// instead.
	/// </summary>
	public class TimeStruct
	{
		public int top_half;
		public int bottom_half;

		public void copy(TimeStruct other)
		{
			top_half = other.top_half;
			bottom_half = other.bottom_half;
		}
	}
	#region HUD/UI

	public static string format_time( float in_seconds )
	{
		return format_time( Mathf.RoundToInt(in_seconds));
	}

	public static string format_time( int in_seconds)
	{
		// For 3725, hours are floor(1.03) = 1, minutes are floor(125/60) = 2 and seconds are 5,
		// giving "01:02:05". Values of 100 hours or more print extra digits.
		int hours 		= Mathf.FloorToInt( in_seconds / 3600.0f );
		int minutes 	= Mathf.FloorToInt( ( in_seconds - ( 3600 * hours ) ) / 60.0f);
		int seconds 	= Mathf.FloorToInt(( in_seconds - ( 3600 * hours ) - ( 60 * minutes )) );
		return hours.ToString( "00" ) + ":" + minutes.ToString( "00" ) + ":" + seconds.ToString( "00" );
	}

	public static string format_time_without_hours( float in_seconds )
	{
		return format_time_without_hours(Mathf.RoundToInt(in_seconds));
	}


	public static string format_time_without_hours( int in_seconds)
	{
		// Hours fold into the minutes, so 3725 gives "62:05".
		int minutes 	= Mathf.FloorToInt( in_seconds / 60.0f );
		int seconds 	= Mathf.FloorToInt( ( in_seconds - ( 60 * minutes )) );
		return minutes.ToString( "00" ) + ":" + seconds.ToString( "00" );
	}

	public static string format_time_variable_format(TimeSpan time)
	{
		// A zero or negative span leaves the string empty.
		string return_string = string.Empty;

		// only format the time remaining if it's not 0
		if (time.TotalSeconds > 0)
		{
			// format the output string based on the amount time left until regen
			if (time.Days > 0)
			{
				// Only the two largest units are shown, so 1 day 5 h 30 m gives "1d5h".
				return_string = string.Format("{0}d{1}h", time.Days, time.Hours);
			}
			else if (time.Hours > 0)
			{
				return_string = string.Format("{0}h{1}m", time.Hours, time.Minutes);
			}
			else if (time.Minutes > 0)
			{
				// Seconds are zero-padded here and in the seconds-only case, as in "2m05s". The
				// leading unit and the upper cases are not padded.
				return_string = string.Format("{0}m{1:D2}s", time.Minutes, time.Seconds);
			}
			else
			{
				return_string = string.Format("{0:D2}s", time.Seconds);
			}
		}

		return return_string;
	}

	#endregion
}
