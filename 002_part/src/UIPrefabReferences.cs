/*
 * Holds inspector-assigned references to the UI screen and popup GameObjects and serves each one
 * through a static property. Other code can then write UIPrefabReferences.ShopScreen without
 * locating the component first. Every accessor reads through Instance, which returns the component
 * registered in Awake or, before any Awake has run, the one found on the GameUIManager object.
 * Each property simply returns its field, so a field left unassigned in the inspector comes back
 * as null.
 */
using UnityEngine;

public class UIPrefabReferences : MonoBehaviour
{
    //Debug Menu
    [SerializeField]
    private GameObject m_debug_menu;

    //Exit Popup Screen
    [SerializeField]
    private GameObject m_exit_screen;

    //Main Menu Screen
    [SerializeField]
    private GameObject m_main_screen;

    //Puzzle Screen
    [SerializeField]
    private GameObject m_puzzle_screen;

    //Settings Screen
    [SerializeField]
    private GameObject m_settings_screen;

    //Shop Screen
    [SerializeField]
    private GameObject m_shop_screen;

    //Download Confirmation Popup
    [SerializeField]
    private GameObject m_download_confirmation;

    //Error Message
    [SerializeField]
    private GameObject m_error_message;

    //Hints
    [SerializeField]
    private GameObject m_hints;

    //Locked Group
    [SerializeField]
    private GameObject m_locked_group;

    //Locked Group Video
    [SerializeField]
    private GameObject m_locked_group_video;
    
    //Locked Group Video No Timers
    [SerializeField]
    private GameObject m_locked_group_video_no_timers;

    //Out of Puzzles
    [SerializeField]
    private GameObject m_out_of_puzzles;

    //Platinum Exit
    [SerializeField]
    private GameObject m_platinum_exit;

    //Platinum Locked
    [SerializeField]
    private GameObject m_platinum_locked;

    //Platinum Start and Congrats
    [SerializeField]
    private GameObject m_platinum_start_and_congrats;

    //Platinum Success
    [SerializeField]
    private GameObject m_platinum_success;

    //Power Panel
    [SerializeField]
    private GameObject m_power_panel;

    //Sale Banner (Coins)
    [SerializeField]
    private GameObject m_coin_sale_popup;

    //Sale Banner (Tapjoy)
    [SerializeField]
    private GameObject m_tapjoy_sale_popup;

    // Special IAP Popup
    [SerializeField]
    private GameObject m_special_iap_popup;

    //Success Message
    [SerializeField]
    private GameObject m_success_popup;
    
    //Try Again
    [SerializeField]
    private GameObject m_try_again;

    //Tutorial Tips
    [SerializeField]
    private GameObject m_tutorial_tips;

    //Twitter Confirmation
    [SerializeField]
    private GameObject m_twitter_confirmation;

    //Internal Cross-Promo
    [SerializeField]
    private GameObject m_internal_cross_promo;
	
	//Purchase Special Puzzle Pack
    [SerializeField]
    private GameObject m_purchase_special_puzzle_pack;

    //Puzzle Hints
    [SerializeField]
    private GameObject m_hint_panel;

    //Platinum Puzzle Hints
    [SerializeField]
    private GameObject m_platinum_hint_panel;
    //Rate Us Popup
    [SerializeField]
    private GameObject m_rate_us_popup;

    //Daily Coin Regeneration Popup
    [SerializeField]
    private GameObject m_daily_coin_regen_popup;
    //Coin Reward Popup
    [SerializeField]
    private GameObject m_coin_reward_popup;

    //Theme Message Popup
    [SerializeField]
    private GameObject m_theme_message;

    /// <summary>
    /// Shared by all the static accessors; the last instance to run Awake wins.
    /// </summary>
    private static UIPrefabReferences s_instance = null;
    private void Awake()
    {
        // Assigned unconditionally, so a second component replaces the first as the shared
        // instance.
        s_instance = this;
    }

