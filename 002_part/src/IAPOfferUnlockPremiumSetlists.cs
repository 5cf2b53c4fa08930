/*
 * Permanent entitlement that unlocks all premium puzzle groups and raises
 * s_purchase_completed_event. The static flag follows the same save-key pattern as the other
 * entitlement offers. Unlike them, unlock itself plays the success sound, so the update path is
 * audible too; the purchase path also plays the sound before saving.
 */
using System;
using UnityEngine;

[IAPOfferActionName( "Setlists" )]
public class IAPOfferUnlockPremiumSetlists : IAPOfferActionEntitlement
{
	#region Constants

	private const string IAP_SETLISTS_SAVE_KEY = "SETLISTS::iap_purchased";

	#endregion
	
	#region Properties

	public static event Action s_purchase_completed_event;

	private static bool s_has_purchased = false;
	public static bool HasPurchased
	{
		get
		{
			return s_has_purchased;
		}
	}


	#endregion
	
	#region Unity Methods

	private void OnEnable()
	{
		if (Application.isPlaying)
		{
			s_has_purchased = (SaveSystem.get_bool( IAP_SETLISTS_SAVE_KEY ));
		}
	}

	#endregion
	#region Interface Methods

	public override bool initialize(string val)
	{
		return true;
			
	}

	#endregion

	#region Action Methods
	
	public static void unlock()
	{
		SaveSystem.set_bool( IAP_SETLISTS_SAVE_KEY, true );
		// Sounds are muted while the premium groups unlock and turned back on before the success
		// sound, so only that sound is heard. The pair must stay balanced, or later sounds stay
		// suppressed.
		SoundManager.SuppressSounds = true;
		PuzzleGroupManager.Instance.unlock_all_premium_groups();
		s_has_purchased = true;

		SoundManager.SuppressSounds = false;
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		GameUIManager.Instance.refresh_shop_iap_buttons();

        // Handlers run after the shop buttons are refreshed and HasPurchased is true.
        if (s_purchase_completed_event != null)
        {
            s_purchase_completed_event();
        }
	}

	public override bool unlock_from_update()
	{
		unlock();
		return true;
	}

	public override string get_entitlement_description()
	{
		return "Unlock All Setlists";
	}
	
	public override void unlock_from_purchase()
	{
		unlock();
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		SaveSystem.save_game_state();
	}
	
	protected override bool is_entitlement_unlocked()
	{
		return s_has_purchased;
	}

	#endregion
}
