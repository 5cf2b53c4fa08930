/*
 * Measures frame rate while tracking is enabled and publishes it at three levels: a raw FPS value
 * every half second, a High/Medium/Low level from two thresholds, and a sample of
 * current/min/avg/max at each sample interval. Update accumulates unscaled frame time, closes a
 * window every FPS_UPDATE_INTERVAL, and checks for a sample only when a window closes. Optional
 * CSV logging subscribes to this object's own sample event, writes one row per sample, and adds
 * session-wide totals in a last row when logging is disabled or the application quits. The
 * GameObject stays active only in debug builds.
 */
using System;
using UnityEngine;

public class FpsTracker : MonoBehaviourSingleton<FpsTracker>
{
	public enum FpsLevel
	{
		High,
		Medium,
		Low,
	}

	public delegate void OnFpsSampleDelegate(int current_fps, int min_fps, int avg_fps, int max_fps);

	public event System.Action<int> on_fps_update_event;
	public event System.Action<FpsLevel> on_fps_level_update_event;
	public event OnFpsSampleDelegate on_fps_sample_event;

	public bool FPSTrackingEnabled { get; set; }
	public int FPS
	{
		get
		{
			return m_current_fps;
		}
		set
		{
			m_current_fps = value;

			if (on_fps_update_event != null)
			{
				on_fps_update_event(m_current_fps);
			}
		}
	}
	public FpsLevel FPSLevel
	{
		get
		{
			return m_fps_level;
		}
		set
		{
			m_fps_level = value;

			// Broadcast event
			if (on_fps_level_update_event != null)
			{
				on_fps_level_update_event(m_fps_level);
			}
		}
	}
	public int LowFPSAlertThreshold
	{
		get
		{
			return m_low_fps_alert_threshold;
		}
		set
		{
			m_low_fps_alert_threshold = value;
		}
	}
	public int LowFPSWarningThreshold
	{
		get
		{
			return m_low_fps_warning_threshold;
		}
		set
		{
			m_low_fps_warning_threshold = value;
		}
	}
	public float FPSSampleInterval
	{
		get
		{
			return m_sample_interval_sec;
		}
		set
		{
			m_sample_interval_sec = value;
		}
	}

	private const float FPS_UPDATE_INTERVAL = 0.5f;

	private const string DEFAULT_FPS_LOG_FILENAME = "FpsSamples.csv";
	private const string KEY_FPS = "FPS";
	private const string KEY_MIN_FPS = "MinFPS";
	private const string KEY_AVG_FPS = "AvgFPS";
	private const string KEY_MAX_FPS = "MaxFPS";
	private const string KEY_TIMESTAMP = "Timestamp";

	/// <summary>
	/// Counts down from FPS_UPDATE_INTERVAL; at or below zero the current half-second window closes
	/// and FPS is recomputed.
	/// </summary>
	float m_time_remaining = FPS_UPDATE_INTERVAL;
	private float m_time_accumulator = 0.0f;
	/// <summary>
	/// Frames and elapsed seconds of the current window only; both are zeroed each time the window
	/// closes.
	/// </summary>
	private int m_frames = 0;	// FrameCount
	/// <summary>
	/// Sums each window's FPS since the last sample, divided by m_num_fps_updates to get the sample
	/// average.
	/// </summary>
	private int m_fps_accumulator = 0;	// Amount to add each frame
	private int m_num_fps_updates = 0;

	/// <summary>
	/// Seconds since the last sample; it is only checked when a window closes, so a 15 s interval
	/// fires at the first window ending at or after 15 s.
	/// </summary>
	private float m_sample_time_accumulator = 0.0f;

	/// <summary>
	/// Start at the opposite extremes so the first Min/Max adopts the first reading; they are reset
	/// the same way after every sample.
	/// </summary>
	private int m_min_fps = int.MaxValue;
	private int m_max_fps = int.MinValue;
	private int m_current_fps = 0;
	private FpsLevel m_fps_level = FpsLevel.High;
	/// <summary>
	/// With these defaults a reading below 10 is Low, 10 to 29 is Medium and 30 or more is High.
	/// </summary>
	private int m_low_fps_alert_threshold = 10;
	private int m_low_fps_warning_threshold = 30;
	private float m_sample_interval_sec = 15.0f;

