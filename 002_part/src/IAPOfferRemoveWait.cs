/*
 * Keeps a purchased flag that turns off the wait timer on puzzle groups and saves it in save data.
 * While playing, OnEnable loads the flag and, the first time, moves an older saved key into the
 * current one. unlock sets and saves the flag, refreshes the shop buttons and unlocks all puzzle
 * groups. Both purchases and updates go through unlock, and a purchase also plays the success
 * sound and saves the game state.
 */
using UnityEngine;
using System;


[IAPOfferActionNameAttribute("WaitDisabler")]
public class IAPOfferRemoveWait : IAPOfferActionEntitlement
{
	public const String LEGACY_PRITEZA_WAIT_DISABLER_PURCHASED = "PuzzleMain::PritezaWaitDisablerPurchased";
	public const String WAIT_DISABLER_PURCHASED = "AdSystem::WaitDisablerPurchased";

	// -----------------------------------------------------------------------------

	private static bool s_has_purchased = false;

	/// <summary>
	/// Backed by a static field, so all instances share the same value.
	/// </summary>
	public static bool HasPurchased
	{
		get{ return s_has_purchased; }
	}
	
	// -----------------------------------------------------------------------------	
	
	private void OnEnable()
	{
		if ( Application.isPlaying )
		{
			// Read the save data
			if ( SaveSystem.has_key( WAIT_DISABLER_PURCHASED ) )
			{
				s_has_purchased = SaveSystem.get_bool( WAIT_DISABLER_PURCHASED, false );
			}
			else
			{
				// There is no current key yet. A true older key is deleted and its value carried
				// over, and the current key is written either way, so this branch runs only once.
				if ( SaveSystem.get_bool( LEGACY_PRITEZA_WAIT_DISABLER_PURCHASED, false ) )
				{
					SaveSystem.delete_key( LEGACY_PRITEZA_WAIT_DISABLER_PURCHASED );

					s_has_purchased = true;
				}

				SaveSystem.set_bool( WAIT_DISABLER_PURCHASED, s_has_purchased );
			}
		}
	}
	
	// -----------------------------------------------------------------------------	

	
	public override bool initialize( string val )
	{
		return true;
	}
	
	// -----------------------------------------------------------------------------
	
	public static void unlock()
	{
		SaveSystem.set_bool( WAIT_DISABLER_PURCHASED, true );
		s_has_purchased = true;

		//update menu to unlock no wait IAP
		GameUIManager.Instance.refresh_shop_iap_buttons();

		//unlock puzzlegroups in shuffler that do have a finite timer
		PuzzleGroupManager.Instance.unlock_all_groups();
	}
	
	// -----------------------------------------------------------------------------

	public override bool unlock_from_update()
	{
		unlock ();
		return true;
	}

	public override string get_entitlement_description()
	{
		return "Remove Wait Timer";
	}

	// -----------------------------------------------------------------------------
	
	public override void unlock_from_purchase()
	{
		unlock ();
		SoundManager.play_sound_static( SoundItem.SoundEnum.IAP_SUCCESSFUL );
		SaveSystem.save_game_state();
	}

	// -----------------------------------------------------------------------------
	
	protected override bool is_entitlement_unlocked()
	{
		return s_has_purchased;
	}
}
