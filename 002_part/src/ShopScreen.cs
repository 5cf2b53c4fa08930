/*
 * Runs the shop screen, switching between the coins and specials displays. It records the visible
 * page in a static property and reports it through a static event. init loads the IAP product list
 * into the purchase UX, subscribes to sub-screen activation events, and removes buttons based on
 * platform and AB variables. Each time the shop sub-screen activates, products are repopulated and
 * the sale or default offer display is chosen; when it deactivates, the page resets to None.
 */
using UnityEngine;
using System.Linq;

public class ShopScreen : MonoBehaviour
{
	public enum ShopPage
	{
		None,
		IAPShopScreen,
		SpecialsShopScreen,
		ThemeShopScreen,
	}

	public enum EntrySource
	{
		MainScreen,
		PuzzleScreen,
		PopupCoinSale,
		PopupHintShop,
		PopupLockedGroup,
	}

	/// <summary>
	/// Static, so any code can read the visible page; it is None after the shop sub-screen
	/// deactivates.
	/// </summary>
	public static ShopPage CurrentShopPage { get; private set; }
	public static EntrySource ShopEntrySource { get; set; }
	/// <summary>
	/// Raised after CurrentShopPage changes, carrying the new page.
	/// </summary>
	public static event System.Action<ShopPage> s_shop_screen_activated;

	
	[SerializeField] private GameObject m_coins_display;
	public GameObject CoinsDisplayObject { get { return m_coins_display; } }
	[SerializeField] private GameObject m_specials_display;
	public GameObject SpecialsDisplayObject { get { return m_specials_display; } }

	[SerializeField] private PurchaseUX m_purchase_ux;
	[SerializeField] private GameObject m_restore_button;
	[SerializeField] private GameObject[] m_free_coin_buttons;
	[SerializeField] private UIGrid m_button_grid;
	[SerializeField] private GameObject m_hint_buttons;
	[SerializeField] private GameObject m_hint_counter;
	[SerializeField] private UILabel m_hint_counter_label;
	[SerializeField] private GameObject m_remove_timers_button;
	[SerializeField] private GameObject m_watch_videos_button;
	[SerializeField] private GameObject m_default_offer_display;
	[SerializeField] private GameObject m_tapjoy_sale_offer_display;


	// for now, dismissing the shop screen takes us right back to the pager.
	public void dismiss()
	{
		// Restores the group pages before hiding the shop.
		PuzzleGroupStyleSelector.show_pages(true);
		gameObject.SetActive(false);
	}

	public void show_coins_display()
	{
		// Activates the screen only when it is not already active in the hierarchy.
		if (!gameObject.activeInHierarchy)
		{
			NGUITools.SetActive(this.gameObject, true);
		}
		NGUITools.SetActive(m_coins_display, true);
		m_purchase_ux.refresh();
		NGUITools.SetActive(m_specials_display, false);
		// Set before the event fires, so listeners reading CurrentShopPage see the new page.
		CurrentShopPage = ShopPage.IAPShopScreen;
		if (s_shop_screen_activated != null)
		{
			s_shop_screen_activated(CurrentShopPage);
		}
	}

	public void show_specials_display()
	{
		if (!gameObject.activeInHierarchy)
		{
			NGUITools.SetActive(this.gameObject, true);
		}
		NGUITools.SetActive(m_specials_display, true);
		m_purchase_ux.refresh();
		NGUITools.SetActive(m_coins_display, false);
		CurrentShopPage = ShopPage.SpecialsShopScreen;
		if (s_shop_screen_activated != null)
		{
			s_shop_screen_activated(CurrentShopPage);
		}
	}

