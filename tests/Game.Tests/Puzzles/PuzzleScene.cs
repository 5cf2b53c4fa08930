/*
 * Builds the game's own scene for tests. It points the save folder at a temp directory, clears
 * static state left by earlier scenes, and registers the game scene with group prefabs, a puzzle
 * screen and popups, wired by field name in place of engine data. Tests call open, which runs
 * start and then switches to a group. They play through tap, solve, pool, showing and add_powers.
 * PuzzleTest's Dispose calls stop, which resets the engine and deletes the folder. The temp path
 * is picked once per process, so every scene in a run shares one folder name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Game.Tests.Framework;
using UnityEngine;

namespace Game.Tests.Puzzles
{
	/// <summary>
	/// The game scene as the program builds it, with what the engine data would add: a small group of puzzles
	/// (answers and blank pictures) as the prefab Resources.Load hands over, and a puzzle screen.
	/// </summary>
	static class PuzzleScene
	{
		/// <summary>
		/// The PRITEZA_DATA_PATH value from before the tests, which stop puts back.
		/// </summary>
		static readonly string s_old_data_path = Environment.GetEnvironmentVariable("PRITEZA_DATA_PATH");
		/// <summary>
		/// A uniquely named temp folder for save data, fixed for the whole process.
		/// </summary>
		static readonly string s_data_path = Path.Combine(Path.GetTempPath(), "priteza-puzzles-" + Guid.NewGuid().ToString("N"));

		public static readonly List<string> Log = new List<string>();

		/// <summary>
		/// Registers a group prefab under the load path, with one Puzzle per slot. Puzzle i's
		/// answer is the prefix plus the i-th capital letter, so CAT gives CATA, CATB and so on.
		/// Every picture is a 1x1 texture.
		/// </summary>
		public static GameObject make_group_prefab(string path, string answer_prefix)
		{
			GameObject group = new GameObject(path);
			EngineDriver.register_resource(path, group);
			for (int i = 0; i < PuzzleGroup.NUM_PUZZLES_IN_GROUP; i++)
			{
				Puzzle puzzle = TestScene.make<Puzzle>("Puzzle" + i.ToString("D2"), group);
				Puzzle.PuzzleData data = new Puzzle.PuzzleData();
				data.solution = answer_prefix + (char)('A' + i);
				for (int p = 0; p < Puzzle.NUM_PICTURES_PER_PUZZLE; p++)
					data.picture_references[p] = new Texture2D(1, 1);
				puzzle.set_puzzle_data(data);
			}
			return group;
		}

		/// <summary>
		/// Makes count components, named name0, name1 and so on, under parent.
		/// </summary>
		static T[] many<T>(GameObject parent, string name, int count) where T : Component
		{
			T[] items = new T[count];
			for (int i = 0; i < count; i++)
				items[i] = TestScene.make<T>(name + i, parent);
			return items;
		}

		/// <summary>
		/// An empty object registered as a resource under the given path.
		/// </summary>
		static GameObject prefab(string path)
		{
			GameObject go = new GameObject(path);
			EngineDriver.register_resource(path, go);
			return go;
		}

		/// <summary>The puzzle screen prefab: letter buttons and sockets, anchors, four pictures, platinum buttons.</summary>
		public static GameObject make_puzzle_screen()
		{
			// The letter button prefab gets all five labels, with m_label set to the jumbled one.
			// Its incorrect effect is a particle system that also carries a Renderer.
			GameObject button_prefab = prefab("Test/LetterButton");
			UILetterButton button = button_prefab.AddComponent<UILetterButton>();
			foreach (string label in new[] { "m_incorrect_label", "m_jumbled_label", "m_solution_label", "m_solved_label", "m_special_label" })
				TestScene.set(button, label, TestScene.make<UILabel>(label, button_prefab));
			TestScene.set(button, "m_label", TestScene.get<UILabel>(button, "m_jumbled_label"));
			ParticleSystem incorrect_fx = TestScene.make<ParticleSystem>("incorrect_fx", button_prefab);
			incorrect_fx.gameObject.AddComponent<Renderer>();
			TestScene.set(button, "m_solution_letter_incorrect_fx", incorrect_fx);
			GameObject socket_prefab = prefab("Test/LetterSocket");
			UILetterSocket socket = socket_prefab.AddComponent<UILetterSocket>();
			TestScene.set(socket, "m_socket_fill", TestScene.make<UISprite>("fill", socket_prefab));
			TestScene.set(socket, "m_socket_bg", TestScene.make<UISprite>("bg", socket_prefab));

			GameObject screen = prefab("Test/PuzzleScreen");
			SolutionUIManager solution = screen.AddComponent<SolutionUIManager>();
			PuzzleUIManager puzzle_ui = screen.AddComponent<PuzzleUIManager>();
			TestScene.set(solution, "m_coin_counter", TestScene.make<UILabel>("coins", screen));
			TestScene.set(solution, "m_puzzle_counter", TestScene.make<UILabel>("puzzles", screen));
			TestScene.set(solution, "m_scrambled_ui_grid", TestScene.make<UIGrid>("grid", screen));
			TestScene.set(solution, "m_jumbled_letter_area", TestScene.make<JumbledLetterArea>("jumbled", screen));
			foreach (string area in new[] { "m_unused_letter_pool_area", "m_solution_letter_area", "m_center_power_button_layouts" })
				TestScene.set(solution, area, TestScene.make<Transform>(area, screen).gameObject);
			TestScene.set(solution, "m_letter_button_prefab", button);
			TestScene.set(solution, "m_letter_socket_prefab", socket);
			UIAnchor[] anchors = many<UIAnchor>(screen, "anchor", 3);
			TestScene.set(solution, "m_bottom_anchor", anchors[0]);
			TestScene.set(solution, "m_bottom_left_anchor", anchors[1]);
			TestScene.set(solution, "m_top_right_anchor", anchors[2]);
			// The solution area's corners sit 300 units either side of centre, which makes the
			// area 600 wide.
			Transform top_right = TestScene.make<Transform>("top_right", screen);
			top_right.localPosition = new Vector3(300f, 0f, 0f);
			TestScene.set(solution, "m_solution_area_top_right", top_right);
			Transform bottom_left = TestScene.make<Transform>("bottom_left", screen);
			bottom_left.localPosition = new Vector3(-300f, 0f, 0f);
			TestScene.set(solution, "m_solution_area_bottom_left", bottom_left);

			TestScene.set(puzzle_ui, "m_display_root", TestScene.make<Transform>("display", screen).gameObject);
			TestScene.set(puzzle_ui, "m_texture_array", many<UITexture>(screen, "picture", Puzzle.NUM_PICTURES_PER_PUZZLE));
			TestScene.set(puzzle_ui, "m_texture_pivots", many<UIActionButton>(screen, "pivot", Puzzle.NUM_PICTURES_PER_PUZZLE));
			// Three platinum buy buttons.
			TestScene.set(puzzle_ui, "m_platinum_buy_buttons", many<UIPlatinumButton>(screen, "platinum", 3));
			TestScene.set(puzzle_ui, "m_platinum_stars_parent", TestScene.make<Transform>("stars", screen).gameObject);
			TestScene.set(puzzle_ui, "m_platinum_records_parent", TestScene.make<Transform>("records", screen).gameObject);
			return screen;
		}

		static T popup<T>(UIPrefabReferences references, string field, PopupBase.PopupType type) where T : PopupBase
		{
			GameObject go = prefab("Test/" + field);
			T popup = go.AddComponent<T>();
			TestScene.set(popup, "m_popup_type", type);
			TestScene.set(references, field, go);
			return popup;
		}

		/// <summary>
		/// With keep_data, only the engine is reset and the save folder stays for a restart test.
		/// Otherwise stop wipes the folder first.
		/// </summary>
		public static void start(Action before_scene = null, bool keep_data = false)
		{
			if (keep_data)
				EngineDriver.reset();
			else
				stop();
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", s_data_path);
			Log.Clear();
			// PuzzleGroupManager's static counters are set to zero, and every private static
			// delegate field of the listed types is set to null. This keeps counts and handlers
			// from an earlier scene out of this one.
			foreach (string counter in new[] { "s_num_completed_puzzles", "s_num_completed_groups", "s_num_unlocked_groups", "s_num_completed_special_pack_groups" })
				Loopback.set_static(typeof(PuzzleGroupManager), counter, 0);
			foreach (Type type in new[] { typeof(SolutionUIManager), typeof(PuzzleUIManager), typeof(PuzzleGroupManager), typeof(PuzzleGroup), typeof(Puzzle), typeof(PowerBase), typeof(PopupUIManager), typeof(GameUIManager) })
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
					if (typeof(Delegate).IsAssignableFrom(field.FieldType))
						field.SetValue(null, null);
			// Messages other than plain Log, such as warnings and errors, are collected in Log
			// together with their stack trace.
			Application.logMessageReceived += (message, trace, type) => { if (type != LogType.Log) Log.Add(type + ": " + message + " " + trace); };
			// The loading scene is flagged as already shown before the launch scene is made. stop
			// clears this flag.
			Loopback.set_static(typeof(Loading), "LoadingSceneShown", true);
			Program.create_launch_scene();
			// The game scene is registered as a builder that runs when the scene loads. The
			// before_scene action runs first, so save values seeded there are in place before the
			// game scene is loaded. After that, the prefab references are filled in.
			EngineDriver.register_scene("PritezaScene", () =>
			{
				if (before_scene != null)
					before_scene();
				Program.load_game_scene();
				TestScene.set(GameUIManager.Instance, "m_screens_root", new GameObject("Screens"));
				UIPrefabReferences references = GameObject.Find("GameUIManager").GetComponent<UIPrefabReferences>();
				TestScene.set(references, "m_puzzle_screen", make_puzzle_screen());
				popup<PopupLockedGroup>(references, "m_locked_group_video_no_timers", PopupBase.PopupType.LockedGroupVideoNoTimers);
				popup<PopupOutOfPuzzles>(references, "m_out_of_puzzles", PopupBase.PopupType.OutOfPuzzles);
				popup<PopupSuccess>(references, "m_success_popup", PopupBase.PopupType.Success);
				// The try-again popup also needs a scale tween.
				PopupTween try_again = popup<PopupTween>(references, "m_try_again", PopupBase.PopupType.TryAgain);
				TestScene.set(try_again, "m_tween_popup", try_again.gameObject.AddComponent<TweenScale>());
				// The platinum popup gets a group label, a retry object, and start, complete and
				// retry layouts, each with its own records and stars parents.
				PopupPlatinumComplete platinum = popup<PopupPlatinumComplete>(references, "m_platinum_start_and_congrats", PopupBase.PopupType.PlatinumStartOrFinish);
				TestScene.set(platinum, "m_group_label", TestScene.make<UILabel>("group", platinum.gameObject));
				TestScene.set(platinum, "m_retry_purchase_popup", TestScene.make<Transform>("retry", platinum.gameObject).gameObject);
				foreach (string layout_field in new[] { "m_group_start_layout", "m_group_complete_layout", "m_group_retry_layout" })
				{
					PopupPlatinumCompleteSubLayout layout = TestScene.make<PopupPlatinumCompleteSubLayout>(layout_field, platinum.gameObject);
					TestScene.set(layout, "m_records_parent", TestScene.make<Transform>("records", layout.gameObject).gameObject);
					TestScene.set(layout, "m_stars_parent", TestScene.make<Transform>("stars", layout.gameObject).gameObject);
					TestScene.set(platinum, layout_field, layout);
				}
				popup<PopupPlatinumSuccess>(references, "m_platinum_success", PopupBase.PopupType.PlatinumSuccess);
				popup<PopupPurchaseSpecialPuzzlePack>(references, "m_purchase_special_puzzle_pack", PopupBase.PopupType.PurchaseSpecialPuzzlePack);
			});
			UnityEngine.SceneManagement.SceneManager.LoadScene("PritezaScene");
			// Ten frames let the scene load and start.
			EngineDriver.step(10);
		}

		/// <summary>Starts the game with groups 1 and 2 and premium pack 1 registered, and opens a group as its button on the main screen does.</summary>
		public static PuzzleGroupManager open(int group, Action before_scene = null, bool keep_data = false)
		{
			start(() =>
			{
				make_group_prefab("PuzzlePrefabs/Puzzles01", "CAT");
				make_group_prefab("PuzzlePrefabs/Puzzles02", "DOG");
				make_group_prefab("PuzzlePrefabs/Premium/Premium01", "EEL");
				if (before_scene != null)
					before_scene();
			}, keep_data);
			// The puzzle screen is made current and then the group is chosen, as the main-screen
			// button would do.
			GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);
			PuzzleGroupManager.Instance.switch_to_puzzle_group(group);
			EngineDriver.step(10);
			return PuzzleGroupManager.Instance;
		}

		/// <summary>PowerManager's power scripts as the scene sets them, each at the given coin cost; the manager is then found and set up again.</summary>
		public static PowerManager add_powers(int cost)
		{
			// Adds one script for each of six power kinds under the existing PowerManager object,
			// all at the given cost. The singleton is then cleared, so Instance finds the manager
			// again with the new list.
			GameObject root = GameObject.Find("PowerManager");
			PowerBase[] powers = { TestScene.make<PowerRemoveLetter>("RemoveLetter", root), TestScene.make<PowerSolveLetter>("SolveLetter", root),
				TestScene.make<PowerShuffle>("Shuffle", root), TestScene.make<PowerClear>("Clear", root), TestScene.make<PowerSolvePuzzle>("SolvePuzzle", root),
				TestScene.make<PowerUnlockPlatinumPicture>("UnlockPlatinumPicture", root) };
			foreach (PowerBase power in powers)
				TestScene.set(power, "m_currency_cost", cost);
			TestScene.set(root.GetComponent<PowerManager>(), "m_power_scripts", powers);
			Loopback.set_static(typeof(PowerManager), "s_instance", null);
			return PowerManager.Instance;
		}

		public static string pool()
		{
			// The current puzzle's jumbled letters, as a string.
			return PuzzleGroupManager.Instance.CurrentPuzzle.PuzzleJumbledSolution;
		}

		/// <summary>Ends the scene and gives back the data folder setting and the launch scene's once-per-session flag.</summary>
		public static void stop()
		{
			// Resets the engine, then empties Metrics' private static list of pending events, so
			// events do not pass into the next test.
			EngineDriver.reset();
			((IList)typeof(Metrics).GetField("s_pending_events", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
			Loopback.set_static(typeof(Loading), "LoadingSceneShown", false);
			// The folder is deleted, with everything in it, only when it exists.
			if (Directory.Exists(s_data_path))
				Directory.Delete(s_data_path, true);
			Environment.SetEnvironmentVariable("PRITEZA_DATA_PATH", s_old_data_path);
		}

		/// <summary>Solves the current puzzle with its answer and dismisses the success popup.</summary>
		public static void solve(int puzzles = 1)
		{
			// Each round taps the current answer, closes the success popup, and steps five frames
			// so the next puzzle can load.
			for (int i = 0; i < puzzles; i++)
			{
				tap(SolutionUIManager.Instance.SolutionNoSpaces);
				PopupUIManager.Instance.dismiss_top_popup();
				EngineDriver.step(5);
			}
		}

		/// <summary>Taps the letter buttons that spell the word, in order.</summary>
		public static void tap(string word)
		{
			foreach (char c in word)
			{
				// Each letter takes the first active button with that character that is still
				// jumbled, so a repeated letter uses a different button each time. One frame is
				// stepped after every tap.
				UILetterButton button = SolutionUIManager.Instance.UILetterButtonPool.Find(b => b.CharacterOnButton == c && b.CurrentState == UILetterButton.State.Jumbled && b.gameObject.activeInHierarchy);
				button.SendMessage("OnClick");
				EngineDriver.step();
			}
		}

		public static bool showing(PopupBase.PopupType type)
		{
			return PopupUIManager.Instance.is_popup_active(type);
		}
	}

	/// <summary>
	/// Base class for the puzzle tests. xUnit disposes each test's class instance when the test
	/// ends, so every test finishes with stop.
	/// </summary>
	public abstract class PuzzleTest : IDisposable
	{
		public void Dispose()
		{
			PuzzleScene.stop();
		}
	}
}
