/*
 * Runs the main menu screen. `init` picks one of three group-selection layouts from AB flags and
 * destroys the others. It then removes or hides monetisation buttons, registers HUD counters and
 * subscribes `PuzzleGroupManager` handlers to four click events. The three click handlers (plain
 * group buttons, map buttons, scroll-list widgets) share one decision tree. Platinum mode applies
 * when `PuzzleGroupsUntilPlatinum` is at or below 0 and the group is complete. The handler then
 * checks whether the group is downloaded, and `can_click_button` chooses between the load and
 * locked events; otherwise the group is downloaded or a popup is shown. `init` must run before any
 * click, since the events have no subscribers until then.
 */
using UnityEngine;

public class MainScreen : MonoBehaviour {
	#region Constants

	#endregion

	#region ScriptableObject References

	/// <summary>
	/// Each parent is initialised only when `ALTERNATE_MAP_SCREEN` is off; in the other layouts
	/// they are left untouched.
	/// </summary>
	[SerializeField] private PuzzleGroupUIParent[] m_puzzle_group_ui_parents;

	[SerializeField] private PuzzleMapScreen m_puzzle_map_screen;

	[SerializeField] private SongGroupScrollingMenuManager m_scrolling_group_screen;

	#endregion

	#region System References

	#endregion

	#region In Game References

	#endregion

	#region Enums

	#endregion

	#region Editor Exposed Variables

	[SerializeField] private UILabel m_coin_counter;

	[SerializeField] private UILabel m_hint_counter;

	[SerializeField] private UILabel m_platinum_record_counter;

	[SerializeField] private GameObject m_free_coins_button_parent;

	[SerializeField] private GameObject m_more_games_button;

	[SerializeField] private GameObject m_remove_ads_button;

	[SerializeField] private PuzzleGroupStyleSelector m_puzzle_group_style_selector;

	[SerializeField] private GameObject m_platinum_count_parent;

	[SerializeField] private GameObject m_selected_page_dot;

	[SerializeField] private GameObject m_regen_button_anchor;

	[SerializeField] private GameObject m_regen_button_prefab;

	#endregion

	#region Public Fields

	/// <summary>
	/// Raised with the clicked group's index; `init` adds `switch_to_puzzle_group` and
	/// `reset_idle_timer`, so a load also clears the idle time.
	/// </summary>
	public event System.Action<int> m_load_puzzle_group_button_clicked;

	public event System.Action<int> m_locked_group_button_clicked;

	/// <summary>
	/// Platinum counterpart of the load event, with the same two subscribers; the handlers use it
	/// instead of the plain event when platinum mode applies.
	/// </summary>
	public event System.Action<int> m_platinum_load_puzzle_group_button_clicked;

	public event System.Action<int> m_platinum_locked_group_button_clicked;

	#endregion

	#region Manager Pass-Through Fields

	#endregion

	#region Delegate/proxy/temp object fields

	/// <summary>
	/// Seconds since the last group load; it only grows while some owner calls `update_idle_timer`.
	/// </summary>
	private float m_idle_time;

	#endregion

	#region Accessors

	public float IdleTime {
		get { return m_idle_time; }
		private set { m_idle_time = value; }
	}

	public PuzzleGroupStyleSelector PuzzleGroupStyleSelector {
		get { return m_puzzle_group_style_selector; }
	}

	#endregion

