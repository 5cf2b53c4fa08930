/*
 * Permanent entitlement that unlocks every puzzle group. The purchased flag is a static field
 * shared by all instances; OnEnable loads it from the save key during play, and unlock sets it.
 * Both the purchase and update paths call unlock, and subscribers to s_purchase_completed_event
 * are notified after the groups unlock.
 */
using System;
using UnityEngine;

[IAPOfferActionName( "UnlockAllGroups" )]
public class IAPOfferUnlockAllGroups : IAPOfferActionEntitlement
{
	#region Constants

	private const string IAP_UNLOCKALGROUPS_SAVE_KEY = "UNLOCKALLGROUPS::iap_purchased";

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
			s_has_purchased = (SaveSystem.get_bool( IAP_UNLOCKALGROUPS_SAVE_KEY ));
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
		SaveSystem.set_bool( IAP_UNLOCKALGROUPS_SAVE_KEY, true );
		// The flag is set before the event fires, so handlers that read HasPurchased already see
		// true.
		s_has_purchased = true;

		PuzzleGroupManager.Instance.unlock_all_groups();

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
		return "Unlock All Puzzle Groups";
	}

	/// <summary>
	/// Unlike unlock_from_update, the purchase path also plays the success sound and writes the
	/// game state to storage.
	/// </summary>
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
