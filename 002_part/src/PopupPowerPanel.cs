/*
 * Offers one power for use. show stores the power type; on_show_start reads cost, description and
 * free uses from PowerManager and sets two flags. on_show_end uses those flags to choose between
 * the default and out-of-coins layouts and to show the confirm button. It also activates only the
 * piece objects tagged with the current type. The buttons use the power, open the coin shop or
 * request free coins, each dismissing the popup.
 */
using UnityEngine;

public class PopupPowerPanel : PopupBase {
	[SerializeField]
	private GameObject m_default_layout;
	[SerializeField]
	private GameObject m_out_of_coins_layout;
	[SerializeField]
	private GameObject m_out_of_coins_sublayout;
	[SerializeField]
	private GameObject m_confirm_button;
	[SerializeField]
	private UILabel m_cost_label;
	[SerializeField]
	private UILabel m_free_cost_label;
	[SerializeField]
	private UILabel m_description_label;
	[SerializeField]
	private PowerPanelPieceDescription[] m_power_panel_pieces;

	private PowerBase.PowerType m_current_power_type = PowerBase.PowerType.None;
	/// <summary>
	/// Both flags start true and keep their last values if PowerManager.Instance is null when
	/// showing starts.
	/// </summary>
	private bool m_can_use_power = true;
	private bool m_can_afford_power = true;

	public void show(PowerBase.PowerType power_type) {
		m_current_power_type = power_type;
		show();
	}

	protected override void on_show_start() {
		if (PowerManager.Instance != null) {
			PowerBase current_power = PowerManager.Instance.get_power(m_current_power_type);
			m_cost_label.text = current_power.currency_cost.ToString();
			m_can_afford_power = true;
			if (m_description_label) {
				m_description_label.text = current_power.power_description_string;
			}

			m_cost_label.gameObject.SetActive(current_power.FreePowerUsesRemaining <= 0);
			m_free_cost_label.gameObject.SetActive(current_power.FreePowerUsesRemaining > 0);

			// Free uses take precedence; e.g. 2 remaining shows "2 FREE" and hides the cost label.
			// Otherwise a power that cannot be used hides only the confirm button, while an
			// unaffordable one also switches to the out-of-coins layout.
			if (current_power.FreePowerUsesRemaining > 0) {
				m_can_use_power = true;
				m_free_cost_label.text = current_power.FreePowerUsesRemaining + " FREE";
			}
			else if (!current_power.can_use_power()) {
				m_can_use_power = false;
			}
			else if (!PowerManager.Instance.can_purchase_power(m_current_power_type)) {
				m_can_use_power = false;
				m_can_afford_power = false;
			}
			else {
				m_can_use_power = true;
			}
		}
	}

	protected override void on_show_end() {
		m_out_of_coins_layout.SetActive(!m_can_afford_power);
		// The default layout is shown whenever the out-of-coins layout is not active in the
		// hierarchy, which also covers a case where it was activated but an ancestor is inactive.
		m_default_layout.SetActive(!m_out_of_coins_layout.activeInHierarchy);
		m_confirm_button.SetActive(m_can_afford_power && m_can_use_power);
		m_out_of_coins_sublayout.SetActive(!m_can_afford_power);

		// Each related object is active only if its piece's power type equals the current one;
		// null entries are skipped.
		for (int i = 0; i < m_power_panel_pieces.Length; i++) {
			for (int j = 0; j < m_power_panel_pieces[i].m_related_gameobjects.Length; j++) {
				if (m_power_panel_pieces[i].m_related_gameobjects[j]) {
					m_power_panel_pieces[i].m_related_gameobjects[j].SetActive(m_power_panel_pieces[i].m_power_type == m_current_power_type);
				}
			}
		}
	}

	// Method is on a button
	public void use_power() {
		// Purchase ability is checked again on tap; the sound plays only when use_power reports
		// success, and the popup closes either way.
		if (PowerManager.Instance.can_purchase_power(m_current_power_type)) {		
			if (PowerManager.Instance.use_power(m_current_power_type)) {
				SoundManager.play_sound_static(SoundItem.SoundEnum.USE_POWER);
			}
		}
		dismiss();
	}

	// Method is on a button
	private void open_shop() {
		dismiss();
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
	}

	// Method is on a button
	private void free_coins() {
		dismiss();
		SongAdLogic.on_free_coins_button_click("OfferWallPowerPanel");
	}

	[System.Serializable]
	private class PowerPanelPieceDescription {
		public GameObject[] m_related_gameobjects;
		public PowerBase.PowerType m_power_type = PowerBase.PowerType.None;
	}
}