	/// <summary>
	/// Each call adds another subscription to all four events, so the handlers run once per `init`
	/// call made.
	/// </summary>
	public void init() {
		// With `Platforms.IsAmazon`, the free-coins button is always removed and remove-ads is
		// removed only when `IsAmazonUnlocked`.
		if (Platforms.IsAmazon) {
			if (m_free_coins_button_parent != null)
				Destroy(m_free_coins_button_parent);
			if (Platforms.IsAmazonUnlocked)
				if (m_remove_ads_button != null)
					Destroy(m_remove_ads_button);
		}

		// Unlock the packs for users upgrading
		if (IAPOfferNewBuyer.HasPurchased && !IAPOfferUnlockAllGroups.HasPurchased &&
		    ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value
		) {
			IAPOfferUnlockAllGroups.unlock();
		}

		// Platinums disabled
		if (ABVariables.PLATINUM_SYSTEM_ENABLED.Value == (int)ABVariables.PlatinumSystemEnabled.Disabled)
			Destroy(m_platinum_count_parent);

		// There are three layouts. With the flag off, the per-group parents are used and the whole
		// map screen GameObject is destroyed. With the flag on and the vertical menu on, the
		// scrolling list is used. With the flag on and the vertical menu off, the map screen is
		// used. Both map-flag layouts drop the page dot, style selector, remove-ads, more-games
		// and platinum count. They also null the button fields so later checks treat the buttons
		// as gone.
		if (!ABVariables.ALTERNATE_MAP_SCREEN.Value) {
			for (int i = 0; i < m_puzzle_group_ui_parents.Length; i++)
				m_puzzle_group_ui_parents[i].init(this);

			Destroy(m_puzzle_map_screen.gameObject);
		} else {
			if (ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value) {
				m_scrolling_group_screen.init(this);
				// The map screen's GameObject is only deactivated, and the next line destroys just
				// the component, unlike the non-map layout, which destroys the whole GameObject.
				UnityHelper.set_active_and_tag(m_puzzle_map_screen.gameObject, false);
				Destroy(m_puzzle_map_screen);
				Destroy(m_selected_page_dot);
				Destroy(m_puzzle_group_style_selector.gameObject);

				Destroy(m_remove_ads_button);
				Destroy(m_more_games_button);
				Destroy(m_platinum_count_parent);
				m_remove_ads_button = null;
				m_more_games_button = null;
			} else {
				m_puzzle_map_screen.init(this);
				UnityHelper.set_active_and_tag(m_scrolling_group_screen.gameObject, false);
				Destroy(m_scrolling_group_screen);
				m_scrolling_group_screen = null;
				Destroy(m_selected_page_dot);
				Destroy(m_puzzle_group_style_selector.gameObject);

				Destroy(m_remove_ads_button);
				Destroy(m_more_games_button);
				Destroy(m_platinum_count_parent);
				m_remove_ads_button = null;
				m_more_games_button = null;
			}
		}

		m_load_puzzle_group_button_clicked += PuzzleGroupManager.Instance.switch_to_puzzle_group;
		m_load_puzzle_group_button_clicked += reset_idle_timer;
		m_locked_group_button_clicked += PuzzleGroupManager.Instance.puzzle_group_click_failed;
		m_platinum_load_puzzle_group_button_clicked += PuzzleGroupManager.Instance.switch_to_puzzle_group;
		m_platinum_load_puzzle_group_button_clicked += reset_idle_timer;
		m_platinum_locked_group_button_clicked += PuzzleGroupManager.Instance.puzzle_group_click_failed_platinum;

		// Once platinum mode is reached, a tutorial shows the star feature in map-screen layouts
		// and platinum records otherwise.
		if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0) {
			if (ABVariables.ALTERNATE_MAP_SCREEN.Value) {
				PopupUIManager.Instance.show_tutorial_popup(
					TutorialManager.TutorialTipCategories.PuzzleMapStarFeature
				);
			} else {
				PopupUIManager.Instance.show_tutorial_popup(
					TutorialManager.TutorialTipCategories.PlatinumRecords
				);
			}
		}

		HUDUIManager.Instance.register_hud_element(m_coin_counter, HUDUIManager.HudElements.Currency);

		// The hint counter is optional and is registered only under the new hint flow.
		if ((m_hint_counter != null) &&
		    ABVariables.NEW_HINT_FLOW_ENABLED.Value) {
			HUDUIManager.Instance.register_hud_element(m_hint_counter, HUDUIManager.HudElements.Hints);
		}

		HUDUIManager.Instance.register_hud_element(m_platinum_record_counter, HUDUIManager.HudElements.PlatinumRecords);

		// Buying either the new-buyer or the remove-ads offer removes the remove-ads button.
		if (IAPOfferNewBuyer.HasPurchased || IAPOfferRemoveAds.HasPurchased) {
			Destroy(m_remove_ads_button);
			m_remove_ads_button = null;
		}

