/*
 * Shows a popup about one theme, with its screenshot, a message and a set of buttons picked from
 * the theme's state, and turns the button presses into shop navigation or a coin purchase. show()
 * stores the theme in m_theme_ref, which confirm_purchase and the IAP click handler read later, so
 * show() must run before those. With goto_theme_shop set, only the shop button is shown. Otherwise
 * the confirm or coins button is shown depending on whether the player can pay, and the IAP button
 * appears when neither of those is active.
 */
using UnityEngine;

public class PopupTheme : PopupBase {
	/// <summary>
	/// The {0} placeholders in these strings are filled with string.Format, for example with the
	/// theme price or its platinum requirement in ThemeScreen.
	/// </summary>
	public const string CONFIRM_PURCHASE = "Are you sure you want to purchase this theme for {0} coins?";
	public const string THEME_LOCKED = "You need {0} Platinum Records to unlock this theme!";
	public const string NOT_ENOUGH_COINS = "You need more coins to buy this theme!";
	public const string THEME_UNLOCKED = "{0} Theme Unlocked";
	private const string UNLOCKED_TITLE = "UNLOCKED!";

	[SerializeField]
	private GameObject m_confirm_button;
	[SerializeField]
	private GameObject m_coins_button;
	[SerializeField]
	private GameObject m_locked_button;
	[SerializeField]
	private GameObject m_shop_button;
	[SerializeField]
	private GameObject m_buy_all_themes_button;
	[SerializeField]
	private UILabel m_title_label;
	[SerializeField]
	private UILabel m_message_label;
	[SerializeField]
	private UITexture m_screen_shot;
	[SerializeField]
	private UIExternalIAPButton m_iap_purchase_button;

	/// <summary>
	/// The theme passed to the last show() call; every purchase action below acts on it.
	/// </summary>
	private Theme m_theme_ref;

	public static System.Action<string, string> s_popup_theme_iap_clicked_event = null;

	/// <summary>
	/// The message is set by the caller, and the title depends on the mode: UNLOCKED_TITLE in shop
	/// mode, the theme name otherwise.
	/// </summary>
	public void show(string message, Theme theme, bool goto_theme_shop) {
		show();
		m_theme_ref = theme;
		m_message_label.text = message;
		m_screen_shot.enabled = false;
		m_screen_shot.mainTexture = theme.ScreenShot;
		m_screen_shot.enabled = true;
		if (goto_theme_shop) {
			m_title_label.text = UNLOCKED_TITLE;
			m_shop_button.SetActive(true);
			m_confirm_button.SetActive(false);
			m_coins_button.SetActive(false);
			m_locked_button.SetActive(false);
			m_buy_all_themes_button.SetActive(false);
			if (m_iap_purchase_button != null) {
				m_iap_purchase_button.gameObject.SetActive(false);
			}
		} else {
			m_title_label.text = theme.Name;
			Theme.State state = m_theme_ref.get_state();
			bool can_buy = PlayerResourceManager.Instance.can_spend_currency_amount(m_theme_ref.Price);
			// Buyable and affordable shows confirm, and Buyable but unaffordable shows coins.
			// Locked, Selectable, Current and ComingSoon hide both buttons.
			m_confirm_button.SetActive(state == Theme.State.Buyable && can_buy);
			m_coins_button.SetActive(state == Theme.State.Buyable && !can_buy);
			m_locked_button.SetActive(false);
			if (m_iap_purchase_button != null) {
				// This reads activeInHierarchy, so it reflects the SetActive calls just above as
				// well as whether their parents are active.
				m_iap_purchase_button.gameObject.SetActive(!m_confirm_button.activeInHierarchy && !m_coins_button.activeInHierarchy); //if neither of these two buttons are active
			}
			m_buy_all_themes_button.SetActive(true);
			m_shop_button.SetActive(false);
		}
		
		// This runs in both modes. For example, the theme at index 3 sets the offer string "Buy
		// Theme 3 b".
		setup_theme_iap_offer();
	}

	/// <summary>
	/// The popup is dismissed first. The coin purchase only happens when PowerManager.Instance
	/// exists, but the theme shop opens in every case.
	/// </summary>
	public void confirm_purchase() {
		dismiss();
		if (PowerManager.Instance != null) {
			SoundManager.play_sound_static(SoundItem.SoundEnum.IAP_SUCCESSFUL, 0f);
			// buy_theme saves the owned flag and raises the purchase event only the first time;
			// then the theme becomes current and its price is spent.
			ThemeManager.buy_theme(m_theme_ref);
			ThemeManager.set_current_theme(m_theme_ref);
			PlayerResourceManager.Instance.spend_currency(m_theme_ref.Price, false, false, PlayerResourceManager.CurrencySpendSource.Theme);
		}
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.ThemeShopScreen);
	}

	public void go_to_theme_shop() {
		dismiss();
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.ThemeShopScreen);
	}

    public void go_to_special_iap_shop() {
        dismiss();
        GameUIManager.Instance.open_shop(ShopScreen.ShopPage.SpecialsShopScreen);
    }

	public void buy_coins() {
		dismiss();
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
	}


    private void setup_theme_iap_offer() {
        string theme_iap_offer = "Buy Theme " + ThemeManager.get_theme_index(m_theme_ref) + " b";
        if (m_iap_purchase_button != null) {
            m_iap_purchase_button.set_iap_offer(theme_iap_offer);
            m_iap_purchase_button.m_button_clicked_event += purchase_button_clicked;
        }
    }

    /// <summary>
    /// Removes the IAP button and moves the buy-all button by half its x distance from the removed
    /// button. For example, with origin 0 and buy-all at 2, the gap is 1 and the button is
    /// translated by -1.
    /// </summary>
    private void destroy_theme_iap_offer_button() {
        if (m_iap_purchase_button != null) {
            float origin = m_iap_purchase_button.transform.position.x;
            GameObject.DestroyImmediate(m_iap_purchase_button.gameObject);
            m_iap_purchase_button = null;
            if (m_buy_all_themes_button != null) {
                float diff = (m_buy_all_themes_button.transform.position.x - origin) * 0.5f;
                m_buy_all_themes_button.transform.Translate(-diff, 0.0f, 0.0f);
            }
        }
    }

    /// <summary>
    /// Forwards this popup's ToString() and the theme name to the static listener, if one is set.
    /// </summary>
    private void purchase_button_clicked(UIActionButton button)
    {
        if (s_popup_theme_iap_clicked_event != null)
        {
            s_popup_theme_iap_clicked_event(this.ToString(), m_theme_ref.Name);
        }
    }
}
