/*
 * Shop button for a one-time purchase. After the base refresh, it checks the purchase flag that
 * matches m_iap_type and shows either the buy or the purchased visuals. Once the item is bought,
 * it disables its collider so it can no longer be tapped.
 */
using UnityEngine;

public class UISpecialIAPButton : UIShopButton
{
	[SerializeField] protected GameObject m_buy;
	
	[SerializeField] private GameObject m_purchased;
	
	[SerializeField] private IAPType m_iap_type = IAPType.None;
	
	#region Enums
	public enum IAPType
	{
		None = -1,
		AdRemover,
		WaitRemover,
		BuyAllThemes,
		NewBuyer,
		BuyAllSetlists,
		InfiniteCoins,
		StarterPack,
	}
	#endregion
	
	public override void refresh()
	{
		if(gameObject.activeInHierarchy)
		{
			// The base refresh runs first so its layout and label are in place before the purchase
			// state is applied.
			base.refresh();
			
			bool purchased = false;
			
			// None and BuyAllThemes have no case here, so purchased stays false for them.
			switch(m_iap_type)
			{
			case(IAPType.AdRemover):
				purchased = AdSystem4Pics.is_ad_disabler_purchased();
				break;
			case(IAPType.WaitRemover):
				purchased = PuzzleMain.IsWaitDisablerPurchased;
				break;
			case(IAPType.NewBuyer):
				purchased = IAPOfferNewBuyer.HasPurchased;
				break;
			case(IAPType.BuyAllSetlists):
				purchased = IAPOfferUnlockPremiumSetlists.HasPurchased;
				break;
			case(IAPType.InfiniteCoins):
				purchased = IAPOfferUnlockInfiniteCoins.HasPurchased;
				break;
			case(IAPType.StarterPack):
				purchased = IAPOfferUnlockAllGroups.HasPurchased;
				break;
			}
			
			NGUITools.SetActive(m_buy, !purchased);
			
			NGUITools.SetActive(m_purchased, purchased);
			
			GetComponent<Collider>().enabled = !purchased;
		}
	}
}
