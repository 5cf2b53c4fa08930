using UnityEngine;
using System;
using System.Net.Sockets;

/// <summary>
/// Holds the confirmed network date, projects it forward with game time, and persists it between
/// sessions in PlayerPrefs.
/// </summary>
public class NetworkTime : MonoBehaviour
{
	/// <summary>
	/// The key string is persisted player data. Changing it loses the saved date.
	/// </summary>
	private const string LAST_NETWORK_CONNECT_DATE_KEY = "NetworkStateManager::LastNetworkDate";
	private const float REQUERY_SECONDS = 2 * 60; // requery network time every 2 mins while connected and the date is unconfirmed

	public static event System.Action<DateTime> on_date_query_success_event;
	public static event System.Action on_date_query_fail_event;

	public static DateTime LastConfirmedDate { get; private set; }
	public static float TimeOfLastConfirmedDate { get; private set; }
	public static bool IsLoginDateSet { get; private set; }

	private static float s_query_heartbeat = 0;
	private static bool s_is_initialized = false;
	
	// returns the default date if it has not been set yet
	public static DateTime ProjectedDate
	{
		get
		{
			// login date hasn't been set yet
			if (IsLoginDateSet == false) return default(DateTime);

			// Projected date is the confirmed date plus whole seconds of Time.time since that
			// confirmation.
			return LastConfirmedDate.Add(new TimeSpan(0, 0, Mathf.FloorToInt(Time.time - TimeOfLastConfirmedDate)));
		}
	}

	public static void initialize()
	{
		if (s_is_initialized)
			return;

		SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
		SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
		SessionManager.OnApplicationQuitEvent += on_application_quit_listener;
		NetworkStateManager.OnConnectedEvent += on_network_connected_listener;
		NetworkStateManager.on_date_set_event += on_date_set_listener;
		UnityEventManager.Instance.on_unity_update_event += on_unity_update_listener;

		// set the default date in case we run offline before receiving the network date
		long date_binary = default(DateTime).ToBinary();
		// Stored as DateTime.ToBinary text. An unparseable or invalid value falls back to
		// default(DateTime).
		string last_date_str = PlayerPrefs.GetString(LAST_NETWORK_CONNECT_DATE_KEY, date_binary.ToString());
		DateTime last_confirmed_date = default(DateTime);

		if (long.TryParse(last_date_str, out date_binary))
		{
			try
			{
				last_confirmed_date = DateTime.FromBinary(date_binary);
			}
			catch (Exception) {}
		}

		LastConfirmedDate = last_confirmed_date;

		update_network_date();

		s_is_initialized = true;
	}

	public static void update_network_date()
	{
		s_query_heartbeat = 0f;

		if (NetworkStateManager.isConnected)
		{
			NetworkStateManager.query_network_date();
		}
		else if (on_date_query_fail_event != null)
		{
			// no network connection, so we can not verify time
			IsLoginDateSet = false;
			on_date_query_fail_event();
		}
	}

	static void on_unity_update_listener(float delta_time)
	{
		// Works only while online with the date still unconfirmed. In that state it retries every
		// REQUERY_SECONDS.
		if (!(NetworkStateManager.isConnected && !IsLoginDateSet))
			return;

		// requery date if the heartbeat exceeds timeout
		if (s_query_heartbeat < REQUERY_SECONDS)
			s_query_heartbeat += delta_time;
		else
			update_network_date();
	}

	static void on_network_connected_listener(bool is_connected)
	{
		if (is_connected)
			update_network_date();
	}

	static void on_application_resume_listener(bool new_session)
	{
		// force check of network time on resume
		IsLoginDateSet = false;
		update_network_date();
	}

	static void on_application_pause_listener(bool new_session)
	{
		save_last_confirmed_date();
	}

	static void on_application_quit_listener()
	{
		save_last_confirmed_date();
	}

	static void on_date_set_listener(DateTime date)
	{
		// Automation uses UTC time to test
		if (Singleton<Automation>.Instance.IsEnabled)
		{
			date = DateTime.UtcNow;
		}

		// the date failed to query or was the same as last date
		s_query_heartbeat = 0f;
		// A date that is not later than the last confirmed one counts as a failure. This also
		// covers a replayed cached date from query_network_date.
		if (LastConfirmedDate >= date)
		{
			IsLoginDateSet = false;
			LastConfirmedDate = date;
			if (on_date_query_fail_event != null)
				on_date_query_fail_event();
			return;
		}

		LastConfirmedDate = date;
		TimeOfLastConfirmedDate = Time.time;
		IsLoginDateSet = true;
		save_last_confirmed_date();

		if (on_date_query_success_event != null)
			on_date_query_success_event(LastConfirmedDate);
	}

	private static void save_last_confirmed_date()
	{
		if(IsLoginDateSet)
		{
			// Saves the projected date, not the raw confirmed date, so the stored value includes
			// time played since confirmation.
			PlayerPrefs.SetString(LAST_NETWORK_CONNECT_DATE_KEY, ProjectedDate.ToBinary().ToString());
		}
	}

}
