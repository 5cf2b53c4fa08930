/*
 * Checks that the FPS tracker, sampling once a second in a debug build, writes a CSV header,
 * sample rows and a Total Session row when the application quits.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
	public class FpsTrackerTests
	{
		[Fact]
		public void tracker_writes_csv_samples_and_the_session_row()
		{
			EngineDriver.reset();
			EngineDriver.IsDebugBuild = true;
			string path = Path.Combine(Application.persistentDataPath, "FpsTest.csv");
			File.Delete(path);
			FpsTracker tracker = FpsTracker.Instance;
			tracker.FPSTrackingEnabled = true;
			tracker.FPSSampleInterval = 1f;
			tracker.enable_fps_logging_to_file("FpsTest.csv");
			tracker.set_fps_logging_timestamp_delegate(() => 42f);

			EngineDriver.step_seconds(2.1f);
			EngineDriver.quit_application();

			string[] rows = File.ReadAllLines(path);
			Assert.Equal("Timestamp,FPS,MinFPS,AvgFPS,MaxFPS", rows[0]);
			// The timestamp column comes from the delegate, 42, not from a clock.
			Assert.Equal("42,30,30,30,30", rows[1]);
			Assert.Equal("Total Session,,30,30,30", rows[rows.Length - 1]);
		}
	}
}
