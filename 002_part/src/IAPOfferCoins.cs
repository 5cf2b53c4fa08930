/*
 * Grants a fixed number of coins, parsed from the offer's setting string, when a purchase
 * completes; it then plays the success sound and saves the game.
 */
using UnityEngine;
using System;


[IAPOfferActionNameAttribute( "Coins" )]
public class IAPOfferCoins : IAPOfferActionConsumable
{
	[SerializeField]
	private int m_coins_to_give = 0;

	public override bool initialize( string val )
	{
		// Text that is not a number fails, and m_coins_to_give is left at 0.
		return Int32.TryParse( val, out m_coins_to_give );
	}

	public override void unlock_from_purchase()
	{
		PlayerResourceManager.Instance.gain_currency( m_coins_to_give, false, false, PlayerResourceManager.CurrencyGainSource.IAP );
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		SaveSystem.save_game_state();
	}

	public override int get_num_consumables()
	{
		return m_coins_to_give;
	}
}
