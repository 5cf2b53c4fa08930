/*
 * Stores DateTime values in save data as the string form of DateTime.ToBinary and reads them back.
 * It also turns older PlayerPrefs timestamps, kept as separate integer fields, into that
 * single-key form. update_legacy_timestamps checks each group by one marker key and builds a
 * DateTime from its parts, using a default for each missing part. It then deletes the parts and
 * saves the result under the matching constant key, so a second call finds nothing to convert.
 */
using UnityEngine;
using System;

public static class TimeUtility
{
	/// <summary>
	/// Save keys for the single-value dates that update_legacy_timestamps writes and
	/// get_date_from_key reads.
	/// </summary>
	public const String INSTALL_TIME = "install_time";
	public const String TIER_POPUP_TIME = "tier_popup_time";
	public const String LOGOFF_TIME = "logoff_time";
	public const String SALE_01_ACTIVATION_TIME = "sale_01_activation_time";
	public const String SALE_01_START_TIME = "sale_01_start_time";

	public static DateTime get_date_from_key( String key, DateTime default_date = default(DateTime) )
	{
		// The default is turned into text first, so a missing key returns the default date through
		// the same parse path.
		long binary_long = default_date.ToBinary();
		
		String blob = SaveSystem.get_string( key, binary_long.ToString() );

		// A stored value that is not an integer gives back default_date instead of throwing.
		if ( Int64.TryParse( blob, out binary_long ) )
		{
			// FromBinary restores both the ticks and the Kind written by save_date_with_key.
			return DateTime.FromBinary( binary_long );
		}
		else
		{
			return default_date;
		}
	}

	public static void save_date_with_key( String key, DateTime date )
	{
		// ToBinary keeps the DateTime Kind, so a local time reads back as local.
		SaveSystem.set_string( key, date.ToBinary().ToString() );
	}

	public static void delete_date_with_key( String key )
	{
		// After removal, get_date_from_key returns its default for this key.
		SaveSystem.delete_key( key );
	}

	/// <summary>
	/// Lets callers tell a stored date apart from the default that get_date_from_key returns for a
	/// missing key.
	/// </summary>
	public static bool has_key( String key )
	{
		return SaveSystem.save_system_has_key( key );
	}

