/*
 * Launches the game scene with a debug-menu prefab, spawns the menu as the UI manager does, and
 * drives it by choosing popup items. Choices move through nested sections and back out, change
 * coins and hints in the save system, write fake metrics packets and react to Escape. In a release
 * build the spawned menu does not survive, so the second test ends by checking that.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests.Debugging
{
	public class DebugMenuTests : FreshDataPath
	{
		/// <summary>
		/// Popup of the most recently launched menu; pick acts on it.
		/// </summary>
		static GCPopupList s_popup;

		// The game scene as the program builds it (with the save system the launch scene keeps alive) and the
		// debug-menu prefab in UIPrefabReferences; the menu is then spawned the way GameUIManager.late_init does
		// (the screens late_init spawns before it are engine data not written here).
		static DebugMenu launch(bool debug_build)
		{
			EngineDriver.reset();
			// The build flag decides whether the spawned menu survives: a release launch gives
			// null.
			EngineDriver.IsDebugBuild = debug_build;
			TestScene.make<SaveSystem>("SaveSystem");
			Program.load_game_scene();
			GameObject ui = GameObject.Find("GameUIManager");
			TestScene.set(ui.GetComponent<GameUIManager>(), "m_screens_root", new GameObject("Screens"));
			GameObject prefab = new GameObject("DebugMenu");
			EngineDriver.register_resource("DebugMenu", prefab);
			GCPopupList list = TestScene.make<GCPopupList>("PopupList", prefab);
			TestScene.set(prefab.AddComponent<DebugMenu>(), "m_popup_list", list);
			TestScene.set(ui.GetComponent<UIPrefabReferences>(), "m_debug_menu", prefab);
			// Ten steps let the loaded scene finish starting before the menu is spawned.
			EngineDriver.step(10);
			DebugMenu menu = UnityHelper.instantiate_singleton<DebugMenu>(UIPrefabReferences.DebugMenu, string.Empty, 5);
			GameUIManager.Instance.register_display_object(menu.gameObject, GameUIManager.PanelScreenTypes.None, false);
			s_popup = menu.GetComponentInChildren<GCPopupList>();
			// The popup's change event is wired to the menu, so setting a value in pick runs the
			// menu's handler.
			s_popup.onChange.Add(new EventDelegate(menu.menu_item_selected));
			EngineDriver.step(5);
			return menu;
		}

		static void pick(string item)
		{
			Assert.Contains(item, s_popup.items);
			// Setting the value is how a choice reaches the menu; an item missing from the current
			// list fails the test before that.
			s_popup.value = item;
		}

		[Fact]
		public void debug_build_opens_the_menu_and_coin_commands_change_the_saved_wallet()
		{
			DebugMenu menu = launch(true);
			Assert.True(menu != null);
			Assert.Contains("COINS !--", s_popup.items);
			Assert.False(s_popup.isOpen);

			// Choosing a section opens the popup with that section's items.
			pick("COINS !--");
			Assert.True(s_popup.isOpen);
			int before = PlayerResourceManager.Instance.CurrentCurrency;
			pick("+100 coins");
			// The wallet is read back from the save system, where the default -1 would show a
			// missing key.
			Assert.Equal(before + 100, SaveSystem.get_int("PM::currency_amount", -1));
			pick("0 coins");
			Assert.Equal(0, SaveSystem.get_int("PM::currency_amount", -1));

			pick("Infinite Coins!");
			Assert.True(PlayerResourceManager.Instance.InfiniteCoinsEnabled);
			// The second pick turns infinite coins off again: the wallet then reads 200 and the
			// saved flag false.
			pick("Infinite Coins!");
			Assert.Equal(200, PlayerResourceManager.Instance.CurrentCurrency);
			Assert.False(SaveSystem.get_bool("PM::infinite_coins", true));
		}

		[Fact]
		public void hints_packets_back_and_escape_and_release_builds_drop_the_menu()
		{
			Game.Tests.Framework.Loopback.set_static(typeof(Metrics), "s_advertiser_id", null);
			DebugMenu menu = launch(true);
			pick("COINS !--");
			pick("HINTS !--");
			int hints = PlayerResourceManager.Instance.CurrentHints;
			pick("+10 hints");
			Assert.Equal(hints + 10, SaveSystem.get_int("RM::hints_amount", -1));
			// The separator runs nothing and leaves the popup open.
			pick("----------");
			Assert.True(s_popup.isOpen);
			// Sections nest: BACK from hints returns to the coins list, the next to the top list,
			// and BACK at the top closes the popup while keeping the top items.
			pick("--! BACK");
			Assert.Contains("+100 coins", s_popup.items);
			pick("--! BACK");
			Assert.Contains("COINS !--", s_popup.items);
			pick("--! BACK");
			Assert.False(s_popup.isOpen);
			Assert.Contains("COINS !--", s_popup.items);

			pick("METRICS !--");
			pick("gen 500 fake disk packets");
			// Each generated packet is a file in the metrics save folder: 500 in all, one of them
			// named 10499.
			string[] packets = System.IO.Directory.GetFiles(GCMetricsAdapter.SaveDirectory);
			Assert.Equal(500, packets.Length);
			Assert.Contains(GCMetricsAdapter.SaveDirectory + "10499", packets);
			pick("--! BACK");

			pick("TIME !--");
			Assert.True(s_popup.isOpen);
			// Escape closes the open popup within one step.
			EngineDriver.press_key(KeyCode.Escape);
			EngineDriver.step();
			Assert.False(s_popup.isOpen);

			menu = launch(false);
			Assert.True(menu == null);
		}
	}
}
