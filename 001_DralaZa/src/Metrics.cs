/*
 * Each tracked event becomes a dictionary of timestamp, time zone offset, id, name, optional value
 * and event data, and is appended to a static pending list. write_packet wraps that list with a
 * header into one JSON file and resets the list only after the write succeeds. Event ids and
 * packet ids come from separate PlayerPrefs counters, so both keep counting across runs. Until
 * initialize sets the advertiser id, events only accumulate and no packet is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Collects metric events into packets of up to EVENTS_PER_PACKET events and keeps each packet as a
/// file named by its packet id in GCMetricsAdapter.SaveDirectory. Events tracked before initialize()
/// wait for the first packet. A packet is also written on pause and quit.
/// </summary>
public class Metrics
{
	private const int DATA_VERSION = 1;
	private const int EVENTS_PER_PACKET = 20;
	private const string NEXT_PACKET_ID_SAVE_KEY = "Metrics::NextPacketID";
	private const string NEXT_EVENT_ID_SAVE_KEY = "Metrics::NextEventID";
	private const string NEW_PLAYER_KEY = "NewPlayer";

	private static Action s_on_initialized = null;

	public static event Action OnInitializedEvent
	{
		add
		{
			// A handler added after initialization runs at once as well as staying subscribed, so
			// late subscribers still learn that setup has happened.
			s_on_initialized += value;
			if (IsInitialized)
			{
				value();
			}
		}

		remove
		{
			s_on_initialized -= value;
		}
	}

	public static Metrics Instance { get; private set; }

	public MetricsLevel MetricsLevel { get; set; }

	private static Dictionary<string, string> s_global_event_data = new Dictionary<string, string>();
	private static List<Dictionary<string, object>> s_pending_events = new List<Dictionary<string, object>>();
	private static string s_advertiser_id = null;
	private static bool s_test_mode = false;

	static Metrics()
	{
		Instance = new Metrics();
		Instance.MetricsLevel = MetricsLevel.NORMAL;
	}

	private static bool IsInitialized
	{
		// initialize stores an empty string in place of a null id, so a null advertiser id still
		// counts as initialized.
		get { return s_advertiser_id != null; }
	}

	public static void initialize(string advertiser_id, bool is_new_player, bool test_mode)
	{
		// Later calls return here, so the pause and quit handlers are never added twice and the
		// first is_new_player value is kept.
		if (IsInitialized)
		{
			return;
		}

		s_advertiser_id = advertiser_id ?? string.Empty;
		s_test_mode = test_mode;
		add_global_event_data(NEW_PLAYER_KEY, is_new_player.ToString());
		SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
		SessionManager.OnApplicationQuitEvent += write_packet;

		if (s_on_initialized != null)
		{
			s_on_initialized();
		}
	}

	public static void add_global_event_data(string key, string value)
	{
		s_global_event_data[key] = value;
	}

	public static void track_event(MetricEventData data, MetricsLevel level = MetricsLevel.NORMAL)
	{
		// Levels compare by enum order: with MetricsLevel at NORMAL (1), a Debug event (0) is
		// dropped, while AMPLITUDE and Vital events pass. The A/B test gate applies on top of
		// that.
		if (level < Instance.MetricsLevel || !ABTestManager.Instance.is_event_enabled(data.Name))
		{
			return;
		}

		// Global data is copied first, so an event's own key overrides a global key of the same
		// name.
		var event_data = new Dictionary<string, string>(s_global_event_data);
		foreach (KeyValuePair<string, string> pair in data.Data)
		{
			event_data[pair.Key] = pair.Value;
		}

		DateTime now = DateTime.UtcNow;
		var metric_event = new Dictionary<string, object>();
		// The cast applies to the seconds value before the multiply and drops its fraction. The
		// current millisecond is then added, giving milliseconds since the epoch.
		metric_event["timestamp"] = (long)DateTimeUtilities.get_timestamp_from_epoch_double(now) * 1000L + now.Millisecond;
		// This is the projected network time minus local UTC, in whole seconds. It is an empty
		// string when no login date is set.
		metric_event["network_time_delta"] = NetworkTime.IsLoginDateSet ? (object)(long)(NetworkTime.ProjectedDate - now).TotalSeconds : string.Empty;
		metric_event["timezone"] = (long)TimeZoneInfo.Local.GetUtcOffset(now).TotalSeconds;
		metric_event["id"] = next_id(NEXT_EVENT_ID_SAVE_KEY);
		metric_event["name"] = data.Name;
		if (data.Value != null)
		{
			metric_event["event_value"] = data.Value.ToString();
		}
		metric_event["event_data"] = event_data;

		if (s_test_mode)
		{
			Debug.Log("Metrics: " + JSONUtility.encode_json(metric_event));
		}

		s_pending_events.Add(metric_event);
		// Before initialization the list can grow past twenty, and all of it goes into the first
		// packet written afterwards.
		if (IsInitialized && s_pending_events.Count >= EVENTS_PER_PACKET)
		{
			write_packet();
		}
	}

	public static string object_to_formatted_json_string(object value, string indent)
	{
		string json = JSONFormatter.format(JSONUtility.encode_json(value));
		return indent + json.Replace("\n", "\n" + indent);
	}

	private static void on_application_pause_listener(bool new_session)
	{
		write_packet();
	}

	private static void write_packet()
	{
		// Returning here leaves the packet counter untouched.
		if (!IsInitialized || s_pending_events.Count == 0)
		{
			return;
		}

		// The id is taken before the write. If the write fails, that id is skipped and the events
		// go out later under a new id.
		int packet_id = next_id(NEXT_PACKET_ID_SAVE_KEY);
		var header = new Dictionary<string, object>
		{
			{ "data_version", DATA_VERSION },
			{ "app_id", Application.bundleIdentifier },
			{ "advertiser_id", s_advertiser_id },
			{ "user_id", string.Empty },
			{ "session_num", SessionManager.get_num_sessions_played() },
			{ "packet_id", packet_id },
		};
		var packet = new Dictionary<string, object>
		{
			{ "header", header },
			{ "events_block", s_pending_events },
		};

		try
		{
			Directory.CreateDirectory(GCMetricsAdapter.SaveDirectory);
			// The id is appended straight to the directory string, so SaveDirectory must end with
			// a path separator.
			File.WriteAllText(GCMetricsAdapter.SaveDirectory + packet_id, JSONUtility.encode_json(packet));
			s_pending_events = new List<Dictionary<string, object>>();
		}
		catch (Exception e)
		{
			Debug.Log("Metrics: packet " + packet_id + " not written: " + e.Message);
		}
	}

	private static int next_id(string save_key)
	{
		// This returns the stored value and saves it plus one, so the first id handed out is 0.
		int id = PlayerPrefs.GetInt(save_key, 0);
		PlayerPrefs.SetInt(save_key, id + 1);
		return id;
	}
}
