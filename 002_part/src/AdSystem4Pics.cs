/*
 * Decides when banner and interstitial ads may appear and which placements get cached, using
 * remote A/B values, saved install and purchase state, and hooks on UI, session, input and ad
 * events. Start wires everything up outside the editor, and banner setup waits until enough
 * puzzles are done. Interstitials pass through show_interstitial, which enforces a delay after
 * first launch and a minimum gap between ads. The game-start ad waits for an app version check to
 * settle. The idle ad counts seconds without a touch. Buying the ad remover or making any purchase
 * detaches banners and the group-complete ad.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class AdSystem4Pics : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Declared in this class but not read by any code here.
    /// </summary>
    private const int NUM_PUZZLES_BETWEEN_INTERSTITIALS = 5;

    /// <summary>
    /// These three spans stay zero until Start fills them from remote values in seconds.
    /// </summary>
    private static TimeSpan TIME_BEFORE_WE_CAN_SHOW_INTERSTITIALS_AGAIN = new TimeSpan();
    private static TimeSpan TIME_BEFORE_GAME_RESUME_INTERSTITIAL = new TimeSpan();
    private static TimeSpan TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS = new TimeSpan();

    private const string FIRST_START_DATE_SAVE_KEY = "ASS::m_first_start_date";
    private const string EVER_MADE_AN_IAP_SAVE_KEY = "ASS::m_ever_made_an_iap";
    private const string EVER_COMPLETED_TAPJOY_OFFER_SAVE_KEY = "ASS::m_ever_completed_tapjoy_offer";
    private const string EVER_VIEWED_FLURRY_VIDEO_AD_SAVE_KEY = "ASS::m_ever_viewed_flurry_video_ad";

    /// <summary>
    /// Loaded from saved state in determine_if_we_should_show_interstitials, so it keeps the first
    /// launch date across sessions.
    /// </summary>
    private DateTime m_first_start_date = new DateTime();
    /// <summary>
    /// MinValue means no interstitial has been seen yet, so the spacing check in show_interstitial
    /// passes at once.
    /// </summary>
    private DateTime m_last_interstitial_time = DateTime.MinValue;
    /// <summary>
    /// MinValue lets the first launch pass the resume delay check in
    /// version_check_no_new_update_or_failed.
    /// </summary>
    private DateTime m_last_pause_time = DateTime.MinValue;

    private bool m_ever_made_an_iap = false;
    private bool m_ever_completed_tapjoy_offer = false;
    private bool m_ever_viewed_flurry_video_ad = false;

    public const string MORE_GAMES_SETTINGS = "MoreGamesSettingsScreen";
    public const string MORE_GAMES_EXIT = "MoreGamesExitScreen";
    public const string MORE_GAMES_MAIN = "MoreGamesMainHUD";
    public const string CROSS_PROMO = "CrossPromo";

    const string DEFAULT_BANNER = "default";
    const string INTERSTITIAL_CASE_STUDY_PREFIX = "WaitTimeDay";
    #endregion

    #region setup_start

    /// <summary>
    /// Read once during setup and left alone until the next app start, so a remote change only
    /// applies after relaunch.
    /// </summary>
    bool m_is_idle_enabled_leanplum_cache = false;
    /// <summary>
    /// Set while any full-screen ad is up and cleared when it closes, fails, or the app resumes.
    /// </summary>
    bool m_idle_timer_paused = false;
    float m_idle_interstitial_counter = 0.0f;
    /// <summary>
    /// Stays at int.MaxValue until setup_interstitials runs, so Update can never reach it before
    /// then.
    /// </summary>
    static int s_variable_idle_interstitial_time = System.Int32.MaxValue;

    static AdSystem4Pics s_instance = null;

    private void Start()
    {
        // Nothing is set up in the editor, so no ads, listeners or timings exist there.
        if (false == Application.isEditor)
        {
            refresh_ad_profile();

            // Banners start only after the remote number of puzzles is done. Otherwise the unlock
            // listener checks again after each group unlock.
            if (PuzzleGroupManager.PuzzlesCompleted >= ABVariables.BANNER_UNLOCK_LEVEL.Value)
			{
                setup_banner_ads();
			}
			else
            {
                PuzzleGroup.s_puzzle_group_unlocked += group_unlocked_listener;
            }

            setup_interstitials();

            // The static instance is set only outside the editor, so purchase_ad_disabler does
            // nothing in the editor.
            s_instance = this;

            TIME_BEFORE_WE_CAN_SHOW_INTERSTITIALS_AGAIN = new TimeSpan(0, 0, ABVariables.TIME_BETWEEN_INTERSTITIALS.Value);
            TIME_BEFORE_GAME_RESUME_INTERSTITIAL = new TimeSpan(0, 0, ABVariables.INTERSTITIAL_DELAY_AFTER_RESUME.Value);
            TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS = new TimeSpan(0, 0, ABVariables.INTERSTITIAL_DELAY_AFTER_INSTALL.Value);
        }
    }

    /// <summary>
    /// Runs on every group unlock until the threshold is reached, then removes itself so banner
    /// setup happens once.
    /// </summary>
    public void group_unlocked_listener(PuzzleGroup puzzle_group, PuzzleGroup.GroupUnlockMethod unlock_method, int coins_spent)
    {
        if (PuzzleGroupManager.PuzzlesCompleted >= ABVariables.BANNER_UNLOCK_LEVEL.Value)
        {
            setup_banner_ads();
            PuzzleGroup.s_puzzle_group_unlocked -= group_unlocked_listener;
        }
    }

    public static bool is_ad_disabler_purchased()
    {
        return IAPOfferRemoveAds.HasPurchased || IAPOfferNewBuyer.HasPurchased;
    }

    /// <summary>
    /// Called after the ad-removal purchase. It hides banners and drops the group-complete ad, but
    /// the more-games and incentivized paths stay active.
    /// </summary>
    public static void purchase_ad_disabler()
    {
        if (null != s_instance) {
            s_instance.disable_banner_ads();
            s_instance.disable_interstitials();
        }
    }

    /// <summary>
    /// Strips lines that are commented starting with '//'. 
    /// No whitespace when stripping
    /// </summary>
    string strip_comment_lines_from_string(String input_string)
    {
        StringBuilder output = new StringBuilder();
        using (StringReader reader = new StringReader(input_string))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                bool is_commented_line = false;
                // Lines shorter than two characters are kept untrimmed. Longer lines are trimmed
                // at the start before the check, so "  // x" is dropped and "  a" becomes "a".
                if (line.Length >= "//".Length)
                {
                    line = line.TrimStart();
                    if (line.IndexOf("//") == 0)
                    {
                        is_commented_line = true;
                    }
                }

                if (false == is_commented_line)
                {
                    // Kept lines are joined with no line break, so "a\nb" becomes "ab".
                    output.Append(line);
                }
            }
        }
        return output.ToString();
    }

    protected virtual void refresh_ad_profile()
    {
    }

    private void setup_banner_ads()
    {
        // Once the ad remover is owned, nothing is enabled and none of the screen listeners below
        // are attached.
        if (true == is_ad_disabler_purchased())
        {
            return;
        }

        AdSystem.enable_banner(DEFAULT_BANNER);

        // The banner is shown right away only if the main screen is active and no coin sale or
        // special offer popup covers it. Later screen changes are handled by the listeners added
        // below.
        if (null != GameUIManager.MainScreen &&
            true == GameUIManager.MainScreen.gameObject.activeSelf &&
            false == PopupUIManager.Instance.is_popup_active(PopupBase.PopupType.CoinSale) &&
            false == PopupUIManager.Instance.is_popup_active(PopupBase.PopupType.SpecialIAP))
        {
            AdSystem.show_banner();
        }

        // Four listeners drive the banner from then on. It shows on the main screen and the shop
        // sub-screen, and hides on the puzzle screen and when a sub-screen closes over it.
        // disable_banner_ads removes the same four.
        GameUIPanel.s_first_update_after_on_enable_event += main_menu_banner_delayed_show;
        GameUIManager.s_switch_main_panels_event += puzzle_screen_banner_hide;
        GameUIPanel.s_first_update_after_on_enable_event += shop_screen_banner_delayed_show;
        GameUIManager.s_core_screen_and_sub_screen_when_sub_screen_changes_event += sub_screen_dismissal_banner_hide;
    }

    private void offerwall_closed()
    {
        //We only want to show whatever banner is available after an offerwall is closed
        if (true == is_ad_disabler_purchased())
        {
            return;
        }

        if (null != GameUIManager.MainScreen &&
            true == GameUIManager.MainScreen.gameObject.activeSelf)
        {
            AdSystem.show_banner();
        }
    }

    private void disable_banner_ads()
    {
        AdSystem.hide_banner();
        AdSystem.disable_banner();

        GameUIPanel.s_first_update_after_on_enable_event -= main_menu_banner_delayed_show;
        GameUIManager.s_switch_main_panels_event -= puzzle_screen_banner_hide;
        GameUIPanel.s_first_update_after_on_enable_event -= shop_screen_banner_delayed_show;
        GameUIManager.s_core_screen_and_sub_screen_when_sub_screen_changes_event -= sub_screen_dismissal_banner_hide;
    }

    private void setup_interstitials()
    {
        // Every interstitial hook sits behind this check. The incentivized hooks and more-games
        // caching below run whether or not the ad remover is owned.
        if (false == is_ad_disabler_purchased())
        {
            AdSystem.OnInterstitialDisplayedEvent += interstitial_shown_listener;

            //First: Decide if user has met criteria for seeing interstitials
            determine_if_we_should_show_interstitials();

            // Cache Idle Interstitials Timer
            s_variable_idle_interstitial_time = ABVariables.IDLE_INTERSTITIAL_TIME.Value;

            AdSystem.OnInterstitialDismissedEvent += on_interstitial_dismissed_listener;
            AdSystem.OnInterstitialFailedEvent += on_interstitial_failed_listener;
            InputManager.OnTouchResultEvent += on_touched_event_listener;
            SessionManager.OnApplicationResumeEvent += on_application_resume;

            // Cache whether idle placement is enabled or not until next app start
            m_is_idle_enabled_leanplum_cache = ABVariables.get_interstitial_placement_enabled(ABVariables.IDLE_PLACEMENT);

            // The quit placement is handed to the ad system only when remote config enables it.
            if (ABVariables.get_interstitial_placement_enabled(ABVariables.GAME_QUIT_PLACEMENT))
            {
                AdSystem.quit_interstitial_placement = ABVariables.GAME_QUIT_PLACEMENT;
            }

            PuzzleMain.on_game_finished_initializing_event += decide_to_show_game_start_interstitial;
            SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
            SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
            
            PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event += show_group_completion_interstitial;

            //Listen for monetization events
            IAPManager.Instance.on_purchase_successful_event += (IAPOffer x) =>
            { 
                on_user_monetization(UserMonetizationType.MadeIAP); 
            };
            SongAdLogic.s_offerwall_offer_completed_event += (int x) => 
            {
                on_user_monetization(UserMonetizationType.CompletedTapjoy); 
            };
            SongAdLogic.s_on_coins_earned_event += (int x, string y) =>
            {
                on_user_monetization(UserMonetizationType.ViewedFlurryVideo); 
            };
        }
        // Incentivized ads pause and resume the idle timer in the same way as interstitials, so a
        // rewarded video never stacks with an idle ad.
        AdSystem.OnIncentivizedDisplayedEvent += on_incentivized_displayed_listener;
        AdSystem.OnIncentivizedDismissedEvent += on_incentivized_dismissed_listener;
        AdSystem.OnIncentivizedFailedEvent += on_incentivized_failed_listener;

        cache_more_games_interstitials();
    }


    /// <summary>
    /// Only the alias string is held here.
    /// </summary>
    private class InterstitialPlacementInfo
    {
        //This is used when referencing the old placement name for pulling from LeanPlum
        public string placement_alias;
    }
    #endregion

    #region User Monetization Logic

    /// <summary>
    /// Two pieces of information are saved:
    /// The date the user first played the game (FIRST_START_DATE_SAVE_KEY) 
    /// The user's monetization state (EVER_MADE_AN_IAP_SAVE_KEY and related keys)
    /// Users who made an IAP don't get the regular interstitials
    /// </summary>
    enum UserMonetizationType
    {
        MadeIAP,
        CompletedTapjoy,
        ViewedFlurryVideo
    }

    /// <summary>
    /// Runs at setup and on every resume, so a purchase made while away is picked up when the
    /// player returns.
    /// </summary>
    private void determine_if_we_should_show_interstitials()
    {
        //If we don't have the first start date, save it off
        if (false == TimeUtility.has_key(FIRST_START_DATE_SAVE_KEY))
        {
            TimeUtility.save_date_with_key(FIRST_START_DATE_SAVE_KEY, DateTime.Now);
        }
        m_first_start_date = TimeUtility.get_date_from_key(FIRST_START_DATE_SAVE_KEY, DateTime.Now);

        //Load monetization data
        m_ever_made_an_iap = SaveSystem.get_bool(EVER_MADE_AN_IAP_SAVE_KEY, false);
        m_ever_completed_tapjoy_offer = SaveSystem.get_bool(EVER_COMPLETED_TAPJOY_OFFER_SAVE_KEY, false);
        m_ever_viewed_flurry_video_ad = SaveSystem.get_bool(EVER_VIEWED_FLURRY_VIDEO_AD_SAVE_KEY, false);
        
        //If the user hasn't monetized and enough time has passed since the first start, cache the regular ones
        if (false == has_user_ever_initiated_monetization_event() &&
            DateTime.Now > (m_first_start_date + TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS))
        {
            cache_regular_game_interstitials();
        }
        else
        {
            //Don't cache them, this way, we're always guaranteed to show the more game cross promo
        }
    }

    private void on_application_pause_listener(bool new_session)
    {
        m_last_pause_time = DateTime.Now;
    }

    private void on_application_resume_listener(bool new_session)
    {
        //We need to redetermine if we should show interstitials in the case that the user exits the app with the interstitials unlocked
        //Then attempts to make an IAP and switches back to the game: we want to respond accordingly and show different interstitials
        determine_if_we_should_show_interstitials();
    }

    /// <summary>
    /// Only the purchase flag counts here. The offer-wall and video flags are saved but do not
    /// affect this result.
    /// </summary>
    private bool has_user_ever_initiated_monetization_event()
    {
        return m_ever_made_an_iap;
    }

    /// <summary>
    /// Each case sets its flag and saves it, so it survives restarts. The default branch only logs
    /// a warning.
    /// </summary>
    private void on_user_monetization(UserMonetizationType monetization_type)
    {
        switch (monetization_type)
        {
            case UserMonetizationType.MadeIAP:
            {
                m_ever_made_an_iap = true;
                SaveSystem.set_bool(EVER_MADE_AN_IAP_SAVE_KEY, m_ever_made_an_iap);
                break;
            }
            case UserMonetizationType.CompletedTapjoy:
            {
                m_ever_completed_tapjoy_offer = true;
                SaveSystem.set_bool(EVER_COMPLETED_TAPJOY_OFFER_SAVE_KEY, m_ever_completed_tapjoy_offer);
                break;
            }
            case UserMonetizationType.ViewedFlurryVideo:
            {
                m_ever_viewed_flurry_video_ad = true;
                SaveSystem.set_bool(EVER_VIEWED_FLURRY_VIDEO_AD_SAVE_KEY, m_ever_viewed_flurry_video_ad);
                break;
            }
            default:
            {
                Debug.LogWarning("unknown UserMonetizationType: " + monetization_type);
                break;
            }
        }

        //If the user has made any of the monetization actions to warrant not seeing any more interstitials, disable them
        if (true == has_user_ever_initiated_monetization_event())
        {
            disable_interstitials();
        }
    }

    /// <summary>
    /// Only the group-complete hook is removed. The launch, quit and idle paths are still wired,
    /// and version_check_no_new_update_or_failed blocks the launch ad separately through the
    /// purchase flag.
    /// </summary>
    private void disable_interstitials()
    {
        //We still want interstitials that appear before group complete (to show more game interstitials) to be intact
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event -= show_group_completion_interstitial;
    }
    #endregion

    #region Caching

    protected virtual void cache_regular_game_interstitials()
    {
        AdSystem.cache_interstitial(ABVariables.GAME_LAUNCH_PLACEMENT);
        AdSystem.cache_interstitial(ABVariables.GAME_QUIT_PLACEMENT);
        AdSystem.cache_interstitial(ABVariables.GROUP_COMPLETE_PLACEMENT);
        AdSystem.cache_interstitial(ABVariables.IDLE_PLACEMENT);
    }

    private void cache_more_games_interstitials()
    {
        AdSystem.cache_interstitial(MORE_GAMES_SETTINGS);
        AdSystem.cache_interstitial(MORE_GAMES_EXIT);
    }
    #endregion

    #region Show Logic

    /// <summary>
    /// Both time gates silently drop the request. For example, with a 120 second gap and a last ad
    /// at 12:00:00, a request at 12:01:30 is ignored and one at 12:02:01 is shown.
    /// </summary>
    protected void show_interstitial(string placement_to_show)
    {
        if (DateTime.Now < m_first_start_date + TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS)
        {
            return;
        }

        if (DateTime.Now < (m_last_interstitial_time + TIME_BEFORE_WE_CAN_SHOW_INTERSTITIALS_AGAIN))
        {
            return;
        }

        AdSystem.show_interstitial(placement_to_show);
    }

    void interstitial_shown_listener(string provider, string placement)
    {
        // The timestamp is set when the ad system reports a display, not when a show is asked for,
        // so failed shows do not restart the gap.
        m_last_interstitial_time = DateTime.Now;

        // Make sure to disable the Idle interstitial function from also showing an ad.
        // Do not enable, until User has interacted with the game
        m_idle_timer_paused = true;
    }

    protected virtual void show_game_start_interstitial()
    {
        if (!ABVariables.get_interstitial_placement_enabled(ABVariables.GAME_LAUNCH_PLACEMENT))
        {
            return;
        }

        // No launch ad appears if a sale popup was already shown this start.
        if (!IAPSaleGeneric.SalePopupShown)
        {
            // Turning off the new session on resume stops the ad's own pause/resume cycle from
            // counting as a new session. The dismissed and failed listeners turn it back on.
            SessionManager.set_start_new_session_on_resume(false);
            show_interstitial(ABVariables.GAME_LAUNCH_PLACEMENT);
        }
    }

    /// <summary>
    /// The launch interstitial is not shown here. It waits for the version check, and only the
    /// no-update or failed path, or a new version the player already ignored, goes on to show it.
    /// </summary>
    protected void decide_to_show_game_start_interstitial()
    {
        NativeUtilitiesCallbackManager.OnVersionCheckNewVersionAvailable += version_check_success;
        NativeUtilitiesCallbackManager.OnVersionCheckNoNewVersion += version_check_no_new_update_or_failed;
        NativeUtilitiesCallbackManager.OnVersionCheckFailed += version_check_no_new_update_or_failed;

        NativeUtilitiesCallbackManager.OnVersionCheckUserAttemptedDownload += version_check_user_attempted_download;
        NativeUtilitiesCallbackManager.OnVersionCheckUserRequestedReminder += version_check_user_requested_reminder;
        NativeUtilitiesCallbackManager.OnVersionCheckUserIgnoredUpdate += version_check_user_ignored_update;

        MarketUtilities.use_native_update_dialog = true;
        MarketUtilities.perform_update_check();
    }

    private void version_check_success(VersionDetails new_version_details)
    {
        // A real new version means the native update dialog takes over. The result hooks are
        // removed but the user-response hooks stay to record the player's choice, and no launch ad
        // is shown.
        if (MarketUtilities.ignored_version != new_version_details.Version)
        {
            unhook_version_callback_events();
        }
        else
        {
            version_check_no_new_update_or_failed();
        }
    }

    /// <summary>
    /// The error parameter is optional so the same method can serve both the no-update and the
    /// failed events.
    /// </summary>
    private void version_check_no_new_update_or_failed(string error = null)
    {
        unhook_version_callback_events();
        unhook_version_user_callback_events();
        // All four must hold. For example, with a 30 second resume delay, coming back 10 seconds
        // after a pause shows nothing, while coming back after 45 seconds can show the launch ad.
        if (!Platforms.IsAmazonUnlocked &&
            false == has_user_ever_initiated_monetization_event() && 
            DateTime.Now > (m_first_start_date + TIME_AFTER_WHICH_WE_CAN_SHOW_INTERSTITIALS) &&
            DateTime.Now > (m_last_pause_time + TIME_BEFORE_GAME_RESUME_INTERSTITIAL))
        {
            show_game_start_interstitial();
        }
    }

    private void unhook_version_callback_events()
    {
        NativeUtilitiesCallbackManager.OnVersionCheckNewVersionAvailable -= version_check_success;
        NativeUtilitiesCallbackManager.OnVersionCheckNoNewVersion -= version_check_no_new_update_or_failed;
        NativeUtilitiesCallbackManager.OnVersionCheckFailed -= version_check_no_new_update_or_failed;
    }

    private void version_check_user_attempted_download(string version)
    {
        send_version_check_user_metrics_event("AttemptedDownload", version);
        unhook_version_user_callback_events();
    }

    private void version_check_user_requested_reminder(string version)
    {
        send_version_check_user_metrics_event("RequestedReminder", version);
        unhook_version_user_callback_events();
    }

    private void version_check_user_ignored_update(string version)
    {
        send_version_check_user_metrics_event("IgnoredUpdate", version);
        unhook_version_user_callback_events();
    }

    /// <summary>
    /// The two fields are serialized to JSON and nested under the single AdditionalData key of the
    /// metrics event.
    /// </summary>
    private void send_version_check_user_metrics_event(string event_data, string version)
    {
        Dictionary<string, string> metrics_data = new Dictionary<string, string>{
            { "UserResponse", event_data},
            {"VersionInfo", version }
        };

        string event_name = "NewVersionPopup";
        Dictionary<string, string> ev = new Dictionary<string, string>()
        {
            { "AdditionalData", metrics_data.to_json() }
        };
        Metrics.track_event(new MetricEventData( event_name, ev) );
    }

    private void unhook_version_user_callback_events()
    {
        NativeUtilitiesCallbackManager.OnVersionCheckUserAttemptedDownload -= version_check_user_attempted_download;
        NativeUtilitiesCallbackManager.OnVersionCheckUserRequestedReminder -= version_check_user_requested_reminder;
        NativeUtilitiesCallbackManager.OnVersionCheckUserIgnoredUpdate -= version_check_user_ignored_update;
    }

    /// <summary>
    /// Unsubscribed by disable_interstitials, so it stops firing after a purchase or the ad-removal
    /// buy.
    /// </summary>
    private void show_group_completion_interstitial()
    {
        if (!ABVariables.get_interstitial_placement_enabled(ABVariables.GROUP_COMPLETE_PLACEMENT))
        {
            return;
        }

        // The ad is skipped while a tutorial is showing.
        if (false == TutorialManager.Instance.is_tutorial_showing())
        {
            show_interstitial(ABVariables.GROUP_COMPLETE_PLACEMENT);
        }
        else
        {
            Debug.Log("NOT SHOWING AD DUE TO TUTORIAL!");
        }
    }

    /// <summary>
    /// Static, and it skips both time gates in show_interstitial. Without internet it shows the
    /// no-internet dialog instead of an ad.
    /// </summary>
    public static void show_more_games_interstitial(string placement)
    {
        if (!GameUIManager.Instance.is_internet_available())
        {
            GameUIManager.Instance.show_no_internet_dialog();
            return;
        }

        AdSystem.show_interstitial(placement);
    }
    #endregion

    #region Banner Callbacks

    /// <summary>
    /// This and the shop handler run on a panel's first update after it is enabled, so the banner
    /// reappears once the screen is live.
    /// </summary>
    private void main_menu_banner_delayed_show(GameUIManager.PanelScreenTypes screen_we_switched_to)
    {
        if (screen_we_switched_to == GameUIManager.PanelScreenTypes.MainScreen)
        {
            AdSystem.show_banner();
        }
    }

    private void shop_screen_banner_delayed_show(GameUIManager.PanelScreenTypes screen_we_switched_to)
    {
        if (screen_we_switched_to == GameUIManager.PanelScreenTypes.ShopSubScreen)
        {
            AdSystem.show_banner();
        }
    }

    private void puzzle_screen_banner_hide(GameUIManager.PanelScreenTypes screen_we_switched_to)
    {
        if (screen_we_switched_to == GameUIManager.PanelScreenTypes.PuzzleScreen)
        {
            AdSystem.hide_banner();
        }
    }

    private void sub_screen_dismissal_banner_hide(GameUIManager.PanelScreenTypes main_screen_type, GameUIManager.PanelScreenTypes sub_screen_type)
    {
        // The puzzle screen with no sub screen means a sub screen was just dismissed over
        // gameplay, so the banner is hidden there.
        if (main_screen_type == GameUIManager.PanelScreenTypes.PuzzleScreen &&
            sub_screen_type == GameUIManager.PanelScreenTypes.None)
        {
            AdSystem.hide_banner();
        }
    }

    #endregion

    #region Idle_Interstitial

    // Interstitals that show after a certain time after not touching

    void Update()
    {
        // Both the remote idle flag and the per-app-start cache must allow it, or the counter
        // never runs.
        if (false == m_is_idle_enabled_leanplum_cache)
        {
            return;
        }

        // Determine time period after which Interstitial can show again
        if (false == m_idle_timer_paused)
        {
            // The counter adds seconds of frame time and is reset by any touch. With an idle time
            // of 45, the ad is requested after more than 45 seconds without a touch.
            // show_interstitial's time gates can still drop it.
            m_idle_interstitial_counter += Time.deltaTime;
            if (m_idle_interstitial_counter > s_variable_idle_interstitial_time)
            {
                // The counter is reset before showing so a dropped request waits a full period
                // before trying again.
                m_idle_interstitial_counter = 0.0f;
                
                // No interstitials when switching to setup tile screen
                SessionManager.set_start_new_session_on_resume(false);

                show_interstitial(ABVariables.IDLE_PLACEMENT);
            }
        }
    }

    void on_application_resume(bool new_session)
    {
        m_idle_timer_paused = false;
    }

    void on_touched_event_listener (System.Collections.Generic.List<TouchResult> touch_results) 
    {
        // Any touch result list, even an empty one, restarts the idle count.
        m_idle_interstitial_counter = 0.0f;
    }

    /// <summary>
    /// Dismiss and fail both restore the new-session-on-resume flag cleared before the show and
    /// restart the idle timer.
    /// </summary>
    void on_interstitial_dismissed_listener (string provider, string placement)
    {
        // Resume session. Special case to prevent game setup screen from disabling banners
        SessionManager.set_start_new_session_on_resume(true);
        m_idle_timer_paused = false;
    }

    void on_interstitial_failed_listener(string provider, string placement)
    {
        // Resume session. Special case to prevent game setup screen from disabling banners
        SessionManager.set_start_new_session_on_resume(true);
        m_idle_timer_paused = false;
    }

    void on_incentivized_displayed_listener(string provider, string placement)
    {
        m_idle_timer_paused = true;
    }

    void on_incentivized_dismissed_listener(string provider, string placement)
    {
        m_idle_timer_paused = false;
    }

    void on_incentivized_failed_listener(string provider, string placement)
    {
        m_idle_timer_paused = false;
    }

    #endregion
}
