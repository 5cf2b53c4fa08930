/*
 * Presents the current IAP sale. It reads price and coin amount from the sale offer and hands the
 * offer to PurchaseUX. While open it listens for purchase success and app resume, and either one
 * dismisses it. Opening also pauses a running platinum timer and hides the banner ad unless the ad
 * disabler is bought; dismissal reverses both.
 */
using UnityEngine;

public class PopupSale : PopupBase {
	[SerializeField] private PurchaseUX m_purchase_ux;
	[SerializeField] private UILabel m_amount_label;
	[SerializeField] private UILabel m_price_label;
	
	private IAPOffer m_sale_offer;

	public override void  init() {
		fill_in_price_information();
	}
	
	private void fill_in_price_information() {
		// With no current sale nothing is filled and m_sale_offer keeps its previous value.
		if (IAPManager.Instance.CurrentSale == null) {
			return;
		}
		m_sale_offer = SalesManager.CurrentSaleOffer;

		m_price_label.text = m_sale_offer.Price + "!";

        var consumables = m_sale_offer.consumable_info;
        int coin_amount = 8888;
        // The coin count comes from the "Coins" entry, or else from "CoinsVariable".
        if (!consumables.TryGetValue("Coins", out coin_amount))
        {
            consumables.TryGetValue("CoinsVariable", out coin_amount);
        }

        m_amount_label.text = string.Format("GET {0} COINS FOR", coin_amount);
	}
	
	private void purchase_successful(IAPOffer offer) {
		dismiss();
	}

	protected override void on_show_start() {
		if(m_sale_offer == null) {
			init();
		}
		// If the sale has ended by show time, the popup dismisses itself instead.
		if (IAPManager.Instance.CurrentSale != null) {
			m_purchase_ux.init(m_sale_offer);
			NGUITools.SetActiveChildren(gameObject,false);
			fill_in_price_information();
			NGUITools.SetActiveChildren(gameObject,true);
			IAPManager.Instance.on_purchase_successful_event += purchase_successful;
			if (PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode) {
				PuzzleGroupManager.Instance.stop_platinum_timer();
			}
			if(!AdSystem4Pics.is_ad_disabler_purchased()) {
				AdSystem.hide_banner();
			}
			// The resume handler is removed at dismiss end and the purchase handler at dismiss
			// start.
			SessionManager.OnApplicationResumeEvent += on_resume;
		} else {
			dismiss();
		}
	}

    private void on_resume(bool restart)
    {
        dismiss();
    }

    protected override void on_dismiss_start() {
		IAPManager.Instance.on_purchase_successful_event -= purchase_successful;
	}

	protected override void on_dismiss_end() {
		SessionManager.OnApplicationResumeEvent -= on_resume;
		if (PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode) {
			PuzzleGroupManager.Instance.start_platinum_timer();
		}
		// The banner returns only if the ad disabler is not bought and the main screen is active
		// in the hierarchy.
		if(!AdSystem4Pics.is_ad_disabler_purchased() && GameUIManager.MainScreen.gameObject.activeInHierarchy) {
			AdSystem.show_banner();
		}
	}
}
