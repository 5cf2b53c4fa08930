/*
 * xUnit scenarios that build small UI scenes with helpers inherited from UIScene, drive them
 * through EngineDriver.step, hardware_button_pressed and SendMessage, and check the results on
 * game objects, labels and SaveSystem keys. Several tests save state, call build() and rebuild the
 * same prefabs to check what is read back. The managers are reached through their Instance
 * singletons, which the scenes share within a test.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Screens = GameUIManager.PanelScreenTypes;

namespace Game.Tests.UI
{
	public class UIJobTests : UIScene
	{
		/// <summary>
		/// Builds the settings screen with a notifications toggle and an auto-download toggle, each
		/// wired to the screen by method name, and returns the screen component.
		/// </summary>
		private SettingsScreen settings_prefab()
		{
			GameObject p = prefab("m_settings_screen");
			GameObject notifications = child(p, "Notifications");
			GameObject auto_dl = child(p, "AutoDL");
			add<GameUIPanel>(p, "m_screen_type", Screens.SettingsSubScreen);
			SettingsScreen settings = add<SettingsScreen>(p,
				"m_notification_toggle", notifications.AddComponent<UIToggle>(),
				"m_auto_dl_toggle", auto_dl.AddComponent<UIToggle>(),
				"m_default_layout", child(p, "Default"), "m_more_games_layout", child(p, "MoreGames"),
				"m_version_number_labels", new[] { child(p, "Version").AddComponent<UILabel>() });
			// The onChange lists call the screen's methods by name, so a later change to a
			// toggle's value reaches the screen as a tap would.
			notifications.GetComponent<UIToggle>().onChange.Add(new EventDelegate(settings, "toggle_notifications"));
			auto_dl.GetComponent<UIToggle>().onChange.Add(new EventDelegate(settings, "toggle_auto_dl_enabled"));
			return settings;
		}

		[Fact]
		public void back_closes_the_top_popup_then_the_sub_screen_then_opens_the_exit_screen_whose_confirm_quits()
		{
			MainScreen main = main_screen();
			settings_prefab();
			add<PopupError>(prefab("m_error_message"), "m_popup_type", PopupBase.PopupType.ErrorMessage, "m_seconds_to_show", -1f);
			add<ExitScreen>(prefab("m_exit_screen"));
			// One engine step lets the freshly added components initialize before the UI is
			// driven.
			EngineDriver.step();

			m_game_ui.open_settings();
			m_game_ui.show_error_message(PopupError.ERROR_NO_INTERNET);
			PopupBase error = PopupUIManager.Instance.get_popup(PopupBase.PopupType.ErrorMessage);
			Assert.True(error.gameObject.activeSelf);

			// Back presses unwind in layers: the first closes the error popup but leaves the
			// settings sub screen showing.
			m_game_ui.hardware_button_pressed();
			Assert.False(error.gameObject.activeSelf);
			Assert.True(m_game_ui.sub_screen_is_showing("SettingsScreen"));

			m_game_ui.hardware_button_pressed();
			Assert.False(m_game_ui.is_a_sub_screen_showing());
			Assert.True(main.gameObject.activeInHierarchy);
			Assert.Equal(Screens.MainScreen, m_game_ui.CurrentCoreScreen);

			// With no sub screen left and the main screen current, back opens the exit screen; its
			// quit is checked only after stepping the engine.
			m_game_ui.hardware_button_pressed();
			ExitScreen exit = (ExitScreen)UnityEngine.Object.FindObjectOfType(typeof(ExitScreen));
			Assert.True(exit.gameObject.activeInHierarchy);
			exit.SendMessage("quit");
			EngineDriver.step(2);
			Assert.True(EngineDriver.QuitRequested);
		}

		[Fact]
		public void the_theme_shop_opens_and_a_theme_bought_with_coins_is_selected_and_saved_and_one_the_wallet_cannot_pay_stays_locked_and_back_closes_it()
		{
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			// Prices are 0, exactly the balance and one over it; with a balance of 500, Night
			// costs 500 and empties the wallet while Gold costs 501 and cannot be paid.
			List<Theme> list = themes(("Classic", 0, 0), ("Night", coins, 0), ("Gold", coins + 1, 0));
			UILabel title = child(m_game_ui.gameObject, "Title").AddComponent<UILabel>();
			// The widget's colors line up with theme indices, so selecting Night (index 1) turns
			// the title red, as asserted below.
			add<ThemeWidget>(title.gameObject, "m_theme_colors", new List<Color> { Color.white, Color.red, Color.blue });
			GameObject screen_go = new GameObject("ThemeScreen");
			var buttons = new UIThemeButton[3];
			for (int i = 0; i < 3; i++)
			{
				GameObject b = child(screen_go, "Theme" + i);
				b.AddComponent<BoxCollider>();
				child(b, "Label").AddComponent<UILabel>();
				buttons[i] = b.AddComponent<UIThemeButton>();
			}
			// Unity delays Awake on a component added to an inactive object until the object is
			// first activated, so the theme screen stays closed until the shop opens it.
			screen_go.SetActive(false);
			TestScene.set(m_game_ui, "m_theme_screen", screen_go.AddComponent<ThemeScreen>());
			add<ShopScreen>(prefab("m_shop_screen"), "m_purchase_ux", TestScene.make<PurchaseUX>("PurchaseUX"));
			PopupTheme popup = theme_popup();
			EngineDriver.step();
			m_game_ui.open_shop(ShopScreen.ShopPage.ThemeShopScreen);
			Assert.True(screen_go.activeSelf);
			Assert.Equal("Night", buttons[1].LabelText);

			// Clicking an affordable theme opens the confirm popup with the price formatted into
			// its message.
			buttons[1].SendMessage("OnClick");
			Assert.True(popup.gameObject.activeSelf);
			Assert.Equal(string.Format(PopupTheme.CONFIRM_PURCHASE, coins), TestScene.get<UILabel>(popup, "m_message_label").text);
			popup.SendMessage("confirm_purchase");

			Assert.Same(list[1], ThemeManager.get_current_theme());
			Assert.Equal(Theme.State.Current, buttons[1].State);
			Assert.Equal(0, PlayerResourceManager.Instance.CurrentCurrency);
			Assert.Equal(Color.red, title.color);
			// Purchase state is saved per theme index: the current index and a bought flag for
			// index 1.
			Assert.Equal(1, SaveSystem.get_int("THEME::Current"));
			Assert.True(SaveSystem.get_bool("THEME::1"));

			// For a theme the wallet cannot pay, the popup swaps the confirm button for the coins
			// button, and neither the purchase nor the current theme changes.
			buttons[2].SendMessage("OnClick");
			Assert.Equal(PopupTheme.NOT_ENOUGH_COINS, TestScene.get<UILabel>(popup, "m_message_label").text);
			Assert.False(TestScene.get<GameObject>(popup, "m_confirm_button").activeSelf);
			Assert.True(TestScene.get<GameObject>(popup, "m_coins_button").activeSelf);
			Assert.False(list[2].is_purchased());
			Assert.Same(list[1], ThemeManager.get_current_theme());

			// Back closes the popup, then the theme screen, before any exit screen.
			m_game_ui.hardware_button_pressed();
			m_game_ui.hardware_button_pressed();
			Assert.False(screen_go.activeSelf);
			Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(ExitScreen)));
		}

		[Fact]
		public void each_setting_toggled_is_saved_and_read_back()
		{
			main_screen();
			settings_prefab();
			EngineDriver.step();
			m_game_ui.open_settings();
			SettingsScreen screen = (SettingsScreen)UnityEngine.Object.FindObjectOfType(typeof(SettingsScreen));
			UIToggle notifications = TestScene.get<UIToggle>(screen, "m_notification_toggle");
			UIToggle auto_dl = TestScene.get<UIToggle>(screen, "m_auto_dl_toggle");
			Assert.True(notifications.value);
			// The version label is built as "V", the version, ".", and the revision.
			Assert.Equal("V" + AppInfo.Instance.Version + "." + AppInfo.Instance.Revision, TestScene.get<UILabel[]>(screen, "m_version_number_labels")[0].text);

			// Setting the toggle values fires the onChange delegates wired in settings_prefab.
			notifications.value = false;
			auto_dl.value = !auto_dl.value;
			bool auto_dl_value = auto_dl.value;
			// State is written before build(), so the later checks can only pass if the toggle
			// values were saved.
			SaveSystem.save_game_state();

			build();
			Assert.False(NotificationsManager.Instance.NotificationsEnabled);
			// The default given is the opposite of the expected value, so a missing key fails the
			// check.
			Assert.Equal(auto_dl_value, SaveSystem.get_bool("PGM::AutoDL", !auto_dl_value));
			main_screen();
			settings_prefab();
			m_game_ui.open_settings();
			screen = (SettingsScreen)UnityEngine.Object.FindObjectOfType(typeof(SettingsScreen));
			Assert.False(TestScene.get<UIToggle>(screen, "m_notification_toggle").value);
		}

		[Fact]
		public void a_tip_set_plays_in_order_and_its_completion_is_saved()
		{
			// Sets up a ClearPuzzle category with two tips, which are shown one at a time below.
			tutorial_prefab((TutorialManager.TutorialTipCategories.ClearPuzzle, 2, false));
			Assert.True(PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.ClearPuzzle));
			PopupTutorial[] tips = tutorial_tips();
			Assert.True(tips[0].gameObject.activeInHierarchy);
			Assert.False(tips[1].gameObject.activeInHierarchy);

			tips[0].dismiss();
			Assert.False(tips[0].gameObject.activeInHierarchy);
			Assert.True(tips[1].gameObject.activeInHierarchy);

			tips[1].dismiss();
			Assert.False(TutorialManager.Instance.is_tutorial_showing());
			// Completion is kept as a bit array sized by the category count and indexed by
			// category.
			Assert.True(SaveSystem.get_bit_array("Tutorial::CS", (int)TutorialManager.TutorialTipCategories.SIZE)[(int)TutorialManager.TutorialTipCategories.ClearPuzzle]);

			build();
			tutorial_prefab((TutorialManager.TutorialTipCategories.ClearPuzzle, 2, false));
			// After the rebuild, the saved completion bit stops the same tip set from showing
			// again.
			Assert.False(PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.ClearPuzzle));
			Assert.False(TutorialManager.Instance.is_tutorial_showing());
		}

		[Fact]
		public void a_contextual_hint_is_shown_once_and_its_reward_granted()
		{
			// Four loaded puzzles followed by an update bring up the VisitShop hint, found by its
			// HintType index among all child hints, inactive ones included.
			HintManager hints = visit_shop_hint_next();
			puzzles_loaded(4);

			hints.update_manager();
			PopupHint visit_shop = hints.GetComponentsInChildren<PopupHint>(true)[(int)PopupHint.HintType.VisitShop];
			Assert.True(visit_shop.gameObject.activeInHierarchy);

			// The shop is deactivated while its screen type is set, so activating it afterwards
			// counts as opening the shop sub screen, which hides the hint and grants the reward.
			GameObject shop = new GameObject("ShopScreen");
			shop.SetActive(false);
			add<GameUIPanel>(shop, "m_screen_type", Screens.ShopSubScreen);
			shop.SetActive(true);
			Assert.False(visit_shop.gameObject.activeInHierarchy);
			Assert.Equal(100, PlayerResourceManager.Instance.CurrentCurrency);

			// Repeating the same steps shows no hint and leaves the balance at 100, so the reward
			// is given once.
			shop.SetActive(false);
			puzzles_loaded(4);
			hints.update_manager();
			shop.SetActive(true);
			Assert.False(hints.is_hint_showing());
			Assert.Equal(100, PlayerResourceManager.Instance.CurrentCurrency);
		}

		[Fact]
		public void a_sound_id_plays_its_clip_through_the_audio_source()
		{
			GameObject sounds = new GameObject("SoundManager");
			var click = new AudioClip();
			// The sound item is placed under the SoundManager object before the manager is added,
			// so the manager can find it at startup.
			add<NormalSoundItem>(child(sounds, "Close"), "m_sound_play_event", SoundItem.SoundEnum.BUTTON_CLOSE, "m_sound_file", click);
			sounds.AddComponent<SoundManager>();
			EngineDriver.step();
			SoundManager.SuppressSounds = false;

			SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_CLOSE);
			// The played clip is read back from the AudioSource on the object named "NGUI Sound".
			Assert.Same(click, GameObject.Find("NGUI Sound").GetComponent<AudioSource>().LastPlayedClip);
		}

		[Fact]
		public void the_HUD_shows_the_wallets_counts()
		{
			UILabel coins = new GameObject("Coins").AddComponent<UILabel>();
			UILabel hints = new GameObject("Hints").AddComponent<UILabel>();
			UILabel records = new GameObject("Records").AddComponent<UILabel>();
			HUDUIManager.Instance.register_hud_element(coins, HUDUIManager.HudElements.Currency);
			HUDUIManager.Instance.register_hud_element(hints, HUDUIManager.HudElements.Hints);
			HUDUIManager.Instance.register_hud_element(records, HUDUIManager.HudElements.PlatinumRecords);
			PlayerResourceManager.Instance.spend_currency(120, false, true, PlayerResourceManager.CurrencySpendSource.Power);
			PlayerResourceManager.Instance.change_platinum_record_amount(2, false, true);
			// One step lets the HUD refresh; 380 is the starting balance minus the 120 spent, the
			// hints stay at 3 and the records rise to 2.
			EngineDriver.step();

			Assert.Equal("380", coins.text);
			Assert.Equal("3", hints.text);
			Assert.Equal("2", records.text);
		}
	}
}
