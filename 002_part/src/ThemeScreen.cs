/*
 * Drives the theme shop list. It collects the UIThemeButton children once, refresh() binds each
 * active button to the theme at the same position, and a click is handled according to the
 * button's theme state: a purchase popup for Buyable, a requirement popup for Locked, and
 * switching theme for Selectable.
 */
using UnityEngine;

public class ThemeScreen : MonoBehaviour {
	public static event System.Action<float> s_purchase_complete_with_price;

	private UIThemeButton[] m_theme_buttons;

	public void init() {
		// The null guard makes sure handlers are subscribed only once; inactive buttons are
		// included.
		if (m_theme_buttons == null) {
			m_theme_buttons = gameObject.GetComponentsInChildren<UIThemeButton>(true);
			for (int i = 0;i < m_theme_buttons.Length;++i) {
				m_theme_buttons[i].m_button_clicked_event += theme_clicked;
			}
		}
	}

	public void refresh() {
		if (m_theme_buttons != null) {
			for (int i = 0;i < m_theme_buttons.Length;++i) {
				// Inactive buttons are skipped. IntValue is set to the button's position, so a
				// Selectable click picks the theme at that index, which means the child order has
				// to match ThemeManager's list.
				if (m_theme_buttons[i] != null && m_theme_buttons[i].gameObject.activeInHierarchy) {
					m_theme_buttons[i].IntValue = i;
					m_theme_buttons[i].init(ThemeManager.get_theme(i));
				}
			}
		}
	}

	private void theme_clicked(UIActionButton button) {
		UIThemeButton theme_button = button as UIThemeButton;
		if (theme_button != null) {
			switch (theme_button.State) {
			case Theme.State.Buyable:
				// Buyable clicks do nothing unless PowerManager.Instance exists; otherwise they
				// open either the priced confirmation or the not-enough-coins popup.
				if (PowerManager.Instance != null) {
					if (PlayerResourceManager.Instance.can_spend_currency_amount(theme_button.Price)) {
						GameUIManager.Instance.show_theme_message(string.Format(PopupTheme.CONFIRM_PURCHASE, theme_button.Price), theme_button.Theme, false);
					} else {
						if (GameUIManager.Instance != null) {
							GameUIManager.Instance.show_theme_message(PopupTheme.NOT_ENOUGH_COINS, theme_button.Theme, false);
						}
					}
				}
				break;
			case Theme.State.Current:
				break;
			case Theme.State.Locked:
				if (GameUIManager.Instance != null) {
					GameUIManager.Instance.show_theme_message(string.Format(PopupTheme.THEME_LOCKED, theme_button.Theme.PlatinumRequirement), theme_button.Theme, false);
				}
				break;
			case Theme.State.Selectable:
				ThemeManager.set_current_theme_index(theme_button.IntValue);
				break;
			}
		}
		// Every click, including one on the current theme, refreshes the buttons and saves the
		// game.
		refresh();
		SaveSystem.save_game_state();
	}
}
