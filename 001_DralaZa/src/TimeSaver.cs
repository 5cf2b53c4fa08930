using System;
using UnityEngine;

public static class TimeSaver
{
	/// <summary>
	/// Load the specified key and default_date.
	/// </summary>
	public static System.DateTime load_date(string key, System.DateTime default_date)
	{
		// get default as long
		long value = default_date.ToBinary();
		// The default goes through the same string form, so a missing key and a stored value share
		// one parse path.
		string value_string = PlayerPrefs.GetString(key, value.ToString());
		
		// parse as long
		if (long.TryParse(value_string, out value))
		{
			try
			{
				// ToBinary and FromBinary keep the DateTime Kind, so a UTC date comes back as UTC.
				return DateTime.FromBinary(value);
			}
			catch (Exception)
			{
				// catch invalid ranges (this should be impossible though)
			}
		}
		
		
		// defaults
		return default_date;
	}
	
	/// <summary>
	/// Save the specified key and date.
	/// </summary>
	public static void save_date(string key, System.DateTime date)
	{
		PlayerPrefs.SetString(key, date.ToBinary().ToString());
	}
	
	
	/// <summary>
	/// Load the specified key and default_time.
	/// </summary>
	public static System.TimeSpan load_time_span(string key, System.TimeSpan default_time)
	{
		// get default as a string
		string value_string = PlayerPrefs.GetString(key, default_time.ToString());
		
		System.TimeSpan result;
		if (System.TimeSpan.TryParse(value_string, out result))
		{
			try
			{
				return result;
			}
			catch (Exception)
			{
			}
		}
		
		
		// defaults
		return default_time;
	}
	
	/// <summary>
	/// Save the specified key and time.
	/// </summary>
	public static void save_time_span(string key, System.TimeSpan time)
	{
		PlayerPrefs.SetString(key, time.ToString());
	}
	
	
	/// <summary>
	/// Ask preferences if the data exists.
	/// </summary>
	public static bool has_data(string key)
	{
		return PlayerPrefs.HasKey(key);
	}
	
	/// <summary>
	/// clear and delete defaults save data.
	/// </summary>
	public static void delete_data(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}
}
