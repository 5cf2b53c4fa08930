// Stand-in for the attribution SDK wrapper AppsFlyer, written for this project; not the vendor's code.
using System.Collections.Generic;

/// <summary>Records what would be reported; sends nothing.</summary>
public static class AppsFlyer
{
	private static readonly List<string> s_events = new List<string>();

	public static int PlayerLevel { get; private set; }

	public static IList<string> Events
	{
		get
		{
			return s_events.AsReadOnly();
		}
	}

	public static void initialize(string device_id)
	{
	}

	public static void track_event(string event_name)
	{
		s_events.Add(event_name);
	}

	public static void track_player_level(int level)
	{
		PlayerLevel = level;
	}
}