    public static UIPrefabReferences Instance
    {
        get
        {
            // Falls back to the component on GameUIManager when accessed before any Awake has run.
            // If that object lacks the component, this stays null and each accessor below throws a
            // NullReferenceException.
            if(s_instance == null)
            {
                s_instance = GameUIManager.Instance.GetComponent<UIPrefabReferences>();
            }

            return s_instance;
        }
    }

    /// <summary>
    /// Each accessor returns the assigned reference as it is, or null when nothing was assigned in
    /// the inspector.
    /// </summary>
    public static GameObject DebugMenu
    {
        get { return Instance.m_debug_menu; }
    }

    public static GameObject ExitScreen
    {
        get { return Instance.m_exit_screen; }
    }

    public static GameObject PowerPanel
    {
        get { return Instance.m_power_panel; }
    }

    public static GameObject MainScreen
    {
        get { return Instance.m_main_screen; }
    }

    public static GameObject PuzzleScreen
    {
        get { return Instance.m_puzzle_screen; }
    }

    public static GameObject SettingsScreen
    {
        get { return Instance.m_settings_screen; }
    }

    public static GameObject ShopScreen
    {
        get { return Instance.m_shop_screen; }
    }

    public static GameObject DownloadConfirmation
    {
        get { return Instance.m_download_confirmation; }
    }

    public static GameObject ErrorMessage
    {
        get { return Instance.m_error_message; }
    }

    /// <summary>
    /// Backed by the m_hints field, whose name differs from the property's.
    /// </summary>
    public static GameObject HintManager
    {
        get { return Instance.m_hints; }
    }

    public static GameObject LockedGroup
    {
        get { return Instance.m_locked_group; }
    }

    public static GameObject LockedGroupVideo
    {
        get { return Instance.m_locked_group_video; }
    }

    public static GameObject LockedGroupVideoNoTimers
    {
        get { return Instance.m_locked_group_video_no_timers; }
    }

    public static GameObject OutOfPuzzles
    {
        get { return Instance.m_out_of_puzzles; }
    }

    public static GameObject PlatinumExit
    {
        get { return Instance.m_platinum_exit; }
    }

    public static GameObject PlatinumLocked
    {
        get { return Instance.m_platinum_locked; }
    }

    public static GameObject PlatinumStartAndCongrats
    {
        get { return Instance.m_platinum_start_and_congrats; }
    }

    public static GameObject PlatinumSuccess
    {
        get { return Instance.m_platinum_success; }
    }

    public static GameObject CoinSalePopup
    {
        get { return Instance.m_coin_sale_popup; }
    }

    public static GameObject TapjoySalePopup
    {
        get { return Instance.m_tapjoy_sale_popup; }
    }

    public static GameObject TryAgain
    {
        get { return Instance.m_try_again; }
    }
    
    /// <summary>
    /// Backed by m_special_iap_popup, whose name differs from the property's.
    /// </summary>
    public static GameObject SpecialIAP
    {
        get { return Instance.m_special_iap_popup; }
    }

    public static GameObject SuccessPopup
    {
        get { return Instance.m_success_popup; }
    }

    public static GameObject TutorialTips
    {
        get { return Instance.m_tutorial_tips; }
    }

    public static GameObject TwitterConfirmation
    {
        get { return Instance.m_twitter_confirmation; }
    }

    public static GameObject InternalCrossPromo
    {
        get { return Instance.m_internal_cross_promo; }
    }

    public static GameObject PurchaseSpecialPuzzlePack
    {
        get { return Instance.m_purchase_special_puzzle_pack; }
    }

    public static GameObject HintPanel
    {
        get { return Instance.m_hint_panel; }
    }
    
    public static GameObject PlatinumHintPanel
    {
        get { return Instance.m_platinum_hint_panel; }
    }

    public static GameObject RateUsPopup
    {
        get { return Instance.m_rate_us_popup; }
    }

    public static GameObject DailyCoinRegenPopup
    {
        get { return Instance.m_daily_coin_regen_popup; }
    }
    
    public static GameObject CoinRewardPopup
    {
        get { return Instance.m_coin_reward_popup; }
    }

    public static GameObject ThemeMessage
    {
        get { return Instance.m_theme_message; }
    }
}
