/*
 * Fills the label with the current award before showing and collects the reward once dismissal
 * finishes, so any dismissal, including the automatic one on disable, collects it.
 */
using UnityEngine;

public class PopupDailyCoinRegen : PopupBase
{
	[SerializeField] private UILabel m_amount_label;
	[SerializeField] private string m_coin_amount_text = "You've won {0} coins!";

	private void fill_in_award_information()
	{
		m_amount_label.text = string.Format(m_coin_amount_text, CoinRegenManager.Instance.get_current_award_amount());
	}

    protected override void on_show_start()
    {
		fill_in_award_information();
    }

	protected override void on_dismiss_end()
	{
		CoinRegenManager.Instance.collect_reward();
    }
}
