/*
 * Starter pack button. Until the pack is bought, it replaces the base buy state with an
 * availability check and shows the unlock level; for example, a level value of 5 gives "Unlocks at
 * Level 5".
 */
using UnityEngine;

public class UIStarterPackButton : UISpecialIAPButton
{
	[SerializeField] private GameObject m_not_yet_available;
	[SerializeField] private UILabel m_available_level_label;
	private static string m_button_label_text = "Unlocks at Level ";
	public override void refresh()
	{
		if (gameObject.activeInHierarchy) {
			base.refresh();
			// Once the pack is bought, the base's purchased layout is left as it is.
			if (IAPOfferUnlockAllGroups.HasPurchased){
				return;
			}
			if (null != m_not_yet_available){
				NGUITools.SetActive(m_not_yet_available, !StarterPackManager.IsStarterPackAvailable);
			}
			if (null != m_available_level_label){				
				m_available_level_label.text = m_button_label_text + ABVariables.STARTER_PACK_UNLOCK_LEVEL.Value;
			}
			NGUITools.SetActive(m_buy, StarterPackManager.IsStarterPackAvailable);
			
			GetComponent<Collider>().enabled = StarterPackManager.IsStarterPackAvailable;
		}
	}
}