		// More-games is removed for the same purchases and also on the Amazon and iOS platform
		// checks.
		if (IAPOfferNewBuyer.HasPurchased || IAPOfferRemoveAds.HasPurchased ||
		    Platforms.IsAmazon || Platforms.IsiOS) {
			Destroy(m_more_games_button);
			m_more_games_button = null;
		}

		// The regen button exists only for timer-based coin regen and is parented under the
		// anchor.
		if (CoinRegenManager.Instance.RegenType == CoinRegenManager.RegenTypes.Timer) {
			GameObject regen_coin_obj = Instantiate(m_regen_button_prefab);
			UnityHelper.add_child_to_parent(regen_coin_obj, m_regen_button_anchor, false);
		}

		// This hides the button until the unlock level is reached. Example: unlock level 3 with 1
		// group completed gives 3 > 2, so it is hidden, and the completion listener takes over.
		if ((m_free_coins_button_parent != null) &&
		    ABVariables.FREE_COINS_BUTTON_UNLOCK_LEVEL.Value > (PuzzleGroupManager.PuzzleGroupsCompleted + 1)) {
			UnityHelper.set_active_and_tag(m_free_coins_button_parent, false);
			PuzzleGroupManager.s_puzzle_group_completed_event += on_puzzle_group_completed_listener;
		}