	public void init()
	{
		// Passes the manager's products as an array through LINQ; the activation listener
		// repopulates this list later.
		m_purchase_ux.init(IAPManager.Instance.ToArray());
		GameUIManager.s_sub_screen_activated_event += on_sub_screen_activated_listener;
		GameUIManager.s_sub_screen_deactivated_event += on_sub_screen_deactivated_listener;

		// Amazon has no free coin ads needed for the UX
		if (Platforms.IsAmazon)
		{
			// Each button is destroyed and its slot nulled, so later loops skip it.
			for (int i = 0; i < m_free_coin_buttons.Length; i++)
			{
				if (m_free_coin_buttons[i] != null)
				{
					Object.DestroyImmediate(m_free_coin_buttons[i]);
					m_free_coin_buttons[i] = null;
				}
			}
			if (m_button_grid != null)
			{
				Vector3 pos = m_button_grid.gameObject.transform.localPosition;
				// Moves the grid left by half a cell, so a cellWidth of 200 gives x = -100 with y
				// and z kept; the grid then lays out two buttons per line.
				m_button_grid.gameObject.transform.localPosition = new Vector3(-m_button_grid.cellWidth / 2f, pos.y, pos.z);
				m_button_grid.maxPerLine = 2;
				m_button_grid.Reposition();
			}
		}

		// disable the watch videos button if video ads are not enabled
		if (!ABVariables.VIDEO_ADS_ENABLED.Value && m_watch_videos_button != null)
		{
			m_watch_videos_button.SetActive(false);
		}

		// The button stays unless a comma-separated TIME_GATE_SETUP entry parses to -1. For
		// example, "3,-1,5" finds -1 and stops the loop, while entries that are not integers are
		// ignored.
		bool remove_timer_button_should_be_enabled = true;
		string group_list_ad_timer_locations_str = ABVariables.TIME_GATE_SETUP.Value;
		if (!string.IsNullOrEmpty(group_list_ad_timer_locations_str))
		{
			string[] group_list_ad_timer_locations_array = group_list_ad_timer_locations_str.Split(',');
			for (int i=0; i < group_list_ad_timer_locations_array.Length; ++i)
			{
				int id;
				if (int.TryParse(group_list_ad_timer_locations_array[i], out id) && id == -1)
				{
					remove_timer_button_should_be_enabled = false;
					break;
				}
			}
		}

		if (!remove_timer_button_should_be_enabled)
		{
			// Destroy is deferred to the end of the frame, unlike the DestroyImmediate calls here.
			GameObject.Destroy(m_remove_timers_button);
		}

		// destroy the restore ddestroyption in amazon
		if (Platforms.IsAmazon)
		{
			GameObject.DestroyImmediate(m_restore_button);
		}

		// Without the new hint flow, destroy the hint UI elements
		if (!ABVariables.NEW_HINT_FLOW_ENABLED.Value)
		{
			// With the flag off, the hint UI is removed; otherwise the counter label is registered
			// as the Hints HUD element.
			GameObject.DestroyImmediate(m_hint_buttons);
			GameObject.DestroyImmediate(m_hint_counter);
		}
		else
		{
			if( m_hint_counter_label != null )
				HUDUIManager.Instance.register_hud_element(m_hint_counter_label,HUDUIManager.HudElements.Hints);
		}


	}

	void on_sub_screen_activated_listener(GameUIManager.PanelScreenTypes screen_type)
	{
		// Both listeners ignore every screen type except ShopSubScreen.
		if (screen_type != GameUIManager.PanelScreenTypes.ShopSubScreen)
		{
			return;
		}
		// The product list is rebuilt each time the shop is shown.
		m_purchase_ux.populate(IAPManager.Instance.ToArray());
		bool is_sale_active = SalesManager.Instance.is_sale_active(SalesManager.SaleType.TapjoySale);
		// Exactly one of the two offer displays ends up active.
		NGUITools.SetActive(m_default_offer_display, !is_sale_active);
		NGUITools.SetActive(m_tapjoy_sale_offer_display, is_sale_active);
	}

	void on_sub_screen_deactivated_listener(GameUIManager.PanelScreenTypes screen_type)
	{
		if (screen_type != GameUIManager.PanelScreenTypes.ShopSubScreen)
		{
			return;
		}
		CurrentShopPage = ShopPage.None;
	}

	private void show_tapjoy_offerwall()
	{
		SongAdLogic.show_tapjoy("OfferWallShopScreen");
	}

	private void show_flurry_video()
	{
		SongAdLogic.show_video(SongAdLogic.VideoRewardTypes.Coins);
	}

	public PurchaseUX get_purchase_ux()
	{
		return m_purchase_ux;
	}

	/// <summary>
	/// Makes the same refresh call that both show methods make.
	/// </summary>
	public void refresh_iap_buttons()
	{
		m_purchase_ux.refresh();
	}
}
