/*
 * Button handler that opens the internal cross-promo popup, or shows the no-internet message when
 * offline.
 */
using UnityEngine;

public class InternalCrossPromoUI : MonoBehaviour
{
	protected PopupBase m_popup_object;
	protected UISprite m_icon_button;
	
	private void promotion_changed()
	{
	}
	
	public void show_cross_promo_popup()
	{
		if (!NetworkStateManager.isConnected)
		{
			PopupMessage.instance.show_no_internet_message();
			return;
		}
		
		m_popup_object = PopupUIManager.Instance.get_popup(PopupBase.PopupType.InternalCrossPromo);
		if(m_popup_object != null)
		{
			m_popup_object.show();
		}
	}
}
