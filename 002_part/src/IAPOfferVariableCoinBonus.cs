/*
 * Consumable offer that grants a coin amount looked up by a key supplied at initialization, so one
 * class serves several offers with different amounts.
 */
using UnityEngine;

[IAPOfferActionName( "VariableCoinBonus" )]
public class IAPOfferVariableCoinBonus : IAPOfferActionConsumable
{
	#region Properties

	[SerializeField]
	protected string m_offer_lookup_key = string.Empty;

	#endregion
	
	#region Interface Methods

	public override bool initialize(string val)
	{
		m_offer_lookup_key = val;
		// A null or empty value returns false, which rejects the offer.
		return (!string.IsNullOrEmpty( m_offer_lookup_key ));
	}

	public override void unlock_from_purchase()
	{
		// The amount is looked up through ABVariables at grant time, not stored at initialization.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.gain_currency( get_num_consumables(), false, false, PlayerResourceManager.CurrencyGainSource.IAP );
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		SaveSystem.save_game_state();
	}

	public override int get_num_consumables()
	{
		return ABVariables.get_iap_variable_coin_bonus( m_offer_lookup_key );
	}

	#endregion
}
