/*
 * Debug-build profiler that samples the frame rate each frame and, when enabled, the heap size at
 * a set interval, keeping current, change, highest and lowest values in static fields. Static
 * helpers let other code start and stop named stopwatch-style timers whose elapsed times
 * accumulate per name. Because all state is static, every instance and caller shares the same
 * figures, which get_metrics_data formats into a text report.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public class GCProfilerScript : MonoBehaviour
{
	private static float s_current_memory_query_elapsed_time = 0.0f;
    private static double s_current_memory_usage = 0;
    private static double s_previous_memory_usage = 0;

    private static double s_highest_memory_usage = 0;

    private static double s_change_in_memory = 0;

    private static int s_fps = 0;
    private static int s_avg_fps = 0;
    private static int s_delta_fps = 0;
    /// <summary>
    /// Starts high so the first measured rate becomes the lowest.
    /// </summary>
    private static int s_lowest_fps = 10000;
    private static int s_highest_fps = 0;

    private static int s_frame_count = 0;
    private static float s_frame_rate_timer = 0;

    private static List<int> s_recent_frame_rates = new List<int>();

    private static Dictionary<string, float> s_running_timers = new Dictionary<string, float>();
    private static Dictionary<string, float> s_total_times_per_timer = new Dictionary<string, float>();

    private const int NUMBER_OF_SAVED_FPS_COUNTS_TO_AVERAGE_FROM = 10;

	[SerializeField]
	private bool m_memory_profiling_enabled = false;

	[SerializeField]
	private float m_memory_query_time = 10.0f;


	// Use this for initialization 
	void Start () 
	{
		// Outside debug builds the object removes itself; otherwise it survives scene loads so the
		// statistics keep accumulating.
		if(!Debug.isDebugBuild)
		{
			Destroy(gameObject);
		}
		else
		{
			DontDestroyOnLoad(gameObject);
		}
	}

	// Update is called once per frame
	void Update () 
	{
		update_memory_usage();

        update_fps();
	}

	void update_memory_usage()
	{
		if(!m_memory_profiling_enabled)
		{
			return;
		}
		s_current_memory_query_elapsed_time += Time.deltaTime;

		if(s_current_memory_query_elapsed_time >= m_memory_query_time)
		{
			s_previous_memory_usage = s_current_memory_usage;
            // Heap bytes times 0.000001 gives megabytes; the first sample's change equals its full
            // value because the previous reading starts at zero.
            s_current_memory_usage = UnityEngine.Profiler.usedHeapSize * 0.000001;
            s_change_in_memory = s_current_memory_usage - s_previous_memory_usage;
            s_highest_memory_usage = Mathf.Max((float)s_current_memory_usage, (float)s_highest_memory_usage);
            s_current_memory_query_elapsed_time = 0.0f;
        }
	}

    void update_fps()
    {
        s_frame_count++;
        s_frame_rate_timer += Time.deltaTime;
        // Each frame rate sample is the count of frames in a window of at least one second, so a
        // slow last frame can stretch the window and slightly inflate the count.
        if (s_frame_rate_timer >= 1.0f)
        {
            s_delta_fps = Math.Abs(s_fps - s_frame_count);
            s_fps = s_frame_count;
            s_frame_count = 0;

            s_recent_frame_rates.Add(s_fps);

            // Keeps only the last 10 samples, dropping the oldest, so the average is a rolling
            // one.
            if(s_recent_frame_rates.Count > NUMBER_OF_SAVED_FPS_COUNTS_TO_AVERAGE_FROM)
            {
                s_recent_frame_rates.RemoveAt(0);
            }

            int fps_sum = 0;
            for(int i = 0; i < s_recent_frame_rates.Count; i++)
            {
                fps_sum += s_recent_frame_rates[i];
            }

            // Integer division truncates; for example, samples of 58, 60 and 61 sum to 179 and
            // average 59.
            s_avg_fps = fps_sum / s_recent_frame_rates.Count;

            s_highest_fps = Mathf.Max(s_highest_fps, s_fps);
            s_lowest_fps = Mathf.Min(s_lowest_fps, s_fps);

            s_frame_rate_timer = 0.0f;
        }
    }

    // starts a timer for code profiling.
    public static void start_timer(string timer_name, string log = null)
    {
        // Like the other static helpers, this does nothing outside debug builds.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        // Starting a name that is already running keeps the earlier start time.
        if (!s_running_timers.ContainsKey(timer_name))
        {
            s_running_timers.Add(timer_name, Time.realtimeSinceStartup);
        }
    }

    public static void check_timer_current_time(string timer_name, string log = null)
    {
        if(!Debug.isDebugBuild)
        {
            return;
        }

        // If there are no Running Timers Just return.
        if(s_running_timers.Count < 1)
        {
            return;
        }

        // Try to get timer with the given name.
        float time_stamp = 0.0f;
        if(s_running_timers.TryGetValue(timer_name, out time_stamp))
        {
            float time_stopped = Time.realtimeSinceStartup - time_stamp;
        }
    }

    // Stops a timer .
    public static void end_timer(string timer_name, string log = null)
    {
        if (!Debug.isDebugBuild)
        {
            return;
        }

        // If there are no Running Timers Just return.
        if(s_running_timers.Count < 1)
        {
            return;
        }

        // Try to get timer with the given name.
        float time_stamp = 0.0f;
        if(s_running_timers.TryGetValue(timer_name, out time_stamp))
        {
            float time_stopped = Time.realtimeSinceStartup - time_stamp;

            float total_time = time_stopped;

            // Stopping removes the running entry, so the same name can be started again.
            s_running_timers.Remove(timer_name);

            if(s_total_times_per_timer.ContainsKey(timer_name))
            {
                total_time = s_total_times_per_timer[timer_name];
                // Adds this run to the stored total; for example, runs of 0.2 s and then 0.3 s
                // leave 0.5 s.
                s_total_times_per_timer[timer_name] = total_time += time_stopped;
            }
            else
            {
                s_total_times_per_timer.Add(timer_name,time_stopped);
            }
        }
    }

    public static void clear_timers(string timer_name = "", string log = null)
    {
        if(!Debug.isDebugBuild)
        {
            return;
        }

        if(s_running_timers == null)
        {
            return;
        }

        // A null or empty name clears every running timer; accumulated totals are not cleared
        // here.
        if(String.IsNullOrEmpty(timer_name))
        {
            s_running_timers.Clear();
        }
        else
        {
            s_running_timers.Remove(timer_name);
        }
    }

    #region Various_Getters
    /// <summary>
    /// Returns a new builder on each call with memory, frame rate and connectivity lines; the
    /// memory figures stay zero unless memory profiling was enabled.
    /// </summary>
    public static StringBuilder get_metrics_data()
    {
        StringBuilder data = new StringBuilder();

        data.Append("Current Memory Usage: " + s_current_memory_usage.ToString() + " MB.\n" +  
        			"Change in Memory:     " + s_change_in_memory.ToString() + " MB.\n" +
        			"Highest Memory Usage: " + s_highest_memory_usage.ToString() + "MB.\n");

        data.Append("Current FPS:          " + s_fps.ToString() + ".\n" +
                    "Change in FPS:        " + s_delta_fps.ToString() + ".\n" +
                    "Highest FPS:          " + s_highest_fps.ToString() + ".\n" +
                    "Lowest FPS:           " + s_lowest_fps.ToString() + " .\n");

        // Also reports the network connection flag from NetworkStateManager.
        data.Append("Network Connectivity: " + NetworkStateManager.isConnected.ToString() + ".\n");


        return data;
    }

    public static int get_average_fps()
    {
        return s_avg_fps;
    }

    #endregion
}
