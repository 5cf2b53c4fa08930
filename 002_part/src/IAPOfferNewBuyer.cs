using UnityEngine;
using System;


[IAPOfferActionNameAttribute("NewBuyer")]
public class IAPOfferNewBuyer : IAPOfferActionEntitlement
{
	public const String NEW_BUYER_PURCHASED = "AdSystem::NewBuyerPurchased";
	private const int COIN_AMOUNT = 2000;

	// -----------------------------------------------------------------------------

	private static bool s_has_purchased = false;

	// Has purchase prevents all ads - not just interstitials
	public static bool HasPurchased
	{
		get{ return s_has_purchased; }
	}

	// -----------------------------------------------------------------------------

	private void OnEnable()
	{
		// Skipped outside play mode so editor enabling does not read or write save data.
		if ( Application.isPlaying )
		{
			if ( SaveSystem.has_key( NEW_BUYER_PURCHASED ) )
			{
				// The player has already purchased, restore the state
				s_has_purchased = SaveSystem.get_bool( NEW_BUYER_PURCHASED, false );
			}
			else
			{
				// This is the player's first time.  Create the save data.
				SaveSystem.set_bool( NEW_BUYER_PURCHASED, s_has_purchased );
			}
		}
	}

	// -----------------------------------------------------------------------------


	public override bool initialize( string val )
	{
		return true;
	}

	public static void unlock()
	{
		// Read before setting the flag so the coin bonus is given only on the first unlock, even
		// if unlock_from_update repeats it.
		bool waspurchased = SaveSystem.get_bool ( NEW_BUYER_PURCHASED, false );
		SaveSystem.set_bool ( NEW_BUYER_PURCHASED, true );	
		s_has_purchased = true;

		GameUIManager.Instance.refresh_shop_iap_buttons();

		AdSystem4Pics.purchase_ad_disabler();
		GameUIManager.MainScreen.destroy_monetary_hud_buttons();

		//unlock all puzzle groups from wait timer
		PuzzleGroupManager.Instance.unlock_all_groups();

		if(!waspurchased) //only give coins if they haven't purchased previously
		{
			// COIN_AMOUNT is 2000 coins, granted once per save.
			PlayerResourceManager.Instance.gain_currency(COIN_AMOUNT, false, false, PlayerResourceManager.CurrencyGainSource.IAP);
		}
	}
	
	public override bool unlock_from_update()
	{
		unlock ();
		return true;
	}

	public override string get_entitlement_description()
	{
		return "Remove advertisements";
	}

	public override void unlock_from_purchase()
	{
		unlock ();
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		SaveSystem.save_game_state();
	}

	protected override bool is_entitlement_unlocked()
	{
		return s_has_purchased;
	}
}
