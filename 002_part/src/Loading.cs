/*
 * Startup scene that initializes services and then loads the main game scene once, either when
 * ABTestManager reports its downloads finished or after m_var_loaded_timeout seconds, whichever
 * comes first. init runs only once while the static LoadingSceneShown is true. It wires the
 * advertiser-ID setup, starts timing, subscribes the download listener and launches the polling
 * coroutine. The listener and the coroutine share the static start and end times and
 * s_call_finished, and m_loaded_scene stops a second load. load_main_scene reports a success or
 * failure metric with the elapsed seconds before it switches scenes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyleBex;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Loading : MonoBehaviour
{
	#region Constants

	private static bool s_timeout_called = false;
	private const bool ENABLE_METRICS_TEST_MODE = false;

	private const string PARAM_DOWNLOAD_TIME = "DownloadTime";
	private const string PARAM_TIMEOUT = "TimeOut";

	private const string NUM_OF_RUNS = "PuzzleMain::NumberOfRuns";
	private const string PRITEZA_GAME_SCENE = "PritezaScene";
	private const float kTIMEOUT_CHECK_IN_SECS = 1f;

	#endregion

	#region Properties

	[SerializeField]
	private bool m_editor_wait_for_key;

	private static bool s_call_finished;
	private static DateTime s_time_started_at;
	private static DateTime s_time_ended_at;

	public static bool LoadingSceneShown { get; private set; }

	private bool m_loaded_scene = false;

	[SerializeField]
	private int m_var_loaded_timeout = 15;

	#endregion

	#region Unity Methods

	private void Awake()
	{
		if (Debug.isDebugBuild)
		{
			DebugManager.LogLevel = LogLevel.Debug;
		}
	}

	private void Start()
	{
		// With m_editor_wait_for_key set in the editor, loading waits until Update sees a key
		// press.
		if ((Application.isEditor) && (m_editor_wait_for_key))
		{
			Debug.LogWarning( "Waiting for Editor input to continue loading!" );
		}
		else
		{
			init();
		}
	}

	private void Update()
	{
		// Any key press in the editor calls init; the LoadingSceneShown guard turns every press
		// after the first into a no-op.
		if ((Application.isEditor) && (Input.anyKeyDown))
		{
			init();
		}
	}

	#endregion

	#region Helpers

	private void init()
	{
		if (LoadingSceneShown)
		{
			return;
		}

		LoadingSceneShown = true;

		int num_of_runs = SaveSystem.get_int( NUM_OF_RUNS, 0 );
		// A player with no recorded runs (a stored count of 0 or a missing key) counts as new; the
		// callback below captures this value.
		bool is_new_player = (num_of_runs <= 0);

		DeviceUtilities.OnAdvertiserIDObtained += delegate(string id)
		{
			ABTestManager.Instance.initialize( id );
			Metrics.initialize( id, is_new_player, ENABLE_METRICS_TEST_MODE );
			AppsFlyer.initialize( id );

		};

		AdSystem.initialize();
		TimerManager.init();
		ErrorDisplay.Instance.initialize();

		s_time_started_at = DateTime.UtcNow;
		ABTestManager.OnDownloadsFinished += on_downloads_finished_listener;
		NetworkTime.initialize();
		NetworkTime.update_network_date();

		// The timeout starts only after s_time_started_at and the listener are set, so both paths
		// measure from the same start.
		StartCoroutine( timeout_leanplum_call() );
	}

	private void on_downloads_finished_listener()
	{
		s_time_ended_at = DateTime.UtcNow;
		s_call_finished = true;

		ABTestManager.OnDownloadsFinished -= on_downloads_finished_listener;
		// If the timeout has already fired, the coroutine handles the scene load, so the listener
		// does nothing more.
		if (!s_timeout_called && !m_loaded_scene)
		{
			load_main_scene();
		}
	}

	private IEnumerator timeout_leanplum_call()
	{
		while (!s_call_finished)
		{
			DateTime now = DateTime.UtcNow;
			TimeSpan diff = now.Subtract( s_time_started_at );
			// The elapsed time is checked about once per second; with the default 15, the first
			// check past 15 seconds ends the wait and marks a timeout.
			if (diff.TotalSeconds > m_var_loaded_timeout)
			{
				s_time_ended_at = now;
				s_call_finished = true;
				s_timeout_called = true;
			}
			else
			{
				yield return new WaitForSeconds( kTIMEOUT_CHECK_IN_SECS );
			}
		}

		// The coroutine also reaches this point when the listener finished first; m_loaded_scene
		// then prevents a second load.
		if (!m_loaded_scene)
		{
			load_main_scene();
		}
	}

	private void load_main_scene()
	{
		TimeSpan download_diff = s_time_ended_at.Subtract( s_time_started_at );
		Metrics.Instance.MetricsLevel = ABVariables.MetricsLevel;

		string eventname = s_timeout_called ? "ConnectFail" : "ConnectSuccess";
		string cat = "Plugins";
		string action = "Leanplum";
		Dictionary<string,string> parameters = new Dictionary<string, string>();
		// Only one parameter is sent: TimeOut on failure or DownloadTime on success, each holding
		// the elapsed seconds.
		parameters.Add( s_timeout_called ? PARAM_TIMEOUT : PARAM_DOWNLOAD_TIME, download_diff.TotalSeconds.ToString() );
		Metrics.track_event( new MetricEventData( eventname, cat, action, parameters ) );

		// The flag is set before LoadScene, so neither the listener nor the coroutine loads the
		// scene again.
		m_loaded_scene = true;

		SceneManager.LoadScene( PRITEZA_GAME_SCENE );
	}

	#endregion
}