	// Stats for Fps levels over the entire session, used for any log writing at session end
	private int m_session_num_fps_samples = 0;
	/// <summary>
	/// Session figures combine the per-sample min, max and average; they survive sampling and are
	/// cleared only by reset_session_fps_stats.
	/// </summary>
	private int m_session_fps_accumulator = 0;
	private int m_session_min_fps = int.MaxValue;
	private int m_session_max_fps = int.MinValue;

	/// <summary>
	/// Supplies the first CSV column; by default it is real seconds since startup, unaffected by
	/// time scale.
	/// </summary>
	private System.Func<float> m_timestamp_delegate = () => Time.realtimeSinceStartup;
	private string m_fps_log_filename = DEFAULT_FPS_LOG_FILENAME;
	/// <summary>
	/// Created lazily at the first logged sample; null means no file is open, which also makes
	/// write_final_row do nothing.
	/// </summary>
	private CsvWriter m_csv_writer;
	private bool m_is_fps_logging_enabled;

	void Awake()
	{
		MonoBehaviourSingleton<FpsTracker>.Instance = this;
		m_time_remaining = FPS_UPDATE_INTERVAL;
	}

	void Start()
	{
		// In non-debug builds the object is deactivated, so Update never runs and no events fire.
		gameObject.SetActive(Debug.isDebugBuild);
	}

	void Update()
	{
		if (!FPSTrackingEnabled)
		{
			return;
		}

		// A paused game (time scale near zero) is skipped entirely, which also keeps the division
		// on the next line away from zero.
		if (Time.timeScale <= float.Epsilon)
		{
			return;
		}

		// Dividing by time scale undoes slow motion: deltaTime 0.008 at timeScale 0.5 counts as
		// 0.016 real seconds.
		float delta_time = Time.deltaTime / Time.timeScale;

		m_time_remaining -= delta_time;
		m_time_accumulator += delta_time;

		m_sample_time_accumulator += delta_time;

		m_frames++;

		if (m_time_remaining <= 0)
		{
			m_num_fps_updates++;

			// Going through the FPS setter raises on_fps_update_event; 30 frames over 0.5 s gives
			// 60.
			FPS = Mathf.RoundToInt(m_frames / m_time_accumulator);
			m_fps_accumulator += FPS;

			m_max_fps = Mathf.Max(m_max_fps, FPS);
			m_min_fps = Mathf.Min(m_min_fps, FPS);

			// Thresholds are compared strictly, so FPS equal to the alert threshold is Medium, not
			// Low; the level setter fires its event on every window even if the level is
			// unchanged.
			if (FPS < LowFPSAlertThreshold)
			{
				FPSLevel = FpsLevel.Low;
			}
			else if (FPS < LowFPSWarningThreshold)
			{
				FPSLevel = FpsLevel.Medium;
			}
			else
			{
				FPSLevel = FpsLevel.High;
			}

			m_time_remaining = FPS_UPDATE_INTERVAL;
			m_time_accumulator = 0.0f;
			m_frames = 0;

			// Check for sampling
			if (m_sample_time_accumulator >= FPSSampleInterval)
			{
				m_sample_time_accumulator = 0.0f;

				if (on_fps_sample_event != null)
				{
					// Averages the window readings of this interval equally, e.g. readings 60, 60
					// and 30 give 50.
					float average_fps = (float)m_fps_accumulator / m_num_fps_updates;
					on_fps_sample_event(FPS, m_min_fps, Mathf.RoundToInt(average_fps), m_max_fps);
				}

				// Reset stats for the next sample interval
				m_fps_accumulator = 0;
				m_num_fps_updates = 0;

				// Interval stats are reset even when no one listens to the sample event.
				m_min_fps = int.MaxValue;
				m_max_fps = int.MinValue;
			}
		}
	}

	/// <summary>
	/// Repeated calls are ignored until logging is disabled, so the filename can only change across
	/// a disable/enable pair.
	/// </summary>
	public void enable_fps_logging_to_file(string filename = DEFAULT_FPS_LOG_FILENAME)
	{
		if (m_is_fps_logging_enabled)
		{
			return;
		}

		FpsTracker.Instance.on_fps_sample_event += on_fps_sample_listener;
		SessionManager.OnApplicationQuitEvent += on_application_quit_listener;

		m_fps_log_filename = filename;
		m_is_fps_logging_enabled = true;
	}

