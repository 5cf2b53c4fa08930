/*
 * Tests the save system against real files in the test's data folder. Values of each kind,
 * including non-ASCII keys, must survive a save and a load in a fresh process. Saves alternate
 * between files A and B, and the newer one is loaded. A backup C written on quit covers a damaged
 * primary, and a changed state is autosaved after about a minute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.GameSave
{
	public class SaveSystemTests : GameTest
	{
		private static void open_save_system()
		{
			TestScene.make<SaveSystem>("SaveSystem");
		}

		[Fact]
		public void values_set_through_the_save_system_survive_a_save_and_a_fresh_load()
		{
			var date = new DateTime(2031, 2, 3, 4, 5, 6, DateTimeKind.Utc);
			open_save_system();
			SaveSystem.set_int("int", 42);
			SaveSystem.set_bool("bool", true);
			SaveSystem.set_float("float", 1.5f);
			SaveSystem.set_string("string", "Ada");
			SaveSystem.set_string("héros", "Zoë");
			SaveSystem.set_int("pièces", 7);
			SaveSystem.set_date("date", date);
			SaveSystem.set_bit_array("bits", new BitArray(new[] { true, false, true }));
			SaveSystem.set_int("gone", 1);
			SaveSystem.delete_key("gone");
			SaveSystem.save_game_state();
			// The save file must not hold the string value as plain ASCII text.
			Assert.DoesNotContain("Ada", Encoding.ASCII.GetString(File.ReadAllBytes(save_path("A"))));

			fresh_process();
			open_save_system();
			Assert.Equal(42, SaveSystem.get_int("int"));
			Assert.True(SaveSystem.get_bool("bool"));
			Assert.Equal(1.5f, SaveSystem.get_float("float", 0f));
			Assert.Equal("Ada", SaveSystem.get_string("string"));
			Assert.Equal("Zoë", SaveSystem.get_string("héros"));
			Assert.Equal(7, SaveSystem.get_int("pièces"));
			Assert.Equal(date, SaveSystem.get_date("date"));
			Assert.Equal(DateTimeKind.Utc, SaveSystem.get_date("date").Kind);
			Assert.Equal(new BitArray(new[] { true, false, true }), SaveSystem.get_bit_array("bits", 0));
			Assert.False(SaveSystem.has_key("gone"));

			SaveSystem.set_int("int", 43);
			// Saving under another name and then deleting it must remove every file starting with
			// that name and leave the default file A in place.
			SaveSystem.save_game_state("Other");
			SaveManager.delete_blocking(new PritezaSaveDataTarget("Other"));
			Assert.Empty(Directory.GetFiles(m_dir, "Other*"));
			Assert.True(File.Exists(save_path("A")));

			SaveSystem.delete_all_save_data();
			Assert.False(File.Exists(save_path("A")));
		}

		[Fact]
		public void saves_alternate_between_two_files_and_the_newer_one_is_loaded()
		{
			open_save_system();
			SaveSystem.set_int("value", 1);
			SaveSystem.save_game_state();
			SaveSystem.set_int("value", 2);
			SaveSystem.save_game_state();
			Assert.True(File.Exists(save_path("A")) && File.Exists(save_path("B")));

			fresh_process();
			open_save_system();
			Assert.Equal(2, SaveSystem.get_int("value"));
			SaveSystem.save_game_state();
			Assert.Equal(2u, PritezaSaveHelper.SaveFileCounter);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void a_damaged_primary_file_falls_back_to_the_backup_written_on_quit_and_a_damaged_body_to_a_new_state(bool truncated)
		{
			open_save_system();
			SaveSystem.set_int("value", 5);
			SaveSystem.save_game_state();
			// Quitting writes the backup file C that both damaged-file cases depend on.
			EngineDriver.quit_application();
			Assert.True(File.Exists(save_path("C")));

			byte[] primary = File.ReadAllBytes(save_path("A"));
			if (truncated)
			{
				// Ten zero bytes leave a primary too short to read, so the expected result is the
				// backup's value 5 with no SaveSystem error logged.
				File.WriteAllBytes(save_path("A"), new byte[10]);
			}
			else
			{
				// Flipping the last byte keeps the length, so the damage is in the body; the
				// expected result is a new state with value 0 and an error logged under the
				// SaveSystem: prefix.
				primary[primary.Length - 1] ^= 0xFF;
				File.WriteAllBytes(save_path("A"), primary);
			}
			fresh_process();
			var errors = new List<string>();
			Application.logMessageReceived += (message, trace, type) => { if (type == LogType.Error) errors.Add(message); };
			open_save_system();
			Assert.Equal(truncated ? 5 : 0, SaveSystem.get_int("value"));
			Assert.Equal(!truncated, errors.Exists(message => message.StartsWith("SaveSystem:")));
		}

		[Fact]
		public void a_changed_state_is_autosaved_after_a_minute_of_play()
		{
			open_save_system();
			SaveSystem.set_int("value", 3);
			// After 55 seconds of frames no file exists yet, and by 65 seconds one does, so the
			// autosave falls between the two.
			EngineDriver.step_seconds(55f);
			Assert.False(File.Exists(save_path("A")));
			EngineDriver.step_seconds(10f);
			Assert.True(File.Exists(save_path("A")));
		}
	}
}
