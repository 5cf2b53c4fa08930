#define PROFILING_ENABLED

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;

// This class is used for basic performance timing, with an emphasis on syntactic simplicity
// and convenience. Profiler calls are wrapped with required start and end calls, and stored
// under a custom string ID. If the string ID is omitted, the name of the calling function is
// used as the string ID. Function names may collide with custom IDs, which will cause values
// to overwrite each other. Remember that the function name is just a string, and may be hard-
// coded elsewhere.
//
//	Technical Note: In order for a profiler call to actually store anything, the call must
//					be within a function marked with the [Conditional("PROFILING_ENABLED")]
//					attribute, and the PROFILING_ENABLED directive above must not be
//					commented out. When deploying your game to a platform, make sure you
//					don't have any active performance metrics in your code unless you want
//					those metrics to be reported and collected.
public class CodeProfiler {
	/// <summary>
	/// The index is the number of ×1000 scalings applied in format_time. "S" plus "econds" gives
	/// "Seconds".
	/// </summary>
	private static readonly string[] TIME_UNIT_PREFIXES = new [] { "S", "Millis", "Micros", "Nanos" };

	private const string  RESULTS_FILE_NAME    = "PerformanceResults";
	private const string  RESULTS_FILE_SUFFIX  = "/" + RESULTS_FILE_NAME + ".txt";
	private const float CONTIGUOUS_METRIC_UNIT_EXPONENT  = 1000f;

	private static IDictionary<string, FunctionProfile> s_function_table = new Dictionary<string, FunctionProfile>();

	private static bool m_writing_to_file = false;

	private static bool s_paused = false;
	/// <summary>
	/// Static-only utility; no instances.
	/// </summary>
	private CodeProfiler() {}

	/// <summary>
	/// Calls to [Conditional] methods are dropped at compile time unless PROFILING_ENABLED is
	/// defined where the call is compiled.
	/// </summary>
	[Conditional("PROFILING_ENABLED")]
	public static void restart() {
		reset_profiles();
		s_paused = false;
	} // restart

	[Conditional("PROFILING_ENABLED")]
	public static void toggle_pause() {
		s_paused = !s_paused;
	} // toggle_pause

	[Conditional("PROFILING_ENABLED")]
	public static void output_results() {
		// Prevents multiple close calls before the file is completed writing,
		// or carraige returns being repeatedly written to the file.
		if (m_writing_to_file) {
			return;
		} // if (m_writing_to_file)

		// The dictionary needs to be sorted before being output. However, the
		// new built-in dictionary is unsorted. So, we need to first export the
		// dictionary to a list. This is easy to do with LINQ. Once it is a
		// list, then it can be sorted.
		if (s_function_table.Count > 0) {
			m_writing_to_file = true;

			List<KeyValuePair<string, FunctionProfile>> profiles_list = s_function_table.ToList();
			// Sorted by average time, slowest first.
			profiles_list.Sort((x, y) => y.Value.calculate_average_time().CompareTo(x.Value.calculate_average_time()));

			string[] output_results = new string[profiles_list.Count + 1];
			output_results[0] = "Timing Results (avg | min | max):\n";

			// The +1 here is to properly account for the header element.
			uint idx = 1;
			foreach (KeyValuePair<string, FunctionProfile> profile in profiles_list) {
				float avg_duration = profile.Value.calculate_average_time();
				output_results[idx] =
					profile.Key + "\n" +
					format_time(avg_duration) + "\n" +
					format_time(profile.Value.m_min_call_time) + "\n" +
					format_time(profile.Value.m_max_call_time) + "\n" +
					"Total Calls: " + profile.Value.m_total_calls + "\n" +
					"====================================================";
				idx++;
			} // foreach (profile)

			string file_path = Application.persistentDataPath + RESULTS_FILE_SUFFIX;
			if (File.Exists(file_path)) {
				File.Delete(file_path);
			} // if (File.Exists(file_path))

			TextWriter out_file = File.CreateText(file_path);

			for (uint i = 0; i < output_results.Length; i++) {
				out_file.WriteLine(output_results[i]);
			} // for (output_results)

			out_file.Close();

			// Resets statistics but keeps the names, so earlier IDs reappear in the next output
			// with zero calls.
			reset_profiles();

			m_writing_to_file = false;
		} // if (s_function_table.Count > 0)

		s_paused = true;
	} // output_results

	private static string format_time(float duration) {
		uint unit_idx = 0;
		float scalar = 1f;
		// Example: 0.0042 s scales once to 4.2 and prints "4.2 Milliseconds". Zero scales down to
		// "0 Nanoseconds" because the loop stops at the last unit.
		while ((duration * scalar) < 1f && unit_idx < TIME_UNIT_PREFIXES.Length - 1) {
			scalar *= CONTIGUOUS_METRIC_UNIT_EXPONENT;
			unit_idx++;
		} // while( duration_prefixed < 1 && unit_idx < TIME_UNIT_PREFIXES.Length - 1 )

		return ((duration * scalar).ToString() + " " + TIME_UNIT_PREFIXES[unit_idx] + "econds");
	} // format_time()

