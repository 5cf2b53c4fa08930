/*
 * Serves as the base for start-up tests. Each instance gets its own temporary data folder, set as
 * PRITEZA_DATA_PATH, plus a reset of engine objects and static state. Dispose runs the A/B undo
 * actions, resets again, restores the old path and deletes the folder. fresh_process can also be
 * called mid-test to begin a second app start against the same folder, and launch steps the launch
 * scene until PuzzleMain exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game.Tests.Framework;
using UnityEngine;

namespace Game.Tests.Start
{
	/// <summary>
	/// A clean install in its own data folder; launch() starts the game as the host does.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		private readonly string m_old_data_path = Environment.GetEnvironmentVariable("PRITEZA_DATA_PATH");
		/// <summary>
		/// Unique per test instance, so tests never share save files.
		/// </summary>
		protected readonly string m_dir = Path.Combine(Path.GetTempPath(), "game_tests_" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Restore actions added by ab; Dispose runs them in the order they were added.
		/// </summary>
		private readonly List<Action> m_undo = new List<Action>();

		protected GameTest()
		{
			Directory.CreateDirectory(m_dir);
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", m_dir);
			fresh_process();
		}

		public void Dispose()
		{
			foreach (Action undo in m_undo)
			{
				undo();
			}
			fresh_process();
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", m_old_data_path);
			Directory.Delete(m_dir, true);
		}

		/// <summary>What a new start of the app begins with: no objects and the statics' first values.</summary>
		protected static void fresh_process()
		{
			EngineDriver.reset();
			Loopback.set_static(typeof(Loading), "LoadingSceneShown", false);
			Loopback.set_static(typeof(Loading), "s_timeout_called", false);
			Loopback.set_static(typeof(Loading), "s_call_finished", false);
			Loopback.set_static(typeof(ABTestManager), "s_on_downloads_finished", null);
			Loopback.set_static(typeof(Singleton<ABTestManager>), "s_instance", null);
			Loopback.set_static(typeof(NetworkTime), "s_is_initialized", false);
			// Re-runs NetworkStateManager's static constructor, putting its static fields back to
			// their initial values.
			typeof(NetworkStateManager).TypeInitializer.Invoke(null, null);
			Loopback.set_static(typeof(NetworkStateManager), "on_date_set_event", null);
			Loopback.set_static(typeof(NetworkTime), "on_date_query_success_event", null);
			Loopback.set_static(typeof(NetworkTime), "on_date_query_fail_event", null);
			foreach (string sdk_event in new[] { "Started", "VariablesChanged", "VariablesChangedAndNoDownloadsPending" })
			{
				Loopback.set_static(typeof(LeanplumSDK.Leanplum), sdk_event, null);
			}
			Loopback.set_static(typeof(Metrics), "s_advertiser_id", null);
			// These are fresh collections rather than cleared ones, so a list fetched before this
			// call is no longer the one Metrics uses.
			Loopback.set_static(typeof(Metrics), "s_pending_events", new List<Dictionary<string, object>>());
			Loopback.set_static(typeof(Metrics), "s_global_event_data", new Dictionary<string, string>());
			Loopback.set_static(typeof(Metrics), "s_on_initialized", null);
			// The next launch starts from the primary save file with counter 0.
			PritezaSaveHelper.CurrentAppendixType = PritezaSaveHelper.SaveFileAppendixType.Primary;
			PritezaSaveHelper.SaveFileCounter = 0;
		}

		/// <summary>The A/B server's answer for a variable, for this test only.</summary>
		protected void ab<T>(ABVariable<T> variable, T value)
		{
			// The override is turned on next. The undo turns it off and sets the dirty flag
			// instead of restoring the earlier value.
			TestScene.set(variable, "m_value", value);
			typeof(ABVariable<T>).GetProperty("OverrideEnabled").SetValue(variable, true);
			m_undo.Add(() =>
			{
				typeof(ABVariable<T>).GetProperty("OverrideEnabled").SetValue(variable, false);
				TestScene.set(variable, "m_value_is_dirty", true);
			});
		}

		/// <summary>The host's start until PuzzleMain has loaded its data and run late_init.</summary>
		protected static PuzzleMain launch()
		{
			Program.create_launch_scene();
			PuzzleMain main = null;
			// Steps until PuzzleMain exists, with 100 as the limit passed to run_until, then 5
			// more steps. main stays null if PuzzleMain never appears.
			EngineDriver.run_until(() => (main = (PuzzleMain)UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain))) != null, 100);
			EngineDriver.step(5);
			return main;
		}

		protected string save_path(string appendix)
		{
			// For example, "A" gives PritezaSave_A.sav inside this test's folder.
			return Path.Combine(m_dir, "PritezaSave_" + appendix + ".sav");
		}
	}
}
