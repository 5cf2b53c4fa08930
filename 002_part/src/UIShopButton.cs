/*
 * Coin-pack shop button. On each enable or explicit refresh, it switches between its default and
 * sale layouts depending on whether a coin sale is running, and shows the coin amount as its
 * label. During a sale, it also fills the bonus labels from the offer's VariableCoinBonus entry.
 */
using UnityEngine;

public class UIShopButton : UIActionButtonWithIAPOffer
{
	#region Variables
	[SerializeField] protected GameObject m_default_layout = null;
	[SerializeField] protected GameObject m_sale_layout = null;
	
	[SerializeField] protected GameObject m_sale_bonus_labels_only_parent = null;
	
	[SerializeField] protected bool m_set_label_text_to_coin_amount = true;
	
	protected UILabel[] m_sale_bonus_labels = new UILabel[0];
	
	public float Price {get;set;}
	
	public float CoinAmount {get;set;}
	#endregion
	
	#region Init
	protected override void Awake() 
	{
		if(m_sale_bonus_labels_only_parent != null)
		{
			// The true argument also collects labels from inactive children.
			m_sale_bonus_labels = m_sale_bonus_labels_only_parent.GetComponentsInChildren<UILabel>(true);
		}
	}
	
	void OnEnable()
	{
		refresh();
	}
	
	public virtual void refresh()
	{
		if(gameObject.activeInHierarchy)
		{
			bool is_sale_active = MonoBehaviourSingleton<SalesManager>.Instance.is_sale_active(SalesManager.SaleType.CoinSale);
			NGUITools.SetActive(m_default_layout, !is_sale_active);
			NGUITools.SetActive(m_sale_layout, is_sale_active);
			
			if(m_set_label_text_to_coin_amount)
			{
				// The cast truncates, so 1250.9 coins shows as "1250".
				LabelText = ((int)CoinAmount).ToString();
			}
			
			if(is_sale_active && Offer != null && m_sale_bonus_labels.Length > 0)
			{
				var ci = Offer.consumable_info;
				int coin_bonus;
				// If the offer has no VariableCoinBonus entry, the bonus labels keep their current
				// text.
				if(ci.TryGetValue("VariableCoinBonus", out coin_bonus))
				{
					foreach(var label in m_sale_bonus_labels)
					{
						label.text = coin_bonus.ToString();
					}
				}
			}
		}
	}
	#endregion
}
