/*
 * Grants coins whose amount is looked up in ABVariables under a key stored by initialize, so the
 * amount is read fresh each time it is needed.
 */
using UnityEngine;
using System;


[IAPOfferActionNameAttribute( "CoinsVariable" )]
public class IAPOfferCoinsVariable : IAPOfferActionConsumable
{
	[SerializeField]
	protected string m_offer_lookup_key = String.Empty;

	public override bool initialize( string val )
	{
		m_offer_lookup_key = val;

		// A null or empty key fails initialization.
		return !String.IsNullOrEmpty( m_offer_lookup_key );
	}
	
	public override void unlock_from_purchase()
	{
		PlayerResourceManager.Instance.gain_currency( get_num_consumables(), false, false, PlayerResourceManager.CurrencyGainSource.IAP );
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		SaveSystem.save_game_state();
	}
	
	public override int get_num_consumables()
	{
		return ABVariables.get_iap_reward_amount (m_offer_lookup_key);
	}
}
