/*
 * Permanent entitlement that switches PlayerResourceManager to infinite coins. As with the other
 * entitlement offers, a static purchased flag is restored from its save key in OnEnable during
 * play. unlock persists the flag, refreshes the shop IAP buttons and enables infinite coins. The
 * purchase path adds the success sound and a game-state save.
 */
using UnityEngine;

[IAPOfferActionName( "InfiniteCoins" )]
public class IAPOfferUnlockInfiniteCoins : IAPOfferActionEntitlement
{
	#region Constants

	private const string IAP_INFINITE_COINS_SAVE_KEY = "INFINITECOINS::iap_purchased";

	#endregion
	
	#region Properties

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
			s_has_purchased = (SaveSystem.get_bool( IAP_INFINITE_COINS_SAVE_KEY ));
		}
	}

	#endregion
	#region Interface Methods

	/// <summary>
	/// The offer value is ignored and initialization always succeeds.
	/// </summary>
	public override bool initialize(string val)
	{
		return true;
			
	}

	#endregion

	public static void unlock()
	{
		SaveSystem.set_bool( IAP_INFINITE_COINS_SAVE_KEY, true );
		// The flag is set before the shop refresh, so buttons rebuilt there can read HasPurchased
		// as true.
		s_has_purchased = true;

		GameUIManager.Instance.refresh_shop_iap_buttons();

		MonoBehaviourSingleton<PlayerResourceManager>.Instance.InfiniteCoinsEnabled = true;
	}

	public override bool unlock_from_update()
	{
		unlock();
		return true;
	}
	
	public override string get_entitlement_description()
	{
		return "Infinite Coins";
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
}
