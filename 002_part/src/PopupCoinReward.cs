/*
 * Puts the coin amount into the label's template, so 50 gives "+50 coins!", then shows.
 */
using UnityEngine;

public class PopupCoinReward : PopupTimed
{
	[SerializeField] private UILabel m_label; 
	[SerializeField] private string m_coin_amount_text = "+{0} coins!";

	public void show(int coin_amount)
	{
		this.m_label.text = string.Format(m_coin_amount_text, coin_amount);
		base.show();
	}
}