		SalesManager.Instance.setup();
	}

	/// <summary>
	/// Casts the button to `UIPuzzleGroupSelectButton`. `LoadingSpecialGroup` is set before any
	/// check, so it changes even when the click only shows a download popup.
	/// </summary>
	public void puzzle_group_button_clicked(UIActionButton button_script) {
		UIPuzzleGroupSelectButton select_button = button_script as UIPuzzleGroupSelectButton;
		PuzzleGroup puzzle_group = select_button.PuzzleGroup;
		int puzzle_group_click_index = select_button.IntValue;
		PuzzleGroupManager.LoadingSpecialGroup = select_button.IsSpecialPuzzleGroup;

		// Example: with `PuzzleGroupsUntilPlatinum` at 0 and this group complete, a downloaded,
		// clickable group switches to the puzzle screen and raises the platinum load event rather
		// than the plain one.
		if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0 && puzzle_group.IsPuzzleGroupComplete) {
			if (puzzle_group.IsIncludedInGamePackage || puzzle_group.IsCachedOnDiskOrMemory) {
				if (select_button.can_click_button()) {
					GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);

					if (m_platinum_load_puzzle_group_button_clicked != null)
						m_platinum_load_puzzle_group_button_clicked(puzzle_group_click_index);
				} else {
					if (m_platinum_locked_group_button_clicked != null)
						m_platinum_locked_group_button_clicked(puzzle_group_click_index);
				}
			} else {
				// In platinum mode a missing group always gets the popup; auto-download is tried
				// only in the other branch.
				PuzzleGroupManager.Instance.show_download_group_popup(
					puzzle_group_click_index, puzzle_group.IsSpecialPack
				);
			}
		} else {
			if (puzzle_group.IsIncludedInGamePackage || puzzle_group.IsCachedOnDiskOrMemory) {
				if (select_button.can_click_button()) {
					GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);

					if (m_load_puzzle_group_button_clicked != null)
						m_load_puzzle_group_button_clicked(puzzle_group_click_index);
				} else {
					if (m_locked_group_button_clicked != null)
						m_locked_group_button_clicked(puzzle_group_click_index);
				}
			} else {
				// Auto-download happens only for a purchased special pack while auto-DL is
				// enabled; anything else gets the popup.
				if (puzzle_group.SpecialPackIsPurchased && PuzzleGroupManager.IsGroupAutoDLEnabled) {
					puzzle_group.try_start_file_download();
				} else {
					PuzzleGroupManager.Instance.show_download_group_popup(
						puzzle_group_click_index, puzzle_group.IsSpecialPack
					);
				}
			}
		}
	}

	/// <summary>
	/// Clicks are ignored during the page-switch animation. Otherwise the logic matches
	/// `puzzle_group_button_clicked`, with `IsSetlist` as the special flag.
	/// </summary>
	public void puzzle_map_button_clicked(UIActionButton button_script) {
		if (m_puzzle_map_screen.SwitchPagesAnimationPlaying)
			return;

		PuzzleMapButton select_button = button_script as PuzzleMapButton;
		PuzzleGroup puzzle_group = select_button.PuzzleGroup;
		int puzzle_group_click_index = select_button.IntValue;
		PuzzleGroupManager.LoadingSpecialGroup = select_button.IsSetlist;

		if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0 && puzzle_group.IsPuzzleGroupComplete) {
			// Group complete, platinums being shown
			if (puzzle_group.IsIncludedInGamePackage || puzzle_group.IsCachedOnDiskOrMemory) {
				// Group downloaded
				if (select_button.can_click_button()) {
					// Unlocked
					GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);

					if (m_platinum_load_puzzle_group_button_clicked != null)
						m_platinum_load_puzzle_group_button_clicked(puzzle_group_click_index);
				} else {
					// Locked
					if (m_platinum_locked_group_button_clicked != null)
						m_platinum_locked_group_button_clicked(puzzle_group_click_index);
				}
			} else {
				// Group needs to be downloaded
				PuzzleGroupManager.Instance.show_download_group_popup(
					puzzle_group_click_index, puzzle_group.IsSpecialPack
				);
			}
		} else {
			if (puzzle_group.IsIncludedInGamePackage || puzzle_group.IsCachedOnDiskOrMemory) {
				// Group downloaded
				if (select_button.can_click_button()) {
					// Unlocked
					GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);

					if (m_load_puzzle_group_button_clicked != null)
						m_load_puzzle_group_button_clicked(puzzle_group_click_index);
				} else {
					// Locked
					if (m_locked_group_button_clicked != null)
						m_locked_group_button_clicked(puzzle_group_click_index);
				}
			} else {
				if (puzzle_group.SpecialPackIsPurchased && PuzzleGroupManager.IsGroupAutoDLEnabled) {
					puzzle_group.try_start_file_download();
				} else {
					// Group needs to be downloaded
					PuzzleGroupManager.Instance.show_download_group_popup(
						puzzle_group_click_index, puzzle_group.IsSpecialPack
					);
				}
			}
		}
	}

	/// <summary>
	/// Same decision tree as the other handlers, but it persists the click. "Last loaded" is saved
	/// on every click, before any check. "Last opened" is saved only for downloaded groups: in
	/// platinum mode for both clickable and locked buttons, and otherwise only for clickable ones.
	/// </summary>
	public void puzzle_scroll_list_button_clicked(WidgetScrollableSongGroup button_script) {
		WidgetScrollableSongGroup select_button = button_script;
		PuzzleGroup puzzle_group = select_button.SongGroupData.PuzzleGroup;
		int puzzle_group_click_index = select_button.SongGroupData.PuzzleManagerIndex;
		PuzzleGroupManager.LoadingSpecialGroup = select_button.SongGroupData.IsSpecialPack;

		// Written even if the group still needs downloading or is locked.
		SaveSystem.set_int("MS::LastLoadedGroup", puzzle_group_click_index);
		SaveSystem.set_bool("MS::LastLoadedSpecial", PuzzleGroupManager.LoadingSpecialGroup);

		if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0 && puzzle_group.IsPuzzleGroupComplete) {
			if (puzzle_group.IsIncludedInGamePackage || puzzle_group.IsCachedOnDiskOrMemory) {
				if (select_button.can_click_button()) {
					GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);

					SaveSystem.set_int("MS::LastOpenedGroup", puzzle_group_click_index);
					SaveSystem.set_bool("MS::LastOpenedSpecial", PuzzleGroupManager.LoadingSpecialGroup);

					if (m_platinum_load_puzzle_group_button_clicked != null)
						m_platinum_load_puzzle_group_button_clicked(puzzle_group_click_index);
				} else {
					// Platinum locked clicks also record "last opened", unlike regular locked
					// clicks further down.
					SaveSystem.set_int("MS::LastOpenedGroup", puzzle_group_click_index);
					SaveSystem.set_bool("MS::LastOpenedSpecial", PuzzleGroupManager.LoadingSpecialGroup);

					if (m_platinum_locked_group_button_clicked != null)
						m_platinum_locked_group_button_clicked(puzzle_group_click_index);
				}
			} else {
				PuzzleGroupManager.Instance.show_download_group_popup(
					puzzle_group_click_index, puzzle_group.IsSpecialPack
				);
			}
		} else {
			if (puzzle_group.IsIncludedInGamePackage || puzzle_group.IsCachedOnDiskOrMemory) {
				if (select_button.can_click_button()) {
					GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);

					SaveSystem.set_int("MS::LastOpenedGroup", puzzle_group_click_index);
					SaveSystem.set_bool("MS::LastOpenedSpecial", PuzzleGroupManager.LoadingSpecialGroup);

					if (m_load_puzzle_group_button_clicked != null)
						m_load_puzzle_group_button_clicked(puzzle_group_click_index);
				} else {
					if (m_locked_group_button_clicked != null)
						m_locked_group_button_clicked(puzzle_group_click_index);
				}
			} else {
				if (puzzle_group.SpecialPackIsPurchased && PuzzleGroupManager.IsGroupAutoDLEnabled)
					puzzle_group.try_start_file_download();
				else {
					PuzzleGroupManager.Instance.show_download_group_popup(
						puzzle_group_click_index, puzzle_group.IsSpecialPack
					);
				}
			}
		}
	}

	/// <summary>
	/// Adds this frame's `Time.deltaTime`, so the total is only correct if it is called once per
	/// frame.
	/// </summary>
	public void update_idle_timer() {
		this.IdleTime += Time.deltaTime;
	}

	/// <summary>
	/// The unused default parameter lets this method subscribe to `Action&lt;int&gt;` events and
	/// also be called with no argument.
	/// </summary>
	private void reset_idle_timer(int unused_int = 0) {
		this.IdleTime = 0;
	}

	private void open_coin_shop() {
		ShopScreen.ShopEntrySource = ShopScreen.EntrySource.MainScreen;
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
	}

	/// <summary>
	/// Hides the style selector's pages before opening the IAP shop, which `open_coin_shop` does
	/// not do.
	/// </summary>
	private void open_shop_button() {
		PuzzleGroupStyleSelector.show_pages(false);
		ShopScreen.ShopEntrySource = ShopScreen.EntrySource.MainScreen;
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
	}

	private void open_settings() {
		GameUIManager.Instance.open_settings();
	}

	private void open_playhaven() {
		AdSystem4Pics.show_more_games_interstitial(AdSystem4Pics.MORE_GAMES_MAIN);
	}

	private void on_free_coins_button_click() {
		SongAdLogic.on_free_coins_button_click("OfferWallMainScreen");
	}

	/// <summary>
	/// Null checks plus nulling make repeat calls do nothing for buttons already removed, including
	/// those removed in `init`.
	/// </summary>
	public void destroy_monetary_hud_buttons() {
		if (m_remove_ads_button != null) {
			Destroy(m_remove_ads_button);
			m_remove_ads_button = null;
		}

		if (m_more_games_button != null) {
			Destroy(m_more_games_button);
			m_more_games_button = null;
		}
	}

	/// <summary>
	/// Runs on every group completion until the unlock level is met. Example: unlock level 3 with 2
	/// completed gives 3 &lt;= 3, so the button shows and the listener unsubscribes itself.
	/// </summary>
	private void on_puzzle_group_completed_listener(PuzzleGroup puzzle_group) {
		if (ABVariables.FREE_COINS_BUTTON_UNLOCK_LEVEL.Value <= (PuzzleGroupManager.PuzzleGroupsCompleted + 1)) {
			UnityHelper.set_active_and_tag(m_free_coins_button_parent, true);
			PuzzleGroupManager.s_puzzle_group_completed_event -= on_puzzle_group_completed_listener;
		}
	}
}
