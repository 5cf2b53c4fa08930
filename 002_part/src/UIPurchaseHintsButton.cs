/*
 * Hint purchase button. Awake reads the pack size and coin price from ABVariables by key and
 * writes them into the two labels. A click either trades coins for hints and raises
 * on_hint_purchase_made_event with this object's name, or opens the IAP page of the shop when the
 * balance is too low.
 */
using UnityEngine;
using System;
public class UIPurchaseHintsButton : UIButtonBase
{
	public static event Action<string> on_hint_purchase_made_event;
	
	#region Variables
	[SerializeField] private UILabel m_amount_label;
	[SerializeField] private UILabel m_cost_label;
	
	[SerializeField] private string m_variable_amount_key = "HintPackages.Package1.Amount";
	[SerializeField] private string m_variable_cost_key = "HintPackages.Package1.Cost";
	
	[SerializeField] private string m_amount_text = "{0} HINTS";
	[SerializeField] private string m_cost_text = "{0} COINS";
	
	private int m_purchase_amount = 10;
	private int m_purchase_cost = 10;
	#endregion
	
	#region Init
	protected override void Awake()
	{
		base.Awake();
		
		// These values replace the field defaults of 10 and 10, so Awake must run before OnClick
		// for the configured price to apply.
		m_purchase_amount = ABVariables.get_int(m_variable_amount_key);
		m_purchase_cost = ABVariables.get_int(m_variable_cost_key);
		
		// Set amount.
		if(m_amount_label != null)
		{
			m_amount_label.text = string.Format(m_amount_text, m_purchase_amount);
		}
		
		// Set cost.
		if(m_cost_label != null)
		{
			m_cost_label.text = string.Format(m_cost_text, m_purchase_cost);
		}
	}
	#endregion
	
	#region Button Logic
	protected override void OnClick()
	{
		// The comparison is >=, so an exact balance is enough: with 10 coins and a cost of 10, the
		// purchase goes through and leaves 0.
		if(MonoBehaviourSingleton<PlayerResourceManager>.Instance.CurrentCurrency >= m_purchase_cost)
		{
			// We can purchase!
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.spend_currency(m_purchase_cost, false, true, PlayerResourceManager.CurrencySpendSource.BuyHints);
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.gain_hints(m_purchase_amount, true, false, PlayerResourceManager.HintGainSource.InGameStore);
			
			if(UIPurchaseHintsButton.on_hint_purchase_made_event != null)
			{
				UIPurchaseHintsButton.on_hint_purchase_made_event(this.name);
			}
		}
		else
		{
			// We don't have enough money. Open the shop screen.
			GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
		}
	}
	#endregion
}
