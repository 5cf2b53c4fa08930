/*
 * Rule tests for the game's UI. Each test runs on a scene that UIScene builds fresh and sets it up
 * with UIScene's helpers and reflection-based field setters. It then drives the game through
 * public calls, simulated clicks sent with SendMessage, and EngineDriver frame or time steps.
 * Finally it asserts on active objects, saved values and raised events. Navigation tests cover the
 * hardware back button, tips, popups and the exit screen; theme tests cover lock states,
 * announcements and restoring after a rebuild; the rest cover settings, tutorial sets, hints,
 * sounds and the HUD coin counter. Several tests undo the static state they change, either in a
 * finally block or at their end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Screens = GameUIManager.PanelScreenTypes;
using Tips = TutorialManager.TutorialTipCategories;

namespace Game.Tests.UI
{
	public class NavigationRuleTests : UIScene
	{
		[Fact]
		public void a_tip_the_back_button_may_close_is_closed_first_and_one_it_may_not_opens_the_exit_screen_with_its_effects_off()
		{
			main_screen();
			add<ExitScreen>(prefab("m_exit_screen"));
			// One ClearPuzzle tip whose set ignores completion status, so it can be shown again in
			// the second half of the test.
			tutorial_prefab((Tips.ClearPuzzle, 1, true));
			PopupTutorial shown = tutorial_tips()[0];
			GameObject fx = child(shown.gameObject, "Fx");
			// Gives the tip one particle system on a child named Fx, so the last assert can check
			// that its effects were switched off.
			TestScene.set(shown, "m_tutorial_fxs", new[] { fx.AddComponent<ParticleSystem>() });
			PopupUIManager.Instance.show_tutorial_popup(Tips.ClearPuzzle);
			// With the tip's default setting for the back button, back only closes the tip and no
			// exit screen opens.
			m_game_ui.hardware_button_pressed();
			Assert.False(TutorialManager.Instance.is_tutorial_showing());
			Assert.False(m_game_ui.is_a_sub_screen_showing());

			PopupUIManager.Instance.show_tutorial_popup(Tips.ClearPuzzle);
			Assert.True(shown.gameObject.activeInHierarchy);
			// Turns off dismissal by back on the same tip, so the next press must pass it by and
			// open the exit screen while the tip stays visible.
			TestScene.set(shown, "m_dismiss_on_hardware_button", false);
			m_game_ui.hardware_button_pressed();
			Assert.True(shown.gameObject.activeInHierarchy);
			Assert.True(m_game_ui.sub_screen_is_showing("ExitScreen"));
			// The effect object is read back through the tip's field; its own activeSelf must be
			// off even though the tip itself is still showing.
			Assert.False(TestScene.get<ParticleSystem[]>(shown, "m_tutorial_fxs")[0].gameObject.activeSelf);
		}

		[Fact]
		public void a_popup_the_back_button_may_not_close_stays_while_back_still_closes_the_sub_screen_and_the_panel_events_follow()
		{
			main_screen();
			// The exit sub screen is a GameUIPanel typed ExitSubScreen with an ExitScreen on the
			// same prefab, so opening and closing it raises sub screen change events.
			add<GameUIPanel>(prefab("m_exit_screen"), "m_screen_type", Screens.ExitSubScreen).gameObject.AddComponent<ExitScreen>();
			// An error popup that never times out (-1 seconds) and that the back button may not
			// close.
			add<PopupError>(prefab("m_error_message"), "m_popup_type", PopupBase.PopupType.ErrorMessage, "m_seconds_to_show", -1f, "m_dismiss_on_hardware_button", false);
			var changes = new List<string>();
			// Records each change as "core/sub", for example "MainScreen/ExitSubScreen".
			Action<Screens, Screens> on_change = (core, sub) => changes.Add(core + "/" + sub);
			GameUIManager.s_core_screen_and_sub_screen_when_sub_screen_changes_event += on_change;
			try
			{
				Assert.True(m_game_ui.toggle_exit_screen());
				m_game_ui.show_error_message("x");
				// Back skips the error popup and closes the sub screen, so exactly two changes are
				// recorded: the exit screen opening, then the return to None.
				m_game_ui.hardware_button_pressed();
				Assert.True(PopupUIManager.Instance.is_popup_active(PopupBase.PopupType.ErrorMessage));
				Assert.False(m_game_ui.is_a_sub_screen_showing());
				Assert.Equal(new[] { "MainScreen/ExitSubScreen", "MainScreen/None" }, changes);
			}
			finally
			{
				// Removed in finally because the event is static and would otherwise keep this
				// test's list subscribed in later tests.
				GameUIManager.s_core_screen_and_sub_screen_when_sub_screen_changes_event -= on_change;
			}
		}

		[Fact]
		public void the_return_button_leaves_the_puzzle_screen_for_the_main_screen_but_not_during_a_tip()
		{
			MainScreen main = main_screen();
			GameObject puzzle = new GameObject("PuzzleScreen");
			// Building the screen inactive lets its panel type be set before the panel's Awake or
			// OnEnable can run.
			puzzle.SetActive(false);
			add<GameUIPanel>(puzzle, "m_screen_type", Screens.PuzzleScreen);
			// Gives GameUIManager a solution UI manager with no power buttons, living on the
			// puzzle screen object.
			TestScene.set(m_game_ui, "m_solution_ui_manager", add<SolutionUIManager>(puzzle, "m_power_buttons", new UIPulsatingObject[0]));
			m_game_ui.register_display_object(puzzle, Screens.PuzzleScreen, false);
			tutorial_prefab((Tips.ClearPuzzle, 1, false));
			GameObject button = new GameObject("Return");
			button.AddComponent<BoxCollider>();
			// The return button has a collider and is clicked below by sending it OnClick.
			button.AddComponent<UISwitchToMainButton>();

			m_game_ui.switch_to_core_screen(Screens.PuzzleScreen);
			Assert.Equal(Screens.PuzzleScreen, m_game_ui.CurrentCoreScreen);
			PopupUIManager.Instance.show_tutorial_popup(Tips.ClearPuzzle);
			// While the tip is showing, the click is ignored and the puzzle screen stays active.
			button.SendMessage("OnClick");
			Assert.True(puzzle.activeSelf);
			tutorial_tips()[0].dismiss();
			button.SendMessage("OnClick");
			Assert.True(main.gameObject.activeSelf);
			Assert.False(puzzle.activeSelf);
			Assert.Equal(Screens.MainScreen, m_game_ui.CurrentCoreScreen);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void the_error_popup_is_ready_at_start_offline_or_five_seconds_later_online_and_carries_the_no_internet_message(bool online)
		{
			// Sets the private static connection flag directly; the last step of the test puts it
			// back to false.
			typeof(NetworkStateManager).GetField("s_currently_connected", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, online);
			// Drops the PopupUIManager the scene built, so a new one is created only after the
			// error prefab and PopupMessage exist.
			UnityEngine.Object.DestroyImmediate(GameObject.Find("PopupUIManager"));
			GameObject p = prefab("m_error_message");
			add<PopupError>(p, "m_popup_type", PopupBase.PopupType.ErrorMessage, "m_seconds_to_show", -1f, "m_error_label", child(p, "Label").AddComponent<UILabel>());
			p.AddComponent<PopupMessage>();
			// Cleared so that the assert below sees only what happens when the new manager starts.
			PopupMessage.instance = null;
			new GameObject("PopupUIManager").AddComponent<PopupUIManager>();
			// Right after the manager starts, instance is already set when offline and still null
			// when online.
			Assert.Equal(online, PopupMessage.instance == null);
			// Steps just past five seconds. FindObjectOfType skips inactive objects, so the null
			// result means no error popup is showing yet.
			EngineDriver.step_seconds(5.1f);
			PopupError error = (PopupError)UnityEngine.Object.FindObjectOfType(typeof(PopupError));
			Assert.True(error == null);

			// Works in both cases: the error popup is shown with ERROR_NO_INTERNET in its label.
			PopupMessage.instance.show_no_internet_message();
			error = (PopupError)PopupUIManager.Instance.get_popup(PopupBase.PopupType.ErrorMessage);
			Assert.True(error.gameObject.activeSelf);
			Assert.Equal(PopupError.ERROR_NO_INTERNET, TestScene.get<UILabel>(error, "m_error_label").text);
			typeof(NetworkStateManager).GetField("s_currently_connected", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
		}

		[Fact]
		public void a_popup_dismissed_and_destroyed_raises_its_dismiss_once()
		{
			PopupBase popup = new GameObject("Popup").AddComponent<PopupBase>();
			int dismissed = 0;
			popup.m_popup_dismiss_event += _ => dismissed++;
			popup.show();
			// After one frame the object is destroyed and compares equal to null under Unity's
			// overloaded ==, and the dismiss handler must have run exactly once.
			popup.dismiss_and_destroy();
			EngineDriver.step();
			Assert.Equal(1, dismissed);
			Assert.True(popup == null);
		}

		[Fact]
		public void the_exit_screens_dismiss_hides_it_without_quitting()
		{
			main_screen();
			add<ExitScreen>(prefab("m_exit_screen"));
			// With no popup or tip open, back opens the exit screen.
			m_game_ui.hardware_button_pressed();
			ExitScreen exit = (ExitScreen)UnityEngine.Object.FindObjectOfType(typeof(ExitScreen));
			// Sends dismiss the way a button would; the two frames that follow let the hide
			// finish.
			exit.SendMessage("dismiss");
			EngineDriver.step(2);
			Assert.False(exit.gameObject.activeSelf);
			Assert.False(EngineDriver.QuitRequested);
			// The exit screen can be opened again afterwards.
			Assert.True(m_game_ui.toggle_exit_screen());
		}
	}

	public class ThemeRuleTests : UIScene
	{
		[Fact]
		public void a_theme_is_locked_below_its_platinum_requirement_and_buyable_at_it_and_a_free_one_is_owned_at_once()
		{
			// Tuples are (name, price, platinum records needed): A is free and current, B costs
			// 300 and needs 2 records, and C is free but needs 1.
			List<Theme> list = themes(("A", 0, 0), ("B", 300, 2), ("C", 0, 1));
			Assert.Equal(Theme.State.Current, list[0].get_state());
			Assert.Equal(Theme.State.Locked, list[1].get_state());
			Assert.Equal(Theme.State.Locked, list[2].get_state());
			// With zero records nothing is available to buy.
			Assert.True(ThemeManager.is_theme_available() == false);

			// Reaching 2 records makes B buyable and unlocks C. Because C is free it is owned at
			// once, and its list index 2 is saved under THEME::2.
			PlayerResourceManager.Instance.change_platinum_record_amount(2, false, true);
			Assert.Equal(Theme.State.Buyable, list[1].get_state());
			Assert.True(ThemeManager.is_theme_available());
			Assert.Equal(Theme.State.Selectable, list[2].get_state());
			Assert.True(SaveSystem.get_bool("THEME::2"));
		}

		[Fact]
		public void a_theme_the_records_unlock_is_announced_once_after_the_platinum_completion_popup()
		{
			List<Theme> list = themes(("A", 0, 0), ("B", 300, 2));
			PopupTheme announcement = theme_popup();
			add<PopupPlatinumComplete>(prefab("m_platinum_start_and_congrats"), "m_popup_type", PopupBase.PopupType.PlatinumStartOrFinish);
			Assert.Equal(Theme.State.Current, list[0].get_state());
			PlayerResourceManager.Instance.change_platinum_record_amount(2, false, true);
			PopupBase platinum = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumStartOrFinish);
			// Sets the auto-property's backing field so the platinum popup counts as showing its
			// completion popup.
			TestScene.set(platinum, "<ShowingCompletionPopup>k__BackingField", true);

			platinum.show();
			// Dismissing it announces B: the message is formatted with B's name, the shop button
			// is visible, and bit 1 (B's index) is set in the saved shown array of size 2.
			platinum.dismiss();
			Assert.True(announcement.gameObject.activeSelf);
			Assert.Equal(string.Format(PopupTheme.THEME_UNLOCKED, "B"), TestScene.get<UILabel>(announcement, "m_message_label").text);
			Assert.True(TestScene.get<GameObject>(announcement, "m_shop_button").activeSelf);
			Assert.True(SaveSystem.get_bit_array("THEME::Shown", 2)[1]);

			// After the announcement is closed, a second completion does not announce B again.
			announcement.dismiss();
			platinum.show();
			platinum.dismiss();
			Assert.False(announcement.gameObject.activeSelf);
		}

		[Fact]
		public void the_theme_popup_is_on_the_popup_stack_so_back_closes_it_first()
		{
			main_screen();
			add<ExitScreen>(prefab("m_exit_screen"));
			List<Theme> list = themes(("A", 0, 0), ("B", 300, 2));
			PopupTheme popup = theme_popup();
			// show_theme_message puts the popup on PopupUIManager's stack, so is_any_active
			// reports it.
			m_game_ui.show_theme_message(PopupTheme.THEME_LOCKED, list[1], false);
			Assert.True(PopupUIManager.Instance.is_any_active());

			// Back closes only the theme popup, and the exit screen stays closed.
			m_game_ui.hardware_button_pressed();
			Assert.False(popup.gameObject.activeSelf);
			Assert.False(m_game_ui.is_a_sub_screen_showing());
		}

		[Fact]
		public void the_current_theme_is_restored_after_a_restart_and_buying_all_themes_owns_each()
		{
			// None of these themes needs records, so B can be bought straight away.
			themes(("A", 0, 0), ("B", 300, 0), ("C", 600, 0));
			ThemeManager.buy_theme(ThemeManager.get_theme(1));
			ThemeManager.set_current_theme_index(1);
			// Saved before build() recreates the scene over the same save file, as a restart
			// would.
			SaveSystem.save_game_state();

			build();
			// The themes are recreated too, and the restored current index must point at the new B
			// object.
			List<Theme> list = themes(("A", 0, 0), ("B", 300, 0), ("C", 600, 0));
			Assert.Same(list[1], ThemeManager.get_current_theme());
			// Owning B alone is not the buy-all purchase; buy_all_themes then owns C as well.
			Assert.False(ThemeManager.is_buy_themes_purchased());
			ThemeManager.buy_all_themes();
			Assert.Equal(Theme.State.Selectable, list[2].get_state());
			Assert.True(ThemeManager.are_all_themes_purchased());
		}
	}

	public class SettingsTutorialHintRuleTests : UIScene
	{
		[Fact]
		public void settings_keep_the_more_games_layout_off_amazon_and_the_facebook_button_follows_the_login()
		{
			GameObject p = prefab("m_settings_screen");
			GameObject label = child(p, "Facebook");
			// Wires in two toggles, both layouts and one Facebook label as fields, given as name
			// and value pairs.
			add<SettingsScreen>(p, "m_notification_toggle", child(p, "N").AddComponent<UIToggle>(), "m_auto_dl_toggle", child(p, "A").AddComponent<UIToggle>(),
				"m_default_layout", child(p, "Default"), "m_more_games_layout", child(p, "MoreGames"),
				"m_facebook_button_labels", new[] { label.AddComponent<UILabel>() });
			m_game_ui.open_settings();
			SettingsScreen screen = (SettingsScreen)UnityEngine.Object.FindObjectOfType(typeof(SettingsScreen));
			// After opening, the default layout has been destroyed (it equals null under Unity's
			// ==) and the more-games layout is kept.
			Assert.True(TestScene.get<GameObject>(screen, "m_default_layout") == null);
			Assert.True(TestScene.get<GameObject>(screen, "m_more_games_layout") != null);
			UILabel facebook = TestScene.get<UILabel[]>(screen, "m_facebook_button_labels")[0];
			Assert.Equal("Log In", facebook.text);

			// Login is made possible only for this test; finally logs out and turns it off again.
			GCFacebookManager.test_set_can_log_in(true);
			try
			{
				GCFacebookManager.Instance.login();
				// Disabling and re-enabling the screen makes it refresh the label, which must now
				// read Log Out.
				screen.gameObject.SetActive(false);
				screen.gameObject.SetActive(true);
				Assert.Equal("Log Out", facebook.text);
			}
			finally
			{
				GCFacebookManager.Instance.logout();
				GCFacebookManager.test_set_can_log_in(false);
			}
		}

		[Fact]
		public void the_first_launch_tips_start_with_the_tutorial_manager_and_a_set_that_ignores_completion_replays()
		{
			// An FTUE set that respects completion and a BuyMoreHints set that ignores it, each
			// with one tip.
			tutorial_prefab((Tips.FTUE, 1, false), (Tips.BuyMoreHints, 1, true));
			PopupTutorial[] tips = tutorial_tips();
			// The FTUE tip is already showing once the tutorial manager has been added.
			Assert.True(tips[0].gameObject.activeInHierarchy);
			tips[0].dismiss();
			Assert.False(TutorialManager.need_to_show_tutorial(Tips.FTUE));

			// In each of the two rounds the replayable set shows again, and afterwards it still
			// counts as needed.
			for (int round = 0; round < 2; round++)
			{
				Assert.True(PopupUIManager.Instance.show_tutorial_popup(Tips.BuyMoreHints));
				Assert.True(tips[1].gameObject.activeInHierarchy);
				tips[1].dismiss();
			}
			Assert.True(TutorialManager.need_to_show_tutorial(Tips.BuyMoreHints));
		}

		[Fact]
		public void a_hint_waits_for_enough_puzzles_pays_only_for_the_shop_and_its_shown_status_is_saved()
		{
			// Starts with 50 coins and the visit-shop hint as the next hint to show.
			HintManager manager = visit_shop_hint_next();
			// Three puzzle loads are not enough; after the fourth load the hint shows.
			puzzles_loaded(3);
			manager.update_manager();
			Assert.False(manager.is_hint_showing());

			puzzles_loaded(1);
			manager.update_manager();
			Assert.True(manager.is_hint_showing());
			GameObject settings = new GameObject("Settings");
			// Opening a settings panel leaves the hint up and the coins at 50.
			settings.SetActive(false);
			add<GameUIPanel>(settings, "m_screen_type", Screens.SettingsSubScreen);
			settings.SetActive(true);
			Assert.True(manager.is_hint_showing());
			Assert.Equal(50, PlayerResourceManager.Instance.CurrentCurrency);

			GameObject shop = new GameObject("Shop");
			// Opening a shop panel hides the hint and adds 50 coins, taking the balance from 50 to
			// 100.
			shop.SetActive(false);
			add<GameUIPanel>(shop, "m_screen_type", Screens.ShopSubScreen);
			shop.SetActive(true);
			Assert.False(manager.is_hint_showing());
			Assert.Equal(100, PlayerResourceManager.Instance.CurrentCurrency);
			// After saving, the VisitShop bit is set in the stored shown-status array.
			manager.save_instance_data();
			Assert.True(SaveSystem.get_bit_array("HintManager::m_hint_popup_shown_status", (int)PopupHint.HintType.SIZE)[(int)PopupHint.HintType.VisitShop]);
		}
	}

	public class SoundAndHudRuleTests : UIScene
	{
		/// <summary>
		/// Finds the NGUI Sound object that holds the AudioSource; it is null until a sound has
		/// played.
		/// </summary>
		private static AudioSource source()
		{
			return GameObject.Find("NGUI Sound")?.GetComponent<AudioSource>();
		}

		[Fact]
		public void sounds_are_dropped_while_suppressed_delayed_ones_play_after_their_delay_and_a_sequence_cycles()
		{
			// Two sound items under a SoundManager: a single clip for BUTTON_OPEN and the sequence
			// b, c for LETTER_SELECT. One step lets them start.
			GameObject sounds = new GameObject("SoundManager");
			AudioClip a = new AudioClip(), b = new AudioClip(), c = new AudioClip();
			add<NormalSoundItem>(child(sounds, "Open"), "m_sound_play_event", SoundItem.SoundEnum.BUTTON_OPEN, "m_sound_file", a);
			add<SequentialSoundItem>(child(sounds, "Letters"), "m_sound_play_event", SoundItem.SoundEnum.LETTER_SELECT, "m_sound_files", new[] { b, c });
			sounds.AddComponent<SoundManager>();
			EngineDriver.step();

			// Sounds start out suppressed, so this one is dropped and no source exists yet.
			SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_OPEN);
			Assert.Null(source());
			SoundManager.SuppressSounds = false;

			// With a 0.5 second delay there is still nothing at 0.3 seconds, and the clip has
			// played by 0.6 seconds.
			SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_OPEN, 0.5f);
			EngineDriver.step_seconds(0.3f);
			Assert.Null(source());
			EngineDriver.step_seconds(0.3f);
			Assert.Same(a, source().LastPlayedClip);

			var played = new List<AudioClip>();
			// Three letter sounds play b, c and then b again, as the sequence wraps around.
			for (int i = 0; i < 3; i++)
			{
				SoundManager.play_sound_static(SoundItem.SoundEnum.LETTER_SELECT);
				played.Add(source().LastPlayedClip);
			}
			Assert.Equal(new[] { b, c, b }, played);
		}

		[Fact]
		public void the_hud_counts_up_to_a_gain_over_frames_and_infinite_coins_show_sideways()
		{
			UILabel coins = new GameObject("Coins").AddComponent<UILabel>();
			HUDUIManager.Instance.register_hud_element(coins, HUDUIManager.HudElements.Currency);
			// The fresh save holds 500 coins, so gaining 100 must not jump the label to 600 in one
			// frame; it must reach 600 within 300 steps, and 600 is then saved.
			PlayerResourceManager.Instance.gain_currency(100, false, false, PlayerResourceManager.CurrencyGainSource.PuzzleSolved);
			EngineDriver.step();
			Assert.NotEqual("600", coins.text);
			Assert.True(EngineDriver.run_until(() => coins.text == "600", 300));
			Assert.Equal(600, SaveSystem.get_int("PM::currency_amount"));

			// With infinite coins the label shows an 8 turned 90 degrees about z.
			PlayerResourceManager.Instance.InfiniteCoinsEnabled = true;
			EngineDriver.step();
			Assert.Equal("8", coins.text);
			Assert.Equal(90f, coins.transform.localRotation.eulerAngles.z, 1);
		}
	}
}