	[Conditional("PROFILING_ENABLED")]
	public static void start_trace() {
		// The name must be taken here, not in the overload. Frame 2 of the stack walk is then the
		// caller of this method.
		start_trace(CodeProfiler.get_qualified_calling_function_name());
	} // start_trace

	[Conditional("PROFILING_ENABLED")]
	public static void start_trace(string profile_name) {
		if (s_paused) {
			return;
		} // if (s_paused)

		FunctionProfile profile = null;
		// A missing name is first added with null, then replaced below, so the entry always exists
		// afterwards.
		if (!s_function_table.TryGetValue(profile_name, out profile)) {
			s_function_table.Add(profile_name, profile);
		} // if (!s_function_table.TryGetValue(profile_name, out profile))

		if (profile == null) {
			profile = new FunctionProfile();
			s_function_table[profile_name] = profile;
		} // if (profile == null)

		// A second start before an end overwrites this, so timing runs from the latest start.
		profile.m_start_timestamp = Time.realtimeSinceStartup;
	} // start_trace

	[Conditional("PROFILING_ENABLED")]
	public static void end_trace() {
		// We should get the qualified function name here, and not in
		// end_trace_internal() because that would be unnecessarily adding
		// an extra few entries to the call stack.
		float Timestamp = Time.realtimeSinceStartup;
		// The timestamp is taken before the stack walk so that cost is not counted in the
		// measurement.
		end_trace_internal(CodeProfiler.get_qualified_calling_function_name(), Timestamp);
	} // end_trace

	[Conditional("PROFILING_ENABLED")]
	public static void end_trace(string profile_name) {
		end_trace_internal(profile_name, Time.realtimeSinceStartup);
	} // end_trace

	private static void end_trace_internal(string profile_name, float ending_time_stamp) {
		if (s_paused) {
			return;
		} // if (s_paused)

		FunctionProfile profile = null;
		if (s_function_table.TryGetValue(profile_name, out profile) && profile != null) {
			float time_elapsed = Mathf.Max(ending_time_stamp - profile.m_start_timestamp, 0);

			// Check for old minimum and maximum times.
			if (time_elapsed < profile.m_min_call_time) {
				profile.m_min_call_time = time_elapsed;
			} // if (time_elapsed < profile.m_min_call_time)

			if (time_elapsed > profile.m_max_call_time) {
				profile.m_max_call_time = time_elapsed;
			} // if (time_elapsed > profile.m_max_call_time)

			// Add up the total time for this function.
			profile.m_running_total_time += time_elapsed;

			// This is a sanity check. We want to be able to tell if a
			// start_trace call was accidentally called multiple times without any
			// end_trace calls inbetween.
			profile.m_start_timestamp = 0f;

			// And finally, one more call under this function has been completed.
			profile.m_total_calls++;
		} // if there's an available function to use.
		else {
			UnityEngine.Debug.LogWarning("Called end_trace() without matching start_trace() for " + profile_name + "!");
		}
	} // end_trace

	private static string get_qualified_calling_function_name() {
		StackTrace stack_trace	= new StackTrace();

		// We want the frame number that is the parent of this function.
		StackFrame stack_frame	= stack_trace.GetFrame(2);
		if (stack_frame == null) {
			return "(unknown)";
		} // if (stack_frame == null)

		System.Reflection.MethodBase method_base = stack_frame.GetMethod();
		if (method_base == null) {
			return "(unknown)";
		} // if (method_base == null)

		// Names have the form "Type::Method". A custom ID written the same way shares that
		// profile.
		return method_base.DeclaringType.Name + "::" + method_base.Name;
	} // get_qualified_calling_function_name()

	private static void reset_profiles() {
		IDictionaryEnumerator function_enum = ((IDictionary)s_function_table).GetEnumerator();
		while (function_enum.MoveNext()) {
			FunctionProfile profile = function_enum.Value as FunctionProfile;
			if (profile != null) {
				profile.reset();
			}
		} // while (function_enum.MoveNext())
	} // reset_profiles()

	class FunctionProfile {
		public float	m_start_timestamp;
		/// <summary>
		/// Starting at MaxValue makes the first completed call set the minimum.
		/// </summary>
		public float	m_min_call_time = float.MaxValue;
		public float	m_running_total_time;
		public float	m_max_call_time;
		public uint		m_total_calls;

		public float calculate_average_time() {
			float avg_time = 0;

			// A profile with no completed calls reports an average of 0.
			if (m_total_calls > 0) {
				avg_time = m_running_total_time / (float)m_total_calls;
			} // if (m_total_calls > 0)

			return avg_time;
		} // calculate_average_time()

		public void reset() {
			m_start_timestamp		= 0;
			m_running_total_time	= 0;
			m_min_call_time			= float.MaxValue;
			m_max_call_time			= 0;
			m_total_calls			= 0;
		} // reset()
	} // FunctionProfile
} // CodeProfiler
