/*
 * Holds the shared setup and teardown for the social tests. SocialScene.load_game_scene resets the
 * engine and gives each load a new temporary data folder. It then resets the test services and
 * static event fields, goes online and builds the game scene; SocialTest.Dispose undoes this after
 * each test. The other helpers build scene pieces the social code reads, such as a current puzzle
 * group, A/B overrides and a readable error label, mostly by writing private fields through
 * TestScene and Loopback.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Game.Tests.Framework;
using Prime31;
using UnityEngine;

namespace Game.Tests.Social
{
	/// <summary>Leaves the device offline, no host map, and the data folder setting as it was for the tests that follow.</summary>
	public abstract class SocialTest : System.IDisposable
	{
		/// <summary>
		/// Read when the test object is constructed, before any load_game_scene sets its own
		/// folder.
		/// </summary>
		private readonly string m_old_data_path = System.Environment.GetEnvironmentVariable("PRITEZA_DATA_PATH");

		public void Dispose()
		{
			// The pending metrics list is emptied in place rather than replaced.
			EngineDriver.reset();
			((IList)typeof(Metrics).GetField("s_pending_events", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			SocialScene.set_online(false);
			// Puts back the level that MetricsJobTests changes through the A/B variable.
			Metrics.Instance.MetricsLevel = MetricsLevel.NORMAL;
			SocialScene.delete_data_path();
			System.Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", m_old_data_path);
			System.Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", TestRun.HOST_MAP);
		}
	}

	/// <summary>The game scene as the host builds it, the device online, and puzzle groups as their prefab data would give them.</summary>
	static class SocialScene
	{
		/// <summary>
		/// Null until the first reset; each reset deletes the previous folder and picks a new one.
		/// </summary>
		static string s_data_path = null;

		public static void reset()
		{
			EngineDriver.reset();
			delete_data_path();
			s_data_path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "social-" + System.Guid.NewGuid().ToString("N"));
			System.Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", s_data_path);
			GCFacebookManager.test_reset();
			TwitterAndroid.test_reset();
			LocalNotificationService.cancel_all();
			LocalNotificationService.test_open_from(null);
			// Nulling these static delegates drops handlers subscribed by an earlier scene before
			// the new scene subscribes its own.
			Loopback.set_static(typeof(PuzzleGroupManager), "s_puzzle_completed_event", null);
			Loopback.set_static(typeof(PuzzleGroupManager), "s_puzzle_group_completed_event", null);
			Loopback.set_static(typeof(ButtonMetricsCall), "on_button_pressed_event", null);
			set_online(true);
		}

		/// <summary>Forgets the campaign an earlier test left chosen, as the code does before a new walk.</summary>
		public static void clear_cross_promo()
		{
			typeof(CrossPromo).GetMethod("clear_incomplete_campaign_setup", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			Loopback.set_static(typeof(CrossPromo), "IsCrossPromotionReady", false);
		}

		public static void delete_data_path()
		{
			// The null check covers calls made before any folder exists, and the Exists check
			// makes repeated calls harmless.
			if (s_data_path != null && System.IO.Directory.Exists(s_data_path))
				System.IO.Directory.Delete(s_data_path, true);
		}

		public static void load_game_scene(System.Action scene_data = null)
		{
			reset();
			// The SaveSystem object is created before Program.load_game_scene builds the scene.
			GameObject save_system = new GameObject("SaveSystem");
			save_system.AddComponent<SaveSystem>();
			save_system.AddComponent<DontDestroyOnLoad>();
			Program.load_game_scene();
			// Runs after the scene is built but before the first step, so objects added here are
			// in place when the scene is first stepped.
			scene_data?.Invoke();
			EngineDriver.step();
		}

		public static void set_online(bool online)
		{
			Loopback.set_static(typeof(NetworkStateManager), "s_currently_connected", online);
		}

		/// <summary>Runs PuzzleMain's plugin start (late_init stops earlier while the screen prefabs are missing).</summary>
		public static void instantiate_plugins()
		{
			PuzzleMain main = (PuzzleMain)Object.FindObjectOfType(typeof(PuzzleMain));
			MethodInfo method = typeof(PuzzleMain).GetMethod("instantiate_plugins", BindingFlags.Instance | BindingFlags.NonPublic);
			// The method is a private coroutine; two seconds of stepping let it run.
			main.StartCoroutine((IEnumerator)method.Invoke(main, null));
			EngineDriver.step_seconds(2f);
		}

		public static PuzzleGroup add_current_group(string name, string artist, string solution)
		{
			// Builds a group holding one puzzle named after its solution. For "NEW SONG" the
			// unspaced solution is "NEWSONG" and the jumbled pool "NEWSONGXQ". Every group gets
			// identifier 4, and the new group becomes current as the last entry in the manager's
			// list.
			PuzzleGroup group = TestScene.make<PuzzleGroup>(name);
			Puzzle puzzle = TestScene.make<Puzzle>(solution, group.gameObject);
			TestScene.set(puzzle, "m_puzzle_data", new Puzzle.PuzzleData { solution = solution, artist_name = artist, facebook_image_filename = "song.jpg" });
			TestScene.set(puzzle, "m_original_solution_no_spaces", solution.Replace(" ", string.Empty));
			TestScene.set(puzzle, "m_solved_letter_indices", new BitArray(solution.Replace(" ", string.Empty).Length));
			TestScene.set(puzzle, "m_jumbled_solution", solution.Replace(" ", string.Empty) + "XQ");
			TestScene.set(puzzle, "m_original_jumbled_pool", solution.Replace(" ", string.Empty) + "XQ");
			TestScene.set(group, "m_puzzles", new[] { puzzle });
			TestScene.set(group, "m_puzzle_group_name", name);
			TestScene.set(group, "m_puzzle_group_identifier", 4);
			var groups = TestScene.get<List<PuzzleGroup>>(PuzzleGroupManager.Instance, "m_puzzle_groups");
			groups.Add(group);
			TestScene.set(PuzzleGroupManager.Instance, "m_current_puzzle_group_index", groups.Count - 1);
			return group;
		}

		/// <summary>An A/B value as the service would give it; null goes back to the service's value.</summary>
		public static void set_ab(ABVariableInt variable, int? value)
		{
			// With a value, the override is enabled and the value stored. With null, the override
			// is off and m_value goes back to DefaultValue.
			TestScene.set(variable, "<OverrideEnabled>k__BackingField", value.HasValue);
			TestScene.set(variable, "m_value", value ?? variable.DefaultValue);
		}

		public static T popup<T>(PopupBase.PopupType type) where T : PopupBase
		{
			// The cast throws InvalidCastException if the popup returned for that type is of
			// another class.
			return (T)PopupUIManager.Instance.get_popup(type);
		}

		public static UILabel error_label()
		{
			PopupError error = popup<PopupError>(PopupBase.PopupType.ErrorMessage);
			// A new label is made under the error popup and set as its m_error_label, so tests can
			// read the text the popup shows.
			UILabel label = TestScene.make<UILabel>("ErrorLabel", error.gameObject);
			TestScene.set(error, "m_error_label", label);
			return label;
		}
	}
}
