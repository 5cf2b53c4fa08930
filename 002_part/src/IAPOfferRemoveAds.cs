using UnityEngine;
using System;


[IAPOfferActionNameAttribute("RemoveAds")]
public class IAPOfferRemoveAds : IAPOfferActionEntitlement
{
	public const String LEGACY_PRITEZA_AD_DISABLER_PURCHASED = "AdSystem::PritezaAdDisablerPurchased";
	public const String AD_DISABLER_PURCHASED = "AdSystem::AdDisablerPurchased";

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
		// Skipped outside play mode so the editor does not touch save data.
		if ( Application.isPlaying )
		{
			// Read the save data
			if ( SaveSystem.has_key( AD_DISABLER_PURCHASED ) )
			{
				// The player has already purchased the ad disabler, restore the state
				s_has_purchased = SaveSystem.get_bool( AD_DISABLER_PURCHASED, false );
			}
			else
			{
				// Have to check legacy values first, these need to be updated

				if ( SaveSystem.get_bool( LEGACY_PRITEZA_AD_DISABLER_PURCHASED, false ) )
				{
					SaveSystem.delete_key( LEGACY_PRITEZA_AD_DISABLER_PURCHASED );

					s_has_purchased = true;
				}

				// This is the player's first time.  Create the save data.
				SaveSystem.set_bool( AD_DISABLER_PURCHASED, s_has_purchased );
			}
		}
	}
	
	// -----------------------------------------------------------------------------	

	
	public override bool initialize( string val )
	{
		// Nothing to do here
		return true;
	}

	// -----------------------------------------------------------------------------

	public static void unlock()
	{
		// Saved flag and static flag are set before the UI refresh so the shop buttons see the
		// purchased state.
		SaveSystem.set_bool( AD_DISABLER_PURCHASED, true );
		s_has_purchased = true;

		//update menu to unlock no ads IAP
		GameUIManager.Instance.refresh_shop_iap_buttons();

		GameUIManager.MainScreen.destroy_monetary_hud_buttons();
		// The ad system is told last, after the HUD purchase buttons are gone.
		AdSystem4Pics.purchase_ad_disabler();
	}

	// -----------------------------------------------------------------------------

	public override bool unlock_from_update()
	{
		unlock ();
		return true;
	}
	
	public override string get_entitlement_description()
	{
		return "Remove advertisements";
	}

	// -----------------------------------------------------------------------------
		
	public override void unlock_from_purchase()
	{
		// Save to disk after unlock so the flag set inside unlock persists.
		unlock ();
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		SaveSystem.save_game_state();
	}
		
	/// <summary>
	/// Reports the in-memory flag, which is only correct after OnEnable has restored it.
	/// </summary>
	protected override bool is_entitlement_unlocked()
	{
		return s_has_purchased;
	}
}
