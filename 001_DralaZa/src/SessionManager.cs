using UnityEngine;
using System;

/// <summary>
/// A single instance is created on first use of Instance. It keeps a session count and unpaused
/// play time in PlayerPrefs.
/// </summary>
public class SessionManager : MonoBehaviour
{
	private const string SESSION_OBJECT_NAME = "SessionManager";
	private const string SESSION_NUMBER_SAVE_KEY = "Sessions:num_played";
	private const string TOTAL_ELAPSED_GAME_TIME_SAVE_KEY = "SessionManager.GameTime.Elapsed";




	/// <summary>
	/// Whether or not to increment session count when unpausing the game. If this is set to false, next unpause doesn't auto increment and reset to false
	/// </summary>
	private static bool s_start_new_session_on_next_resume = true;

	/// <summary>
	/// Static, so the loaded total survives a replaced instance.
	/// </summary>
	private static bool s_is_elasped_time_loaded;
	private static float s_total_seconds_in_game;

	private static SessionManager s_instance;

	event Action<bool> on_application_pause_event;
	
	event Action<bool> on_application_resume_event;
	
	event Action on_application_quit_event;
	
	public static event Action<bool> OnApplicationPauseEvent
	{
		add
		{
			// Subscribing creates the instance if needed, and creating it counts a session.
			Instance.on_application_pause_event += value;
		}
		remove
		{
			Instance.on_application_pause_event -= value;
		}
	}
	public static event Action<bool> OnApplicationResumeEvent
	{
		add
		{
			Instance.on_application_resume_event += value;
		}
		remove
		{
			Instance.on_application_resume_event -= value;
		}
	}
	public static event Action OnApplicationQuitEvent
	{
		add
		{
			Instance.on_application_quit_event += value;
		}
		remove
		{
			Instance.on_application_quit_event -= value;
		}
	}

	///     -> Game time includes all gameplay time, but not time spent paused.<br/>
	public static float TotalSecondsInGame
	{
		get
		{
			if (!s_is_elasped_time_loaded)
				Instance.load();

			return s_total_seconds_in_game;
		}

		private set
		{
			s_total_seconds_in_game = value;
		}
	}

	// Data
	private int m_num_sessions;


	private static SessionManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				var session_object = GameObject.Find(SESSION_OBJECT_NAME);
				if (session_object == null)
				{
					session_object = new GameObject(SESSION_OBJECT_NAME);
				}

				s_instance = session_object.GetComponent<SessionManager>();
				if (s_instance == null)
				{
					s_instance = session_object.AddComponent<SessionManager>();
				}
				// Loads before counting. increment_session_played reads Instance, which now
				// returns s_instance, so it doesn't recurse.
				s_instance.load();
				increment_session_played();

				DontDestroyOnLoad(session_object);
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Setting this to false makes the next resume not start a new session.
	/// </summary>
	public static void set_start_new_session_on_resume(bool new_session_on_resume)
	{
		s_start_new_session_on_next_resume = new_session_on_resume;
	}

	private void Start()
	{
		if (s_instance != null && s_instance != this)
		{
			// Removes only the duplicate component; its GameObject stays.
			Destroy(this);
			return;
		}
	}

	private void OnApplicationPause(bool paused)
	{
		// to be safe always save when pausing
		save();

		if (paused)
		{
			// call when paused first
			if (on_application_pause_event != null)
			{
				on_application_pause_event(s_start_new_session_on_next_resume);
			}
		}
		else
		{
			bool was_start_new_session_on_next_resume = s_start_new_session_on_next_resume;

			// Always set back to start new session because we want to start new session by default
			s_start_new_session_on_next_resume = true;

			// If we have been paused then play new session
			if (was_start_new_session_on_next_resume)
			{
				increment_session_played();
			}
			
			// invoke event
			if (on_application_resume_event != null)
			{
				on_application_resume_event(was_start_new_session_on_next_resume);
			}
		}
	}

	private void OnApplicationQuit()
	{
		// to be safe always save when closing game
		save();
		if (this.on_application_quit_event != null)
		{
			this.on_application_quit_event();
		}
	}

	/// <summary>
	/// Only update seconds in game when game is not paused
	/// </summary>
	private void Update()
	{
		if(!s_is_elasped_time_loaded)
			load();
		
		// Unscaled time, so Time.timeScale has no effect. Update doesn't run while the app is
		// paused, so paused time is never added.
		TotalSecondsInGame += Time.unscaledDeltaTime;
	}

	private void load()
	{
		if (s_is_elasped_time_loaded)
		{
			return;
		}
		TotalSecondsInGame = PlayerPrefs.GetFloat(TOTAL_ELAPSED_GAME_TIME_SAVE_KEY, 0);
		s_is_elasped_time_loaded = true;
	}

	private void save()
	{
		// SetFloat only stages the value; Unity writes PlayerPrefs to disk on a normal quit or on
		// PlayerPrefs.Save.
		PlayerPrefs.SetFloat(TOTAL_ELAPSED_GAME_TIME_SAVE_KEY, TotalSecondsInGame);
	}

	public static int get_num_sessions_played()
	{
		// On first use the Instance access already counts a session, so this branch runs only when
		// the stored count was below zero.
		if (Instance.m_num_sessions <= 0)
		{
			increment_session_played();
		}

		return Instance.m_num_sessions;
	}
	private static void increment_session_played()
	{
		// Builds on the stored count rather than the field, so counting carries across launches: a
		// stored 4 becomes 5.
		Instance.m_num_sessions = PlayerPrefs.GetInt(SESSION_NUMBER_SAVE_KEY, 0) + 1;
		PlayerPrefs.SetInt(SESSION_NUMBER_SAVE_KEY, Instance.m_num_sessions);
	}
}
