/*
 * Entitlement that unlocks one theme chosen by index, keeping a purchased flag for each index in a
 * static array. Each flag is saved under the save key with the index appended. initialize parses
 * and range-checks the index, OnEnable reloads its flag, and unlock buys the theme and records it.
 */
using UnityEngine;

[IAPOfferActionNameAttribute("Theme")]
public class IAPOfferSingleTheme : IAPOfferActionEntitlement
{
    const string IAP_THEME_SAVE_KEY = "THEME::single_theme_iap_purchased";

    [SerializeField]
    private int m_theme_to_unlock = 0;

    //support multiple theme
    private static bool[] s_has_purchased = new bool[6];

    private void OnEnable()
    {
        if ( Application.isPlaying )
        {
            s_has_purchased[m_theme_to_unlock] = SaveSystem.get_bool( IAP_THEME_SAVE_KEY + "_" + m_theme_to_unlock, false);
        }
    }
    
    public override bool initialize( string val )
    {
        // Accepts only indexes 0 to 5, the size of the shared purchased-flag array; a failed parse
        // also returns false.
        return ( int.TryParse( val, out m_theme_to_unlock ) && 0 <= m_theme_to_unlock && m_theme_to_unlock < 6 );
    }
	
	/// <summary>
	/// Expects an index from 0 to 5.
	/// </summary>
	public static void unlock( int val )
	{	
		ThemeManager.buy_theme(ThemeManager.get_theme(val));
		
        SaveSystem.set_bool( IAP_THEME_SAVE_KEY + "_" + val, true );
        s_has_purchased[val] = true;
    }

    public override bool unlock_from_update()
    {
        unlock( m_theme_to_unlock );
        return true;
    }
    
    public override string get_entitlement_description()
    {
        return "Unlock This Theme";
    }

    /// <summary>
    /// A purchase, unlike an update, also switches to the theme, plays the success sound and saves
    /// the game state.
    /// </summary>
    public override void unlock_from_purchase()
    {
        unlock( m_theme_to_unlock );
        ThemeManager.set_current_theme(ThemeManager.get_theme(m_theme_to_unlock));

        SoundManager.play_sound_static(SoundItem.SoundEnum.IAP_SUCCESSFUL);

        SaveSystem.save_game_state();
    }

    protected override bool is_entitlement_unlocked()
    {
        return s_has_purchased[m_theme_to_unlock];
    }
}