	public static void update_legacy_timestamps()
	{
		// If we've already started migrating then we've started upgrading from Legacy which has year and second information.
		if ( PlayerPrefs.HasKey( "install_year" ) )
		{
			// A missing month or day falls back to today's, and the time of day is midnight.
			DateTime install_date_time_legacy = new DateTime( PlayerPrefs.GetInt( "install_year", DateTime.Now.Year ), 
			                                                  PlayerPrefs.GetInt( "install_month", DateTime.Now.Month ), 
			                                                  PlayerPrefs.GetInt( "install_day", DateTime.Now.Day ) );

			// The parts are removed after reading, so this group is converted only once.
			PlayerPrefs.DeleteKey("install_year");
			PlayerPrefs.DeleteKey("install_month");
			PlayerPrefs.DeleteKey("install_day");

			save_date_with_key( TimeUtility.INSTALL_TIME, install_date_time_legacy );
		}

		if ( PlayerPrefs.HasKey( "tier_popup_year" ) )
		{
			// Missing date parts use fixed fallbacks, and the time of day always comes from the
			// current clock.
			DateTime tier_1_popup_date_time_legacy = new DateTime( PlayerPrefs.GetInt( "tier_popup_year", 1970), 
				                                                   PlayerPrefs.GetInt( "tier_popup_month", 1 ), 
				                                                   PlayerPrefs.GetInt( "tier_popup_day", 1 ), 
				                                                   DateTime.Now.Hour,
				                                                   DateTime.Now.Minute,
				                                                   DateTime.Now.Second );

			PlayerPrefs.DeleteKey("tier_popup_year");
			PlayerPrefs.DeleteKey("tier_popup_month");
			PlayerPrefs.DeleteKey("tier_popup_day");

			save_date_with_key( TimeUtility.TIER_POPUP_TIME, tier_1_popup_date_time_legacy );
		}

		if ( PlayerPrefs.HasKey( "logoff_month" ) )
		{
			// Original logoff time legacy didn't store year

			DateTime logoff_time_legacy = new DateTime( DateTime.Now.Year, 
			                                            PlayerPrefs.GetInt( "logoff_month", DateTime.Now.Month), 
			                                            PlayerPrefs.GetInt( "logoff_day", DateTime.Now.Day),
			                                            PlayerPrefs.GetInt( "logoff_hour", DateTime.Now.Hour),
		                                                PlayerPrefs.GetInt( "logoff_minute", DateTime.Now.Minute),
			                                            DateTime.Now.Second );

			PlayerPrefs.DeleteKey("logoff_month");
			PlayerPrefs.DeleteKey("logoff_day");
			PlayerPrefs.DeleteKey("logoff_hour");
			PlayerPrefs.DeleteKey("logoff_minute");
			// don't delete logoff_time it wasn't there in legacy.

			// Adjust by year
			bool no_logoff_time_string = false;
			// The year is taken to be this year; if that puts the saved month, day, hour and
			// minute after now, the time must be from last year. Example: now is March 5 and the
			// saved time is December 20, so December 20 of this year is still ahead and one year
			// is subtracted.
			if (logoff_time_legacy.Month > DateTime.Now.Month)
			{
				no_logoff_time_string = true;
			}
			else if (logoff_time_legacy.Month == DateTime.Now.Month)
			{
				if (logoff_time_legacy.Day > DateTime.Now.Day)
				{
					no_logoff_time_string = true;
				}
				else if (logoff_time_legacy.Day == DateTime.Now.Day)
				{
					if (logoff_time_legacy.Hour > DateTime.Now.Hour)
					{
						no_logoff_time_string = true;
					}
					else if (logoff_time_legacy.Hour == DateTime.Now.Hour)
					{
						if (logoff_time_legacy.Minute > DateTime.Now.Minute)
						{
							no_logoff_time_string = true;
						}
					}
				}
			}
			if (no_logoff_time_string)
			{
				
				// AddYears clamps the day when the same date does not exist in the earlier year.
				logoff_time_legacy = logoff_time_legacy.AddYears(-1);
			}

			save_date_with_key( TimeUtility.LOGOFF_TIME, logoff_time_legacy );
		}

		if ( PlayerPrefs.HasKey( "sale_01_activation_year" ) )
		{
			// Each missing part falls back to the matching part of DateTime.MaxValue.
			DateTime sale_01_activation_time_legacy = new DateTime( PlayerPrefs.GetInt( "sale_01_activation_year", DateTime.MaxValue.Year),
			                                                        PlayerPrefs.GetInt( "sale_01_activation_month", DateTime.MaxValue.Month ), 
			                                                        PlayerPrefs.GetInt( "sale_01_activation_day", DateTime.MaxValue.Day ),
			                                                        PlayerPrefs.GetInt( "sale_01_activation_hour", DateTime.MaxValue.Hour ), 
			                                                        PlayerPrefs.GetInt( "sale_01_activation_minute", DateTime.MaxValue.Minute ), 
			                                                        PlayerPrefs.GetInt( "sale_01_activation_second", DateTime.MaxValue.Second ) );


			PlayerPrefs.DeleteKey("sale_01_activation_year");
			PlayerPrefs.DeleteKey("sale_01_activation_month");
			PlayerPrefs.DeleteKey("sale_01_activation_day");
			PlayerPrefs.DeleteKey("sale_01_activation_hour");
			PlayerPrefs.DeleteKey("sale_01_activation_minute");
			PlayerPrefs.DeleteKey("sale_01_activation_second");

			save_date_with_key( TimeUtility.SALE_01_ACTIVATION_TIME, sale_01_activation_time_legacy );
		}

		if (PlayerPrefs.HasKey( "sale_01_start_year" ) )
		{
			// Same conversion as the activation time, with the same DateTime.MaxValue fallbacks.
			DateTime sale_01_start_time_legacy = new DateTime( PlayerPrefs.GetInt( "sale_01_start_year", DateTime.MaxValue.Year), 
			                                                   PlayerPrefs.GetInt( "sale_01_start_month", DateTime.MaxValue.Month), 
			                                                   PlayerPrefs.GetInt( "sale_01_start_day", DateTime.MaxValue.Day), 
			                                                   PlayerPrefs.GetInt( "sale_01_start_hour", DateTime.MaxValue.Hour),
			                                                   PlayerPrefs.GetInt( "sale_01_start_minute", DateTime.MaxValue.Minute),
		                                                       PlayerPrefs.GetInt( "sale_01_start_second", DateTime.MaxValue.Second));

			PlayerPrefs.DeleteKey("sale_01_start_year");
			PlayerPrefs.DeleteKey("sale_01_start_month");
			PlayerPrefs.DeleteKey("sale_01_start_day");
			PlayerPrefs.DeleteKey("sale_01_start_hour");
			PlayerPrefs.DeleteKey("sale_01_start_minute");
			PlayerPrefs.DeleteKey("sale_01_start_second");

			save_date_with_key( TimeUtility.SALE_01_START_TIME, sale_01_start_time_legacy );
		}
	}
}
