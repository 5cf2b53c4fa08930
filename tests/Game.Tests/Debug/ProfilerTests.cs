/*
 * Checks both profilers against the engine driver's fixed frame time. CodeProfiler traces span a
 * number of frames and are written to a results file with average, minimum, maximum and call
 * count; after output it pauses until toggled again. GCProfilerScript sums named timers into a
 * private static dictionary and reports the frame rate, and in a release build records nothing and
 * removes itself.
 */
#define PROFILING_ENABLED
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests.Debugging
{
	public class ProfilerTests : FreshDataPath
	{
		static string results_path()
		{
			// Results go to the persistent data folder, which the base class points to a new
			// folder for each test.
			return Application.persistentDataPath + "/PerformanceResults.txt";
		}

		static void trace(string name, int frames)
		{
			// A trace lasts the given number of frames, so with 0.25 s frames it measures frames ×
			// 0.25 s.
			CodeProfiler.start_trace(name);
			EngineDriver.step(frames);
			CodeProfiler.end_trace(name);
		}

		[Fact]
		public void code_profiler_writes_the_timings_it_measured()
		{
			EngineDriver.reset();
			EngineDriver.FrameSeconds = 0.25f;
			CodeProfiler.restart();
			trace("load", 3);
			trace("load", 1);
			trace("save", 4);
			CodeProfiler.output_results();

			string[] lines = File.ReadAllLines(results_path());
			// Save, traced once for 4 frames, gives 1 s for average, minimum and maximum, and is
			// listed before load.
			Assert.Equal(new[] { "Timing Results (avg | min | max):", "", "save", "1 Seconds", "1 Seconds", "1 Seconds", "Total Calls: 1" }, lines[..7]);
			// Load's traces of 3 and 1 frames give 0.75 s and 0.25 s: average 500 ms, minimum 250
			// ms, maximum 750 ms.
			Assert.Equal(new[] { "load", "500 Milliseconds", "250 Milliseconds", "750 Milliseconds", "Total Calls: 2" }, lines[8..13]);
		}

		[Fact]
		public void code_profiler_pauses_after_output_and_ignores_unmatched_ends()
		{
			EngineDriver.reset();
			CodeProfiler.restart();
			// An end with no matching start is ignored, and the output after it leaves the
			// profiler paused.
			CodeProfiler.end_trace("never");
			CodeProfiler.output_results();
			File.Delete(results_path());

			trace("paused", 1);
			// While paused the trace is not recorded and no results file is written.
			CodeProfiler.output_results();
			Assert.False(File.Exists(results_path()));

			CodeProfiler.toggle_pause();
			trace("resumed", 1);
			CodeProfiler.output_results();
			Assert.Contains("resumed", File.ReadAllText(results_path()));
		}

		static Dictionary<string, float> totals()
		{
			// The totals are private and static, so they are read by reflection, and each test
			// removes its own key before timing.
			return (Dictionary<string, float>)typeof(GCProfilerScript).GetField("s_total_times_per_timer", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
		}

		[Fact]
		public void gc_profiler_records_its_timers_and_frame_rate()
		{
			EngineDriver.reset();
			EngineDriver.IsDebugBuild = true;
			EngineDriver.FrameSeconds = 0.25f;
			TestScene.make<GCProfilerScript>("Profiler");
			totals().Remove("group");
			GCProfilerScript.start_timer("group");
			EngineDriver.step(2);
			GCProfilerScript.start_timer("group");
			EngineDriver.step(1);
			GCProfilerScript.end_timer("group");
			GCProfilerScript.start_timer("group");
			EngineDriver.step(2);
			GCProfilerScript.end_timer("group");
			GCProfilerScript.end_timer("group");
			// Five frames of 0.25 s lie between the first start and the last end, and the total is
			// 1.25 s.
			Assert.Equal(1.25f, totals()["group"]);

			EngineDriver.step(8);
			// At 0.25 s a frame the average is 4 frames per second.
			Assert.Equal(4, GCProfilerScript.get_average_fps());
			Assert.Contains("Current FPS:          4.", GCProfilerScript.get_metrics_data().ToString());
		}

		[Fact]
		public void gc_profiler_does_nothing_in_a_release_build()
		{
			EngineDriver.reset();
			EngineDriver.IsDebugBuild = false;
			GCProfilerScript profiler = TestScene.make<GCProfilerScript>("Profiler");
			totals().Remove("release");
			GCProfilerScript.start_timer("release");
			EngineDriver.step(2);
			GCProfilerScript.end_timer("release");
			// In a release build the timer adds no key and the profiler object is destroyed.
			Assert.False(totals().ContainsKey("release"));
			Assert.True(profiler == null);
		}
	}
}
