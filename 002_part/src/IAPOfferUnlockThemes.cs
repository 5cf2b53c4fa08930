/*
 * Entitlement that buys every theme at once. It saves one purchased flag and caches it in a static
 * that OnEnable reloads and HasPurchased exposes.
 */
using UnityEngine;

[IAPOfferActionNameAttribute("Themes")]
public class IAPOfferUnlockThemes : IAPOfferActionEntitlement
{
    const string IAP_THEME_SAVE_KEY = "THEME::iap_purchased";

    private static bool s_has_purchased = false;
	public static bool HasPurchased
	{
		get { return s_has_purchased; }
	}
	
    private void OnEnable()
    {
        if ( Application.isPlaying )
        {
            s_has_purchased = SaveSystem.get_bool( IAP_THEME_SAVE_KEY, false);
        }
    }
    
    /// <summary>
    /// Takes no parameter, so any value is accepted.
    /// </summary>
    public override bool initialize( string val )
    {
        return true;
    }
	
	public static void unlock()
	{		
		ThemeManager.buy_all_themes();
		
        SaveSystem.set_bool( IAP_THEME_SAVE_KEY, true );
        s_has_purchased = true;
		// Refreshes the shop's purchase buttons so they reflect the new flag.
		GameUIManager.Instance.refresh_shop_iap_buttons();
    }

    public override bool unlock_from_update()
    {
        unlock();
        return true;
    }
    
    public override string get_entitlement_description()
    {
        return "Unlock All Themes";
    }

    /// <summary>
    /// Adds the success sound and an immediate save on top of the shared unlock.
    /// </summary>
    public override void unlock_from_purchase()
    {
        unlock();
        
        SoundManager.play_sound_static(SoundItem.SoundEnum.IAP_SUCCESSFUL);

        SaveSystem.save_game_state();
    }

    protected override bool is_entitlement_unlocked()
    {
        return s_has_purchased;
    }
}
