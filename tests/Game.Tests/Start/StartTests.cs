/*
 * Launches the game as the host does and checks three parts of start-up. The loading scene must
 * open the game scene exactly once, whether the A/B downloads finish or the timeout fires. The run
 * count and the wallet must carry over across a quit and fresh_process. A save file in the older
 * format, written by legacy_save, must be loaded and migrated.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Game.Tests.Framework;
using UnityEngine;
using Xunit;

namespace Game.Tests.Start
{
	public class StartTests : GameTest
	{
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void loading_loads_the_game_scene_once_when_downloads_finish_or_after_the_timeout(bool downloads_answer)
		{
			// Without an answer, a bare ABTestManager flagged Initialized is installed as the
			// singleton before the launch scene is built.
			if (!downloads_answer)
			{
				var silent = new ABTestManager();
				typeof(ABTestManager).GetProperty("Initialized").SetValue(silent, true);
				Loopback.set_static(typeof(Singleton<ABTestManager>), "s_instance", silent);
			}
			Program.create_launch_scene();
			int loads = 0;
			EngineDriver.register_scene("PritezaScene", () => loads++);
			var loading = UnityEngine.Object.FindObjectOfType(typeof(Loading));
			// A timeout value of 1 keeps the timeout case short.
			TestScene.set(loading, "m_var_loaded_timeout", 1);

			EngineDriver.step(10);
			// After ten steps, the game scene has loaded only when the downloads answered.
			Assert.Equal(downloads_answer ? 1 : 0, loads);
			Stopwatch wall = Stopwatch.StartNew();
			// Steps are interleaved with sleeps for up to five seconds of real time. The check
			// after the loop requires more than half a second to have passed in the timeout case.
			while (loads == 0 && wall.Elapsed.TotalSeconds < 5)
			{
				EngineDriver.step();
				Thread.Sleep(20);
			}
			Assert.True(downloads_answer || wall.Elapsed.TotalSeconds > 0.5);
			// A second Loading component, stepped 60 times, must not load the game scene again.
			new GameObject("Loading").AddComponent<Loading>();
			EngineDriver.step(60);
			Assert.Equal(1, loads);
			Assert.Equal(!downloads_answer, TestScene.get<bool>(loading, "s_timeout_called"));
		}

		[Fact]
		public void launch_runs_puzzle_main_start_counting_the_run_and_loading_the_wallet_and_a_second_launch_counts_on()
		{
			launch();
			// The first launch reports 0 earlier runs while saving 1; the relaunch reports 1 and
			// saves 2.
			Assert.Equal(0, PuzzleMain.NumberOfRuns);
			Assert.Equal(1, SaveSystem.get_int(PuzzleMain.SAVE_STRING_NUMBER_OF_RUNS));
			Assert.Equal(1, SaveSystem.get_int("PuzzleMain::SavedGameVersionNumber"));
			PlayerResourceManager wallet = MonoBehaviourSingleton<PlayerResourceManager>.Instance;
			Assert.Equal(ABVariables.STARTING_COINS.Value, wallet.CurrentCurrency);
			Assert.Equal(ABVariables.STARTING_HINTS.Value, wallet.CurrentHints);
			wallet.gain_currency(7, false, true, PlayerResourceManager.CurrencyGainSource.Debug);
			// The quit comes before fresh_process, and the second launch must still see the 7
			// extra coins.
			EngineDriver.quit_application();

			fresh_process();
			launch();
			Assert.Equal(1, PuzzleMain.NumberOfRuns);
			Assert.Equal(2, SaveSystem.get_int(PuzzleMain.SAVE_STRING_NUMBER_OF_RUNS));
			Assert.Equal(ABVariables.STARTING_COINS.Value + 7, MonoBehaviourSingleton<PlayerResourceManager>.Instance.CurrentCurrency);
		}

		/// <summary>An older version's file: 17-byte header (encrypted flag, counter), then int, float and string tables RC4'd with an empty key.</summary>
		private static byte[] legacy_save(uint counter, Dictionary<string, int> ints, Dictionary<string, string> strings)
		{
			var chunk = new MemoryStream();
			var writer = new BinaryWriter(chunk);
			// Writes length-prefixed ASCII text: an int holding the character count, then the
			// bytes.
			Action<string> text = t => { writer.Write(t.Length); writer.Write(Encoding.ASCII.GetBytes(t)); };
			writer.Write(ints.Count);
			// Values are written before keys, both in the dictionary's enumeration order, so the
			// n-th key pairs with the n-th value.
			foreach (int value in ints.Values) writer.Write(value);
			foreach (string key in ints.Keys) text(key);
			// A count of 0 for the float table.
			writer.Write(0);
			writer.Write(strings.Count);
			foreach (string value in strings.Values) text(value);
			foreach (string key in strings.Keys) text(key);
			byte[] data = chunk.ToArray();
			// Encrypts the table bytes in place; the assert requires the call to report success.
			Assert.True(CryptoUtilities.gc_rc4_byte_encrypt(data, string.Empty));

			var file = new MemoryStream();
			var header = new BinaryWriter(file);
			// One byte and then four uints make the 17-byte header, with the counter written last.
			header.Write((byte)2);
			header.Write(16u);
			header.Write(0u);
			header.Write(1u);
			header.Write(counter);
			header.Write(data);
			return file.ToArray();
		}

		[Fact]
		public void a_legacy_save_of_an_older_version_is_loaded_and_its_version_keys_are_migrated()
		{
			// File A holds counter 6, 4 runs, 77 coins and the bundle version string "0.1".
			File.WriteAllBytes(save_path("A"), legacy_save(6,
				new Dictionary<string, int> { { PuzzleMain.SAVE_STRING_NUMBER_OF_RUNS, 4 }, { "PM::currency_amount", 77 } },
				new Dictionary<string, string> { { "PuzzleMain::SavedBundleVersion", "0.1" } }));

			launch();
			Assert.Equal(4, PuzzleMain.NumberOfRuns);
			Assert.Equal(77, MonoBehaviourSingleton<PlayerResourceManager>.Instance.CurrentCurrency);
			Assert.Equal(1, SaveSystem.get_int("PuzzleMain::SavedGameVersionNumber"));
			// The old bundle version is replaced by the current app version, and the game version
			// number is set to 1.
			Assert.Equal(AppInfo.Instance.Version.ToString(), SaveSystem.get_string("PuzzleMain::SavedBundleVersion"));
			// The counter ends one above the file's 6.
			Assert.Equal(7u, PritezaSaveHelper.SaveFileCounter);
		}
	}
}
