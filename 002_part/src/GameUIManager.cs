/*
 * Owns the game's screen layer. late_init spawns the main screen; the two core screens live in an
 * array indexed by enum value, and other registered screens go in a sub screen list. Switching
 * activates one core screen and deactivates the other. It learns the current screen only from
 * GameUIPanel enable and disable events, subscribed in Awake, and re-broadcasts changes through
 * its own static events. The back button walks a priority chain before falling back to the exit
 * screen or a main-screen switch. Awake must run before the static accessors, and late_init before
 * Update or back handling.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class GameUIManager : MonoBehaviour
{
	/// <summary>
	/// Values below MAIN_PANEL_SIZE (PuzzleScreen 0, MainScreen 1) are core screens and index
	/// m_screen_game_objects. MAIN_PANEL_SIZE (2) sizes that array, and GameUIPanel treats every
	/// value above it as a sub screen. None (-1) marks no screen.
	/// </summary>
	public enum PanelScreenTypes
	{
		None = -1,
		PuzzleScreen,
		MainScreen,
		
		MAIN_PANEL_SIZE,
		
		ExitSubScreen,
		ShopSubScreen,
		SettingsSubScreen,
		
		ThemeSubScreen,
	}
	
	/// <summary>
	/// Passed to UnityHelper.set_active_ignoring_tag when switch_screen_gameobjects activates a
	/// core screen.
	/// </summary>
	public const string KEEP_OFF_TAG = "Keep Off";
	public const string UNTAGGED_TAG = "Untagged";
	public const string IGNORE_TAG = "Ignore";
	
	
	/// <summary>
	/// Set in late_init and by handle_background_rotating, where it is true only when the screen
	/// switched to is MainScreen.
	/// </summary>
	public static bool ShouldBackgroundRotate{ get; private set; }

	
	public static event Action s_switch_to_main_menu_event;
	/// <summary>
	/// Raised with the current core screen and the new sub screen whenever the tracked sub screen
	/// changes, including the change back to None when it closes.
	/// </summary>
	public static event Action<PanelScreenTypes, PanelScreenTypes> s_core_screen_and_sub_screen_when_sub_screen_changes_event;
	public static event Action<PanelScreenTypes> s_switch_main_panels_event;
	public static event Action<PanelScreenTypes> s_sub_screen_activated_event;
	public static event Action<PanelScreenTypes> s_sub_screen_deactivated_event;
	public static event Action<PanelScreenTypes> s_game_ui_manager_has_inited;
	
	[SerializeField]
	private GameObject m_screens_root;
	[SerializeField]
	private GameObject m_background_anchor;
	[SerializeField]
	private float m_platinum_retry_time;
	[SerializeField]
	private ThemeScreen m_theme_screen;
	
	public float PlatinumRetryTime
	{
		get { return m_platinum_retry_time; }
	}
	
	
	/// <summary>
	/// These static accessors read s_instance directly rather than through Instance, so they need
	/// Awake to have run. MainScreen also needs late_init to have spawned the screen.
	/// </summary>
	public static GameObject PanelsRoot
	{
		get { return s_instance.m_screens_root; }	
	}
	
	public static GameObject MainBackgroundAnchor
	{
		get { return s_instance.m_background_anchor; }
	}
	
	public static MainScreen MainScreen
	{
		get { return s_instance.m_main_screen; }
	}
	
	static GameUIManager s_instance = null;
	public static GameUIManager Instance
	{
		get
		{
			// Falls back to looking up a GameObject named GameUIManager when called before this
			// component's Awake has set the instance.
			if (s_instance == null)
			{
				s_instance = GameObject.Find("GameUIManager").GetComponent<GameUIManager>();
			}
			
			return s_instance;
		}
	}
	
	private DebugMenu 			m_debug_menu;
	
	// These screens will be spawned at startup and persist for the whole game
	private MainScreen 			m_main_screen;
	
	// These screens will be spawned when needed as they could be used one time and then destroyed
	private ShopScreen			m_shop_screen;
	private SettingsScreen		m_settings_screen;
	private ExitScreen			m_exit_screen;
	
	private SolutionUIManager	m_solution_ui_manager;
	public System.Action hardware_button_pressed_event;
	
	private AutomaticRotation m_rotating_background;
	private List<GameObject> m_sub_screen_gameobjects = new List<GameObject>();
	/// <summary>
	/// The slot index equals the enum value, so slot 0 holds the puzzle screen and slot 1 the main
	/// screen.
	/// </summary>
	private GameObject[] m_screen_game_objects = new GameObject[(int)PanelScreenTypes.MAIN_PANEL_SIZE];
	
	/// <summary>
	/// Updated only from on_panel_enabled. Core screen disables are not tracked, so this keeps the
	/// last core screen that was enabled.
	/// </summary>
	private PanelScreenTypes m_current_core_screen = PanelScreenTypes.None;
	public PanelScreenTypes CurrentCoreScreen
	{
		get{ return m_current_core_screen; }	
	}
	
	private PanelScreenTypes m_current_sub_screen = PanelScreenTypes.None;

	/// <summary>
	/// Subscribing here, before late_init spawns any screen, lets the enable events of
	/// later-spawned panels reach on_panel_enabled.
	/// </summary>
	void Awake()
	{
		s_instance = this;
		
		GameUIPanel.s_panel_enabled += on_panel_enabled;
		GameUIPanel.s_panel_disabled += on_panel_disabled;
	}

    public void late_init()
    {
		m_solution_ui_manager 	= SolutionUIManager.Instance;
		
		m_main_screen 			= UnityHelper.instantiate_singleton<MainScreen>(UIPrefabReferences.MainScreen, string.Empty, 5);
		register_display_object(m_main_screen.gameObject, PanelScreenTypes.MainScreen, false);
		m_main_screen.init();
		
		if (Debug.isDebugBuild)
		{
			m_debug_menu = UnityHelper.instantiate_singleton<DebugMenu>(UIPrefabReferences.DebugMenu, string.Empty, 5);
			register_display_object(m_debug_menu.gameObject, PanelScreenTypes.None, false);
		}
		
		// always show the tutorial on the first launch
		
		if(TutorialManager.need_to_show_tutorial(TutorialManager.TutorialTipCategories.FTUE)
		   && TutorialManager.Instance != null)
		{
			// First-time-user path: loads puzzle group 0, goes straight to the puzzle screen and
			// keeps the background still.
			PuzzleGroupManager.Instance.switch_to_puzzle_group(0);
			switch_to_core_screen(PanelScreenTypes.PuzzleScreen);
			ShouldBackgroundRotate = false;
		}
		else
		{
			// Shows the main screen without resetting the solution idle timer. Rotation is applied
			// directly here because handle_background_rotating is hooked to
			// s_switch_main_panels_event only after this switch.
			switch_to_core_screen(PanelScreenTypes.MainScreen, false);
			ShouldBackgroundRotate = true;
			handle_background_rotating(PanelScreenTypes.MainScreen);
		}
		
		// From here on, core screen changes reported through on_panel_enabled drive the background
		// rotation.
		s_switch_main_panels_event += handle_background_rotating;
		
		SoundManager.SuppressSounds = false;
		
		// Listeners receive the core screen that on_panel_enabled recorded during the switch
		// above.
		if(s_game_ui_manager_has_inited != null)
		{
			s_game_ui_manager_has_inited(CurrentCoreScreen);
		}
		
		// When coins become ready, on_coins_ready_listener may open the daily regen popup.
		MonoBehaviourSingleton<CoinRegenManager>.Instance.on_coins_ready_event += on_coins_ready_listener;
    }
	
	/// <summary>
	/// Parents the object under m_screens_root and records it by type. PuzzleScreen and MainScreen
	/// overwrite their array slot; any other type except None is appended to the sub screen list;
	/// None, as used for the debug menu, is only parented. A null object is ignored entirely.
	/// </summary>
	public void register_display_object(GameObject display_object, PanelScreenTypes screen_type, bool set_inactive)
	{
		if(display_object != null)
		{
			//Parent the object
			UnityHelper.add_child_to_parent(display_object, m_screens_root, true);
			
			if (screen_type == PanelScreenTypes.PuzzleScreen || screen_type == PanelScreenTypes.MainScreen)
			{
				m_screen_game_objects[(int)screen_type] = display_object;
			}
			else if(screen_type != PanelScreenTypes.None)
			{
				m_sub_screen_gameobjects.Add(display_object);
			}
			
			if(set_inactive)
			{
				display_object.SetActive(false);
			}
		}
	}
	
	void Update()
	{
		// The main screen's idle timer advances only while that screen is active in the hierarchy.
		if (m_main_screen != null && m_main_screen.gameObject.activeInHierarchy)
		{
			m_main_screen.update_idle_timer();
		}
	}
	
	/// <summary>
	/// Plays BUTTON_CLOSE by default. BUTTON_OPEN replaces it only when the exit screen is toggled
	/// or the platinum exit popup is shown. The sound plays even when nothing consumed the press;
	/// only the tutorial-over-shop early return plays none.
	/// </summary>
	public void hardware_button_pressed()
	{
		var sound_to_play = SoundItem.SoundEnum.BUTTON_CLOSE;
		if(TutorialManager.Instance.is_tutorial_showing() && sub_screen_is_showing("ShopScreen"))
		{
			//when we show the tuttorial on IAP, some of the buttons are disabled.
			//to make sure that the player cannot go back, disable the key as well by early out
			//and also hides the tutorial bubble as well
			return;
		}
		
		if(!try_close_misc_popup_from_hardware_back())
		{
			// if the main screen is active, show the exit screen otherwise if the solution is active and the anchors are initialized then return to the main screen
			if (m_main_screen.gameObject.activeInHierarchy)
			{
				sound_to_play = SoundItem.SoundEnum.BUTTON_OPEN;
				toggle_exit_screen();
			}
			else if (m_solution_ui_manager.gameObject.activeInHierarchy && m_solution_ui_manager.AreAllAnchorsInitialized)
			{
				// During platinum play, back asks for confirmation through the PlatinumModeExit
				// popup instead of leaving the puzzle. If that popup cannot be obtained, nothing
				// happens.
				if(PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum)
				{
					var popup_exit = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumModeExit) as PopupPlatinumExit;
					if(popup_exit != null)
					{
						sound_to_play = SoundItem.SoundEnum.BUTTON_OPEN;
						popup_exit.show();
					}
				}
				else
				{
					switch_to_core_screen(PanelScreenTypes.MainScreen);
				}
			}
		}
		
		SoundManager.play_sound_static(sound_to_play);
	}

	// Toggles the exit screen's visibility, false for hidden, true for visible
	public bool toggle_exit_screen()
	{
		// The first call spawns the exit screen and leaves it active, so it returns true; later
		// calls flip its active state. For example, the first press shows it (true) and the second
		// hides it (false).
		if (m_exit_screen == null)
		{
			m_exit_screen = UnityHelper.instantiate_singleton<ExitScreen>(UIPrefabReferences.ExitScreen, string.Empty, 5);
			register_display_object(m_exit_screen.gameObject, PanelScreenTypes.ExitSubScreen, false);
			m_exit_screen.init();
		}
		else
		{
			m_exit_screen.gameObject.SetActive(!m_exit_screen.gameObject.activeInHierarchy);
		}
		
		return m_exit_screen.gameObject.activeInHierarchy;
	}
	
	public bool is_a_sub_screen_showing()
	{
		for (int list_index = 0; list_index < m_sub_screen_gameobjects.Count; list_index++)
		{
			if (m_sub_screen_gameobjects[list_index] != null && m_sub_screen_gameobjects[list_index].activeInHierarchy)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Matches by substring of the GameObject name among active sub screens, so "ShopScreen"
	/// matches any active sub screen whose name contains that text.
	/// </summary>
	public bool sub_screen_is_showing(string subscreen)
	{
		for (int list_index = 0; list_index < m_sub_screen_gameobjects.Count; list_index++)
		{
			if(m_sub_screen_gameobjects[list_index] == null || !m_sub_screen_gameobjects[list_index].activeInHierarchy)
			{
				continue;
			}
			if(m_sub_screen_gameobjects[list_index].name.Contains(subscreen))
			{
				return true;
			}
		}

		return false;
	}
	
	/// <summary>
	/// Returns true when the back press was consumed. The first handler that applies wins: a
	/// tutorial bubble closes before a popup, a popup before a sub screen, and so on down the
	/// chain.
	/// </summary>
	private bool try_close_misc_popup_from_hardware_back()
	{
		if(TutorialManager.Instance.is_tutorial_showing())
		{
			// When the tutorial refuses to dismiss, the exit screen is toggled instead. Tutorial
			// effects are switched off while the exit screen is visible and back on when it hides.
			if(!TutorialManager.Instance.dismiss_tutorial())
			{
				TutorialManager.Instance.toggle_tutorial_fx(!toggle_exit_screen());
			}
			return true;
		}
		
		if(PopupUIManager.Instance.dismiss_top_popup_from_hardware_back())
		{
			return true;
		}
		
		// Closes only the first active sub screen in registration order, so each press closes one
		// sub screen.
		for (int list_index = 0; list_index < m_sub_screen_gameobjects.Count; list_index++)
		{
			if (m_sub_screen_gameobjects[list_index] != null && m_sub_screen_gameobjects[list_index].activeInHierarchy)
			{
				PuzzleGroupStyleSelector.show_pages(true);
				NGUITools.SetActive(m_sub_screen_gameobjects[list_index], false);
				return true;
			}
		}
		
		// Hints and enlarged puzzle textures are handled only when the main screen is not showing.
		if (!m_main_screen.gameObject.activeInHierarchy)
		{
			if (HintManager.Instance.is_hint_showing())
			{
				HintManager.Instance.try_close_misc_hint_from_hardware_back();
				return true;
			}
			
			var t_btn = PuzzleUIManager.Instance.current_enlarged_texture_button;
			if(t_btn != null)
			{
				PuzzleUIManager.Instance.texture_clicked_shrink(t_btn);
				return true;
			}
		}
		
		// As a last resort, any external subscriber consumes the press, which stops it from
		// reaching the exit screen or the main-screen switch.
		if(hardware_button_pressed_event != null)
		{
			hardware_button_pressed_event();
			return true;
		}
		
		return false;
	}
	
	private bool is_screen_active(PanelScreenTypes screen_type)
	{
		var index = (int) screen_type;
		return m_screen_game_objects.is_index_valid(index)
			&& m_screen_game_objects[index].activeInHierarchy;
	}
	
	// Activates the passed in screen while deactivating any other main screens
	public void switch_to_core_screen(PanelScreenTypes screen_type, bool reset_timer = true)
	{
		// Only acts for a core type whose slot holds a live object. The daily regen check below
		// runs either way, even when the main screen was already showing.
		if (MathHelper.within((int)screen_type, 0, (int) PanelScreenTypes.MAIN_PANEL_SIZE) && m_screen_game_objects[(int)screen_type])
		{
			var deactivated_screen = default(GameObject);
			
			// Finde the screen that will be deactivated
			for (var index = 0; index < (int) PanelScreenTypes.MAIN_PANEL_SIZE; index++)
			{
				if (index != (int)screen_type
				&& m_screen_game_objects[index]
				&& m_screen_game_objects[index].activeInHierarchy)
				{
					deactivated_screen = m_screen_game_objects[index];
					break;
				}
			}
			
			if (deactivated_screen != m_screen_game_objects[(int)screen_type])
			{	
				// Entering the puzzle screen, or passing reset_timer false as late_init does,
				// leaves the solution idle timer alone.
				if (reset_timer && screen_type != PanelScreenTypes.PuzzleScreen)
				{
					m_solution_ui_manager.reset_idle_timer(null);
				}
				
				switch_screen_gameobjects(deactivated_screen, m_screen_game_objects[(int)screen_type]);
			}
			
			// m_debug_menu exists only in debug builds.
			if (m_debug_menu != null)
			{
				m_debug_menu.refresh();
			}
		}
		
		if (screen_type == PanelScreenTypes.MainScreen && MonoBehaviourSingleton<CoinRegenManager>.Instance.RegenType == CoinRegenManager.RegenTypes.Daily && MonoBehaviourSingleton<CoinRegenManager>.Instance.can_collect_reward())
		{
			show_daily_regen_dialog();
		}
	}
	
	/// <summary>
	/// Activates the target before deactivating the source, so the new screen's enable events fire
	/// while the old one is still active. Equal arguments, including two nulls, do nothing.
	/// </summary>
	public static void switch_screen_gameobjects(GameObject from, GameObject to)
	{
		if (to == from)
		{
			return;
		}
		
		if (to != null)
		{
			UnityHelper.set_active_ignoring_tag(to, KEEP_OFF_TAG);
		}
		
		if (from != null)
		{
			NGUITools.SetActive(from, false);
		}
	}
	
	void on_panel_enabled(PanelScreenTypes screen_that_was_enabled, bool is_subscreen)
	{
		if(is_subscreen)
		{
			// The change event fires only on a real change, while s_sub_screen_activated_event
			// fires on every enable, even of the current sub screen.
			if(m_current_sub_screen != screen_that_was_enabled)
			{
				m_current_sub_screen = screen_that_was_enabled;
				if(s_core_screen_and_sub_screen_when_sub_screen_changes_event != null)
				{
					s_core_screen_and_sub_screen_when_sub_screen_changes_event(m_current_core_screen, m_current_sub_screen);
				}
			}
			
			if(s_sub_screen_activated_event != null)
			{
				s_sub_screen_activated_event(screen_that_was_enabled);
			}
		}
		else
		{
			// Core events fire only when the core screen actually changes. Entering MainScreen
			// also raises s_switch_to_main_menu_event, after s_switch_main_panels_event.
			if(m_current_core_screen != screen_that_was_enabled)
			{
				m_current_core_screen = screen_that_was_enabled;
				if(s_switch_main_panels_event != null)
				{
					s_switch_main_panels_event(m_current_core_screen);
				}
				
				if(screen_that_was_enabled == PanelScreenTypes.MainScreen)
				{
					if(s_switch_to_main_menu_event != null)
					{
						s_switch_to_main_menu_event();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Core screen disables are ignored. For sub screens the deactivated event always fires, but
	/// the tracked sub screen resets to None only if it is the one closing. For example, with Shop
	/// then Settings enabled, disabling Shop leaves Settings current.
	/// </summary>
	void on_panel_disabled(PanelScreenTypes screen_that_was_disabled, bool is_subscreen)
	{
		if(is_subscreen)
		{
			if(s_sub_screen_deactivated_event != null)
			{
				s_sub_screen_deactivated_event(screen_that_was_disabled);
			}

			if(m_current_sub_screen == screen_that_was_disabled)
			{
				m_current_sub_screen = PanelScreenTypes.None;
				if(s_core_screen_and_sub_screen_when_sub_screen_changes_event != null)
				{
					s_core_screen_and_sub_screen_when_sub_screen_changes_event(m_current_core_screen, m_current_sub_screen);
				}
			}
		}
	}
	
	void handle_background_rotating(PanelScreenTypes switched_to_this_screen)
	{
		// The rotation component is searched for again on each call until it is found. If none
		// exists under the anchor, ShouldBackgroundRotate is left unchanged.
		if(m_rotating_background == null)
		{
			m_rotating_background = m_background_anchor.GetComponentInChildren<AutomaticRotation>();
		}
		
		if(m_rotating_background != null)
		{
			ShouldBackgroundRotate = (switched_to_this_screen == PanelScreenTypes.MainScreen);
			m_rotating_background.Rotating = ShouldBackgroundRotate;
		}
	}
	
	/// <summary>
	/// The amount is not used; the popup opens only while the main screen is active and the regen
	/// type is daily.
	/// </summary>
	void on_coins_ready_listener(int amount)
	{
		if (is_screen_active(PanelScreenTypes.MainScreen)
		&& MonoBehaviourSingleton<CoinRegenManager>.Instance.RegenType == CoinRegenManager.RegenTypes.Daily)
		{
			show_daily_regen_dialog();
		}
	}

	/// <summary>
	/// Does nothing when the popup manager is missing or the returned popup is not a
	/// PopupDailyCoinRegen. The other show helpers below follow the same pattern.
	/// </summary>
	public void show_daily_regen_dialog()
	{
		if (PopupUIManager.Instance != null)
		{
			var regen_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.DailyCoinRegen) as PopupDailyCoinRegen;
			if (regen_popup != null)
			{
				regen_popup.show();
			}
		}
	}
	
	public void show_no_internet_dialog()
	{
		show_error_message("Internet Connection Required");
	}
	
	public void show_no_internet_coin_regen_dialog()
	{
		show_error_message("Enable Internet\nFor Free Gifts");
	}
	
	public void show_error_message(string error_message)
	{
		if (PopupUIManager.Instance != null)
		{
			var error_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.ErrorMessage) as PopupError;
			if (error_popup != null)
			{
				error_popup.show(error_message);
			}
		}
	}
		
	public void show_theme_message(string message, Theme theme, bool goto_theme_shop)
	{
		if (PopupUIManager.Instance != null)
		{
			var theme_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.ThemeMessage) as PopupTheme;
			if (theme_popup != null)
			{
				theme_popup.show(message, theme, goto_theme_shop);
			}
		}
	}

	public void refresh_theme_screen()
	{
		if (m_theme_screen != null)
		{
			m_theme_screen.refresh();
		}
	}

	public void show_sale_popup()
	{
		PopupUIManager.Instance.show_popup(PopupBase.PopupType.CoinSale);
	}

	public bool is_internet_available()
	{
		return NetworkStateManager.isConnected;
	}
	
	private void intialize_shop_screen()
	{
		// The shop and theme screens are registered only on the first call; later calls do
		// nothing.
		if (m_shop_screen == null)
		{
			m_shop_screen = UnityHelper.instantiate_singleton<ShopScreen>(UIPrefabReferences.ShopScreen, string.Empty, 5);
			// The theme page goes in ahead of the shop, so back closes it first.
			if (m_theme_screen != null)
				register_display_object(m_theme_screen.gameObject, PanelScreenTypes.ThemeSubScreen, false);
			register_display_object(m_shop_screen.gameObject, PanelScreenTypes.ShopSubScreen, false);
			m_shop_screen.init();
		}
	}
	
	public void open_shop([Optional, DefaultParameterValue(ShopScreen.ShopPage.IAPShopScreen)] ShopScreen.ShopPage page)
	{
		intialize_shop_screen();
		
		// The theme page initialises the theme screen once and shows it refreshed; any other page
		// than these three only spawns the shop, which is then neither shown nor switched.
		if(page == ShopScreen.ShopPage.IAPShopScreen)
			m_shop_screen.show_coins_display();
		else if(page == ShopScreen.ShopPage.SpecialsShopScreen)
			m_shop_screen.show_specials_display();
		else if(page == ShopScreen.ShopPage.ThemeShopScreen && m_theme_screen != null)
		{
			m_theme_screen.init();
			NGUITools.SetActive(m_theme_screen.gameObject, true);
			m_theme_screen.refresh();
		}
	}

	public void open_settings()
	{
		// Here init runs before registration. Later calls just re-activate the existing screen.
		if (m_settings_screen == null)
		{
			m_settings_screen = UnityHelper.instantiate_singleton<SettingsScreen>(UIPrefabReferences.SettingsScreen, string.Empty, 5);
			m_settings_screen.init();
			register_display_object(m_settings_screen.gameObject, PanelScreenTypes.SettingsSubScreen, false);
		}

		NGUITools.SetActive(m_settings_screen.gameObject, true);
	}
	
	public void add_external_iap_button(UIExternalIAPButton button, bool close_shop_after = false)
	{
		// Spawns the shop if needed, so external buttons can be added before the shop was ever
		// opened.
		intialize_shop_screen();
		
		var purchase_ux = m_shop_screen.get_purchase_ux();
		if(purchase_ux != null)
		{
			purchase_ux.add_external_iap_button(button);
		}
		
		if(close_shop_after)
		{
			m_shop_screen.dismiss();
		}
	}
	
	public void refresh_shop_iap_buttons()
	{
		// There is nothing to refresh before the shop has been spawned.
		if(m_shop_screen != null)
		{
			m_shop_screen.refresh_iap_buttons();
		}
	}
}
