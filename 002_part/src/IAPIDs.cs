/// <summary>
/// The offers the code asks for by role; names as in IAPManager's catalogue.
/// </summary>
public static class IAPIDs
{
	public static IAPOffer IAPAdDisabler { get { return IAPManager.Instance.get_offer_by_name("Ad Disabler"); } }
	public static IAPOffer IAPWaitDisabler { get { return IAPManager.Instance.get_offer_by_name("Wait Disabler"); } }
	public static IAPOffer IAPNewBuyerIAP { get { return IAPManager.Instance.get_offer_by_name("StarterPack"); } }
	public static IAPOffer IAPStarterPackA { get { return IAPManager.Instance.get_offer_by_name("StarterPackA"); } }
	public static IAPOffer IAPCoinsTier2SaleID { get { return IAPManager.Instance.get_offer_by_name("Coins Tier2 Sale"); } }
}
