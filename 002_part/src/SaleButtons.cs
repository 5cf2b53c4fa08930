/*
 * Shows the pulsating sale button only while IAPManager has a current sale; refresh() leaves the
 * button untouched while this object is inactive in the hierarchy.
 */
using UnityEngine;

public class SaleButtons : MonoBehaviour {
    [SerializeField]
    private UIPulsatingObject m_sale_button;

	public void init() {
		m_sale_button.set_initial_values();
		refresh();
	}

	public void refresh() {
		if (gameObject.activeInHierarchy) {
			if (IAPManager.Instance.CurrentSale != null) {
				m_sale_button.gameObject.SetActive(true);
			} else {
				m_sale_button.gameObject.SetActive(false);
			}
		}
	}

	private void show_sale_popup() {
		GameUIManager.Instance.show_sale_popup();
	}
}