	public void disable_fps_logging_to_file(bool reset_session_stats = true)
	{
		if (!m_is_fps_logging_enabled)
		{
			return;
		}

		FpsTracker.Instance.on_fps_sample_event -= on_fps_sample_listener;
		SessionManager.OnApplicationQuitEvent -= on_application_quit_listener;

		m_is_fps_logging_enabled = false;
		// The session row is written before the writer is closed; closing first would leave
		// nothing to write to.
		write_final_row();
		close_csv_writer();

		// Passing false keeps session totals, so a later enable continues them into a new file.
		if (reset_session_stats)
		{
			reset_session_fps_stats();
		}
	}

	/// <summary>
	/// A null delegate is ignored and the previous timestamp source stays in place.
	/// </summary>
	public void set_fps_logging_timestamp_delegate(System.Func<float> timestamp_delegate = null)
	{
		if (timestamp_delegate == null)
		{
			return;
		}

		m_timestamp_delegate = timestamp_delegate;
	}

	void write_header_row()
	{
		m_csv_writer.write_field(KEY_TIMESTAMP);
		m_csv_writer.write_field(KEY_FPS);
		m_csv_writer.write_field(KEY_MIN_FPS);
		m_csv_writer.write_field(KEY_AVG_FPS);
		m_csv_writer.write_field(KEY_MAX_FPS);
		m_csv_writer.create_new_row();
	}

	/// <summary>
	/// Each sample's average counts once in the session average, whatever its length, e.g. sample
	/// averages 60 and 40 give 50.
	/// </summary>
	void on_fps_sample_listener(int current_fps, int min_fps, int avg_fps, int max_fps)
	{
		// Add current sampling to the session stats
		m_session_num_fps_samples++;
		m_session_fps_accumulator += avg_fps;

		m_session_min_fps = Mathf.Min(min_fps, m_session_min_fps);
		m_session_max_fps = Mathf.Max(max_fps, m_session_max_fps);

		if (m_csv_writer == null)
		{
			// A new writer, and so a new header row, is made after every close, such as a disable
			// followed by an enable.
			m_csv_writer = new CsvWriter(m_fps_log_filename, ",", false);
			write_header_row();
		}
		
		// Log to csv file
		m_csv_writer.write_field(m_timestamp_delegate());
		m_csv_writer.write_field(current_fps);
		m_csv_writer.write_field(min_fps);
		m_csv_writer.write_field(avg_fps);
		m_csv_writer.write_field(max_fps);
		m_csv_writer.create_new_row();
		// Flushing after every row puts each sample in the file as soon as it is logged.
		m_csv_writer.flush();
	}

	void on_application_quit_listener()
	{
		write_final_row();
		close_csv_writer();
	}

	void write_final_row()
	{
		// Without any logged sample there is no writer, so nothing is written.
		if (m_session_num_fps_samples <= 0 || m_csv_writer == null)
		{
			return;
		}

		// Example: three samples with averages summing to 150 give a session average of 50.
		float session_avg_fps = (float)m_session_fps_accumulator / m_session_num_fps_samples;

		m_csv_writer.write_field("Total Session");
		// An empty field keeps the column order of the header, since the session row has no
		// current FPS.
		m_csv_writer.write_field(string.Empty); // Current
		m_csv_writer.write_field(m_session_min_fps);
		m_csv_writer.write_field(Mathf.RoundToInt(session_avg_fps));
		m_csv_writer.write_field(m_session_max_fps);
	}

	void close_csv_writer()
	{
		if (m_csv_writer != null)
		{
			m_csv_writer.Dispose();
			// Nulling the field lets the next sample open a fresh writer.
			m_csv_writer = null;
		}
	}

	void reset_session_fps_stats()
	{
		m_session_num_fps_samples = 0;
		m_session_fps_accumulator = 0;
		m_session_min_fps = int.MaxValue;
		m_session_max_fps = int.MinValue;
	}
}
