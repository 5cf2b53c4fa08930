/*
 * Turns gameplay, shop, popup and resource events from other systems into analytics events and A/B
 * test state changes. Start subscribes private listeners to those systems' events. Each listener
 * builds a string dictionary of parameters and sends it through track, which drops it when
 * SuppressMetrics is set. Otherwise track refreshes the global coin balance and unlocked-level
 * values and then calls Metrics.track_event. Screen changes instead call
 * ABTestManager.advance_to_state, and nothing is reported for them until GameUIManager's init
 * event has set m_has_game_ui_manager_initted. A few milestones, such as group completion and
 * finished videos, are also sent as AppsFlyer events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The component must be in a scene for Start to run and the listeners to be attached. track and
/// refresh_global_game_data are static and can be called without an instance.
/// </summary>
public class SongMetrics : MonoBehaviour
{
    /// <summary>
    /// When true, track returns without sending anything or refreshing global data.
    /// </summary>
    public static bool SuppressMetrics
    {
        get { return s_suppress_metrics_tracking; }
        set
        {
            // Outside debug builds the assignment is ignored, so the backing field keeps its
            // initial false and metrics can't be suppressed in release players.
            if(!Debug.isDebugBuild)
            {
                return;
            }

            s_suppress_metrics_tracking = value;
        }
    }
    /// <summary>
    /// Backing field for SuppressMetrics; it is written only through the debug-gated setter.
    /// </summary>
    private static bool s_suppress_metrics_tracking = false;

    /// <summary>
    /// Parameter key names used in event dictionaries and A/B state parameters. Changing a value
    /// renames that key in every event that uses it. The first five are public; the rest are
    /// private to this class.
    /// </summary>
    public const string PARAM_SETLIST_NAME = "SetlistName";
    public const string PARAM_GROUP_NUMBER = "GroupNumber";
    public const string PARAM_PUZZLE_NUMBER = "PuzzleNumber";
    public const string PARAM_COIN_SALE_ACTIVE = "CoinSaleActive";
    public const string PARAM_SOURCE = "Source";
    private const string PARAM_ADDITIONAL_DATA = "AdditionalData";
    private const string PARAM_TYPE = "Type";
    private const string PARAM_NAME = "Name";
    private const string PARAM_OFFER = "Offer";
    private const string PARAM_TIME = "Time";
    private const string PARAM_COIN_BALANCE = "CoinBalance";
    /// <summary>
    /// The key reads as a player level, but refresh_global_game_data stores the count of unlocked
    /// puzzle groups under it.
    /// </summary>
    private const string PARAM_UNLOCKED_LEVEL = "CurrentPlayerLevel";
    private const string PARAM_BUTTON_NAME = "ButtonName";
    private const string PARAM_BUTTON_LOCATION = "ButtonLocation";
    private const string PARAM_BALANCE = "Balance";
    private const string PARAM_COINS_SPENT = "CoinsSpent";
    private const string PARAM_IS_PLATINUM = "IsPlatinum";
    private const string PARAM_GUESS_COUNT = "GuessCount";
    private const string PARAM_PREVIOUS_RANK = "PreviousRank";
    private const string PARAM_GROUPS_COMPLETED = "GroupsCompleted";
    private const string PARAM_PLATINUM_RECORDS_AWARDED = "PlatinumRecordsAwarded";

    /// <summary>
    /// Category and subcategory strings passed to MetricEventData. Some, such as Notifications and
    /// Local, are also used in other argument positions below.
    /// </summary>
    private const string CATEGORY_FUNNELS = "Funnels";
    private const string CATEGORY_HINTS = "Hints";
    private const string CATEGORY_TUTORIALS = "Tutorials";
    private const string CATEGORY_PUZZLES = "Puzzles";
    private const string CATEGORY_PUZZLE_GROUPS = "PuzzleGroups";
    private const string CATEGORY_RESOURCES = "Resources";
    private const string CATEGORY_COINS = "Coins";
    private const string CATEGORY_POWER = "Power";
    private const string CATEGORY_UI = "UI";
    private const string CATEGORY_POPUP = "Popup";
    private const string CATEGORY_CROSS_PROMO = "CrossPromo";
    private const string CATEGORY_MONETIZATION = "Monetization";
    private const string CATEGORY_VIDEO = "Video";
    private const string CATEGORY_NOTIFICATIONS = "Notifications";
    private const string CATEGORY_LOCAL = "Local";
    private const string CATEGORY_SHOP = "ShopScreen";
    
    /// <summary>
    /// Set only by game_ui_manager_has_inited_listener. While false,
    /// switch_main_panels_event_listener ignores screen changes.
    /// </summary>
    private bool m_has_game_ui_manager_initted = false;

    //=========================================================
    //=========================================================
    void Start()
    {
        // Every subscription is made here. If CoinRegenManager.Instance or IAPManager.Instance is
        // null at this point, the exception stops Start, and the subscriptions after it are not
        // made.
        GameUIManager.s_game_ui_manager_has_inited += game_ui_manager_has_inited_listener;
        GameUIManager.s_switch_main_panels_event += switch_main_panels_event_listener;
        GameUIManager.s_sub_screen_deactivated_event += sub_screen_deactivated_listener;
        ShopScreen.s_shop_screen_activated += shop_screen_activated_listener;
        PlayerResourceManager.s_coins_gained_event += coins_gained_event_listener;
        PlayerResourceManager.s_coins_spent_event += coins_spent_event_listener;
        PlayerResourceManager.s_hints_gained_event += hints_gained_event_listener;
        PlayerResourceManager.s_hints_spent_event += hints_spent_event_listener;
        CoinRegenManager.Instance.on_coins_collected_event += coin_regen_collected_listener;
        PowerBase.s_power_used += power_used_listener;
        PuzzleGroupManager.s_puzzle_completed_event += puzzle_completed_listener;
        PuzzleGroupManager.s_puzzle_incorrect_event += puzzle_incorrect_listener;
        PuzzleGroupManager.s_puzzle_group_completed_event += puzzle_group_completed_listener;
        PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked_listener;
        PuzzleGroup.s_puzzle_group_made_platinum += puzzle_group_made_platinum_listener;
        IAPManager.Instance.on_purchase_initiated_event += on_purchase_initiated_listener;
        SongAdLogic.s_on_coins_earned_event += on_video_coins_earned_listener;
        SongAdLogic.s_offerwall_offer_completed_event += offer_completed_listener;
        PopupPlatinumComplete.s_platinum_retry_event += platinum_retry_listener;
        InternalCrossPromoPopUp.on_cross_promo_accepted_event += on_cross_promo_accepted_listener;
        CrossPromo.on_cross_promo_decline_event += on_cross_promo_decline_listener;
        PopupSpecialIAP.on_popup_shown_event += on_special_iap_popup_shown_listener;
        PopupSpecialIAP.on_popup_dismissed_event += on_special_iap_popup_dismissed_listener;
        PopupHint.s_hint_shown_event += hint_displayed_listener;
        PopupHint.s_hint_performed_desired_action_event += hint_performed_desired_actions_listener;
        RewardNotification.s_reward_notification_awarded += reward_notification_awarded_listener;
        // The puzzle-group select button and the generic ButtonMetricsCall event share one
        // listener, so both report a ButtonPressed event with the same shape.
        UIPuzzleGroupSelectButton.s_puzzle_group_button_pressed += button_pressed_listener;
        UIPurchaseHintsButton.on_hint_purchase_made_event += on_hint_purchase_made_listener;
        ButtonMetricsCall.on_button_pressed_event += button_pressed_listener;
        PopupTutorial.s_tutorial_metric_event += tutorial_metric_event_listener;
        SongAdLogic.s_on_group_unlocked_event += on_video_group_unlocked_event_listener;
        PopupRateUs.s_rate_us_dismissed_event += rate_us_dismissed_listener;
        PopupRateUs.s_rate_us_clicked_event += rate_us_clicked_listener;
        PopupRateUs.s_rate_us_dont_ask_clicked_event += rate_us_dont_ask_clicked_listener;
    }
    //=========================================================
    //=========================================================
    public static void track(MetricEventData data, MetricsLevel level = MetricsLevel.NORMAL)
    {
        // The check comes before the refresh, so suppressed calls also leave the global data
        // untouched.
        if(SuppressMetrics)
        {
            return;
        }

        // Refreshing right before each event makes the CoinBalance and CurrentPlayerLevel global
        // values reflect the state at send time rather than at some earlier point.
        refresh_global_game_data();
        Metrics.track_event(data, level);
    }
    //=========================================================
    //=========================================================
    public static void refresh_global_game_data()
    {
        // If the resource manager doesn't exist yet, nothing is updated and any values set earlier
        // remain. Both values are gated together, even though the unlocked count is read from a
        // static on PuzzleGroupManager.
        if(PlayerResourceManager.Instance != null)
        {
            Metrics.add_global_event_data(PARAM_COIN_BALANCE, PlayerResourceManager.Instance.CurrentCurrency.ToString());
            Metrics.add_global_event_data(PARAM_UNLOCKED_LEVEL, PuzzleGroupManager.PuzzleGroupsUnlocked.ToString());
        }
    }
    //=========================================================
    //=========================================================
    private void tutorial_metric_event_listener(string tracking_event_name, string category_name)
    {
        // The action is Completed under Funnels/Tutorials. The tutorial step goes in Name and the
        // caller's category string goes in Type.
        track(new MetricEventData("Completed", CATEGORY_FUNNELS, CATEGORY_TUTORIALS, new Dictionary<string, string>
        {
            { PARAM_NAME, tracking_event_name },
            { PARAM_TYPE, category_name }
        }));
    }
    //=========================================================
    //=========================================================
    private void button_pressed_listener(string button_name, string button_location)
    {
        // Uses the overload without a subcategory, so ButtonPressed is filed directly under UI.
        track(new MetricEventData("ButtonPressed", CATEGORY_UI, new Dictionary<string, string>
        {
            { PARAM_BUTTON_NAME, button_name },
            { PARAM_BUTTON_LOCATION, button_location }
        }));
    }
    //=========================================================
    //=========================================================
    private void on_hint_purchase_made_listener(string package_name)
    {
        // Hint package purchases are filed under UI/ShopScreen with the package name as Name.
        track(new MetricEventData("PurchaseCompleted", CATEGORY_UI, CATEGORY_SHOP, new Dictionary<string, string>
        {
            { PARAM_NAME, package_name }
        }));
    }
    //=========================================================
    //=========================================================
    private void game_ui_manager_has_inited_listener(GameUIManager.PanelScreenTypes screen)
    {
        // The flag is set before forwarding, so the screen that was active at init passes the gate
        // in switch_main_panels_event_listener and gets reported.
        m_has_game_ui_manager_initted = true;
        switch_main_panels_event_listener(screen);
    }
    //=========================================================
    //=========================================================
    private void shop_screen_activated_listener(ShopScreen.ShopPage shop_page)
    {
        // Each shop page goes straight to the A/B state machine under its enum name. It is not
        // passed through track, so SuppressMetrics doesn't apply.
        ABTestManager.Instance.advance_to_state(shop_page.ToString());
    }
    //=========================================================
    //=========================================================
    private void sub_screen_deactivated_listener(GameUIManager.PanelScreenTypes screen)
    {
        // Closing the shop sub-screen re-reports the core screen underneath. This returns the A/B
        // state from the shop page to HomeScreen or GameScreen. Other sub-screens closing change
        // nothing.
        if(screen == GameUIManager.PanelScreenTypes.ShopSubScreen)
        {
            switch_main_panels_event_listener(GameUIManager.Instance.CurrentCoreScreen);
        }
    }
    //=========================================================
    //=========================================================
    private void switch_main_panels_event_listener(GameUIManager.PanelScreenTypes screen)
    {
        // Panel switches before GameUIManager has finished initialising are dropped, not queued.
        if(m_has_game_ui_manager_initted == false)
        {
            return;
        }

        // Only MainScreen and PuzzleScreen change the A/B state; any other panel type falls
        // through without effect. MainScreen is reported as HomeScreen with the number of
        // completed groups.
        if (screen == GameUIManager.PanelScreenTypes.MainScreen)
        {
            ABTestManager.Instance.advance_to_state("HomeScreen", new Dictionary<string, object>
            {
                { PARAM_GROUPS_COMPLETED, PuzzleGroupManager.PuzzleGroupsCompleted.ToString() }
            });
        }
        else if(screen == GameUIManager.PanelScreenTypes.PuzzleScreen)
        {
            // A null group here means the puzzle screen opened before a group was assigned.
            PuzzleGroup group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;

            // The puzzle screen can become active before a current puzzle group has been
            // assigned. In that case the state change is deferred rather than skipped.
            if (group != null)
            {
                set_puzzle_menu_state(group);
            }
            else
            {
                // The coroutine runs on this component, so it stops if the component's GameObject
                // is destroyed or deactivated before a group appears.
                StartCoroutine(wait_to_set_puzzle_menu_state());
            }
        }
    }
    //=========================================================
    //=========================================================
    IEnumerator wait_to_set_puzzle_menu_state()
    {
        // Checks once right away, then once at the end of each frame. There is no timeout: it
        // keeps waiting as long as CurrentPuzzleGroup stays null, and sends GameScreen only once
        // one is set.
        PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;

        while(puzzle_group == null)
        {
            yield return new WaitForEndOfFrame();
            puzzle_group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;
        }

        set_puzzle_menu_state(puzzle_group);
    }
    //=========================================================
    //=========================================================
    private void set_puzzle_menu_state(PuzzleGroup puzzle_group)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();

        // Special packs are identified by their pack name and numbered groups by a zero-padded
        // identifier. For example, identifier 7 formats as "07", and 123 stays "123" because "00"
        // only sets a minimum width.
        if (puzzle_group.IsSpecialPack)
        {
            parameters.Add(PARAM_SETLIST_NAME, puzzle_group.PuzzlePackGroupName);
        }
        else
        {
            parameters.Add(PARAM_GROUP_NUMBER, puzzle_group.PuzzleGroupIdentifier.ToString("00"));
        }
        
        // The puzzle index uses the same two-digit padding, so index 3 is sent as "03".
        parameters.Add(PARAM_PUZZLE_NUMBER, puzzle_group.CurrentPuzzleIndex.ToString("00"));
        parameters.Add(PARAM_IS_PLATINUM, puzzle_group.IsPlatinumMode.ToString());
        // The platinum record count comes from PlayerResourceManager.Instance, which must exist
        // when a puzzle screen is reported.
        parameters.Add(PARAM_PLATINUM_RECORDS_AWARDED, PlayerResourceManager.Instance.CurrentPlatinumRecords.ToString());

        ABTestManager.Instance.advance_to_state("GameScreen", parameters);
    }
    //=========================================================
    //=========================================================
    private void coins_gained_event_listener(int balance_before_gained, PlayerResourceManager.CurrencyGainSource currency_gain_source)
    {
        // Balance carries the balance passed in by the event, while the global CoinBalance that
        // track adds is read from PlayerResourceManager at send time. The two can therefore
        // differ. Sent at the AMPLITUDE level rather than NORMAL.
        track(new MetricEventData("Earned", CATEGORY_RESOURCES, CATEGORY_COINS, new Dictionary<string, string>
        {
            { PARAM_TYPE, currency_gain_source.ToString() },
            { PARAM_BALANCE, balance_before_gained.ToString() }
        }), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    private void coins_spent_event_listener(int balance_before_spent, PlayerResourceManager.CurrencySpendSource currency_spend_source)
    {
        // Whether a coin sale is running is sampled when the spend is reported, so a sale that
        // starts or ends later doesn't change earlier events.
        track(new MetricEventData("Spent", CATEGORY_RESOURCES, CATEGORY_COINS, new Dictionary<string, string>
        {
            { PARAM_TYPE, currency_spend_source.ToString() },
            { PARAM_BALANCE, balance_before_spent.ToString() },
            { PARAM_COIN_SALE_ACTIVE, SalesManager.Instance.is_sale_active(SalesManager.SaleType.CoinSale).ToString() }
        }), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    private void hints_gained_event_listener(int balance_before_gained, PlayerResourceManager.HintGainSource hint_gain_source)
    {
        // Same shape as the coin events, with a hint gain source and filed under Resources/Hints.
        track(new MetricEventData("Earned", CATEGORY_RESOURCES, CATEGORY_HINTS, new Dictionary<string, string>
        {
            { PARAM_TYPE, hint_gain_source.ToString() },
            { PARAM_BALANCE, balance_before_gained.ToString() }
        }), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    private void hints_spent_event_listener(int balance_before_spent, PlayerResourceManager.HintSpendSource hint_spend_source)
    {
        // Also attaches the coin sale flag, read from SalesManager at the time of the spend.
        track(new MetricEventData("Spent", CATEGORY_RESOURCES, CATEGORY_HINTS, new Dictionary<string, string>
        {
            { PARAM_TYPE, hint_spend_source.ToString() },
            { PARAM_BALANCE, balance_before_spent.ToString() },
            { PARAM_COIN_SALE_ACTIVE, SalesManager.Instance.is_sale_active(SalesManager.SaleType.CoinSale).ToString() }
        }), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    private void power_used_listener(PowerBase power)
    {
        // The group may be null, for example if a power is used outside a puzzle. In that case the
        // event simply omits the setlist, group and puzzle keys.
        PuzzleGroup group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;
        Dictionary<string, string> param_dictionary = new Dictionary<string, string>();

        // Only SolveLetter and RemoveLetter add power-specific data. For any other power type the
        // AdditionalData value is the JSON of an empty dictionary.
        if(power.power_type == PowerBase.PowerType.SolveLetter)
        {
            PowerSolveLetter pwr = power as PowerSolveLetter;
            param_dictionary.Add("LetterAdded", pwr.LastSolvedLetter.ToString());
        }
        else if(power.power_type == PowerBase.PowerType.RemoveLetter)
        {
            PowerRemoveLetter pwr = power as PowerRemoveLetter;
            param_dictionary.Add("LettersRemoved", pwr.LastRemovedLetters);
        }

        Dictionary<string, string> metric_param_dictionary = new Dictionary<string, string>();
        // The outer dictionary is string-to-string, so nested details are serialised into a single
        // JSON string under AdditionalData.
        metric_param_dictionary.Add(PARAM_ADDITIONAL_DATA, param_dictionary.to_json());
        metric_param_dictionary.Add(PARAM_TYPE, power.power_type.ToString());

        if (group != null)
        {
            if (group.IsSpecialPack)
            {
                metric_param_dictionary.Add(PARAM_SETLIST_NAME, group.PuzzlePackGroupName);
            }
            else
            {
                metric_param_dictionary.Add(PARAM_GROUP_NUMBER, group.PuzzleGroupIdentifier.ToString("00"));
            }

            metric_param_dictionary.Add(PARAM_PUZZLE_NUMBER, group.CurrentPuzzleIndex.ToString("00"));
        }
        // CoinsSpent is the power's listed currency_cost, added whether or not a group is active.
        metric_param_dictionary.Add(PARAM_COINS_SPENT, power.currency_cost.ToString());

        track(new MetricEventData("Used", CATEGORY_POWER, metric_param_dictionary));
    }

    //=========================================================
    //=========================================================
    private void puzzle_completed_listener(PuzzleGroup puzzle_group, int wrong_guess_count)
    {
        // Events without a group or a current puzzle are skipped, because
        // build_puzzle_guess_metrics reads the current puzzle's fields.
        if(puzzle_group == null || puzzle_group.CurrentPuzzle == null)
        {
            return;
        }

        Dictionary<string, string> base_data_dictionary = build_puzzle_guess_metrics(puzzle_group); 

        // A correct guess is reported as PuzzleGuessed with numeric value 1; the incorrect
        // listener sends the same event with 0.
        track(new MetricEventData("PuzzleGuessed", CATEGORY_PUZZLES, base_data_dictionary, 1));

        // GuessCount is added only after PuzzleGuessed has been handed to track, and the same
        // dictionary then goes into PuzzleSolved with this extra key.
        base_data_dictionary.Add(PARAM_GUESS_COUNT, wrong_guess_count.ToString());

        // The puzzle time is rounded to a whole number for the numeric value, so 42.6 becomes 43.
        // PuzzleSolved goes at the AMPLITUDE level, while PuzzleGuessed uses the default NORMAL.
        track(new MetricEventData("PuzzleSolved", CATEGORY_PUZZLES, base_data_dictionary, Mathf.RoundToInt(puzzle_group.CurrentPuzzle.PuzzleTime)), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    private void puzzle_incorrect_listener(PuzzleGroup puzzle_group)
    {
        // Same guard as puzzle_completed_listener, since the shared builder reads the current
        // puzzle.
        if(puzzle_group == null || puzzle_group.CurrentPuzzle == null)
        {
            return;
        }

        Dictionary<string, string> base_data_dictionary = build_puzzle_guess_metrics(puzzle_group);

        // Numeric value 0 marks the guess as wrong, matching the 1 sent on a correct guess.
        track(new MetricEventData("PuzzleGuessed", CATEGORY_PUZZLES, base_data_dictionary, 0));
    }
    //=========================================================
    //=========================================================
    private Dictionary<string, string> build_puzzle_guess_metrics(PuzzleGroup puzzle_group)
    {
        // Holds the puzzle's false letters, its letter bank and its answer. LetterBank is read
        // from PuzzleGroupManager.Instance.CurrentPuzzle, so the manager must exist and have a
        // current puzzle.
        Dictionary<string, string> puzzle_level_metrics = new Dictionary<string, string>
        {
            { "FalseLetters", puzzle_group.CurrentPuzzle.PuzzleFalseLetters },
            { "LetterBank", PuzzleGroupManager.Instance.CurrentPuzzle.OriginalJumbledPool },
            { "Answer", puzzle_group.CurrentPuzzle.PuzzleSolution }
        };

        // A fresh dictionary is returned on every call, so callers can add keys without affecting
        // each other.
        var base_data_dictionary = new Dictionary<string, string>
        {
            { PARAM_ADDITIONAL_DATA, puzzle_level_metrics.to_json() }
        };

        // The same special-pack versus numbered-group keying is used in every puzzle and group
        // event in this class.
        if (puzzle_group.IsSpecialPack)
        {
            base_data_dictionary.Add(PARAM_SETLIST_NAME, puzzle_group.PuzzlePackGroupName);
        }
        else
        {
            base_data_dictionary.Add(PARAM_GROUP_NUMBER, puzzle_group.PuzzleGroupIdentifier.ToString("00"));
        }

        base_data_dictionary.Add(PARAM_PUZZLE_NUMBER, puzzle_group.CurrentPuzzleIndex.ToString("00"));
        base_data_dictionary.Add(PARAM_IS_PLATINUM, puzzle_group.IsPlatinumMode.ToString());

        return base_data_dictionary;
    }
    //=========================================================
    //=========================================================
    private void puzzle_group_completed_listener(PuzzleGroup puzzle_group)
    {
        if(puzzle_group == null)
        {
            return;
        }

        // Defaults to the numbered-group key. The interpolation format {x:00} gives the same
        // padding as ToString("00"), for example "04".
        string keyName = PARAM_GROUP_NUMBER;
        string paramValue = $"{puzzle_group.PuzzleGroupIdentifier:00}";

        if (puzzle_group.IsSpecialPack)
        {
            keyName = PARAM_SETLIST_NAME;
            paramValue = puzzle_group.PuzzlePackGroupName;
        }

        Dictionary<string, string> param_dictionary = new Dictionary<string, string>
        {
            { keyName, paramValue },
            { PARAM_IS_PLATINUM, puzzle_group.IsPlatinumMode.ToString() }
        };

        // Time is added only in platinum mode; a normal completion carries just the identifier and
        // IsPlatinum.
        if (puzzle_group.IsPlatinumMode)
        {
            param_dictionary.Add(PARAM_TIME, puzzle_group.CurrentPlatinumTime.ToString());
        }

        track(new MetricEventData("GroupCompleted", CATEGORY_PUZZLE_GROUPS, param_dictionary), MetricsLevel.AMPLITUDE);

        // Special packs stop after the analytics event, so only numbered groups feed AppsFlyer's
        // progression events and player level.
        if(puzzle_group.IsSpecialPack)
        {
            return;
        }

        // The identifier is treated as zero-based. Finishing group 0 gives a count of 1, and group
        // 4 gives 5.
        int completed_count = puzzle_group.PuzzleGroupIdentifier + 1;

        // Only counts 1 to 5 produce a named SongGroupN event; count 1 sends "SongGroup1". From
        // count 6 on, only the player level below is sent.
        switch (completed_count)
        {
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
                AppsFlyer.track_event(string.Format("SongGroup{0}", completed_count));
                break;
        }

        // Sent for every numbered group, including counts above 5. Group 9 reports level 10.
        AppsFlyer.track_player_level(completed_count);
    }
    //=========================================================
    //=========================================================
    private void puzzle_group_unlocked_listener(PuzzleGroup puzzle_group, PuzzleGroup.GroupUnlockMethod unlock_method, int coins_spent)
    {
        // Unlocks by the Other method are not reported at all, and neither is a null group.
        if(puzzle_group == null || unlock_method == PuzzleGroup.GroupUnlockMethod.Other)
        {
            return;
        }

        // The key is SetlistName with the pack name for special packs, or GroupNumber with the
        // padded identifier otherwise. Type holds the unlock method's name.
        Dictionary<string, string> param_dictionary = new Dictionary<string, string>
        {
            { puzzle_group.IsSpecialPack ? PARAM_SETLIST_NAME : PARAM_GROUP_NUMBER, puzzle_group.IsSpecialPack ? puzzle_group.PuzzlePackGroupName : puzzle_group.PuzzleGroupIdentifier.ToString("00") },
            { PARAM_TYPE, unlock_method.ToString() }
        };

        // CoinsSpent appears only for coin unlocks; for other methods the coins_spent argument is
        // ignored.
        if(unlock_method == PuzzleGroup.GroupUnlockMethod.Coins)
        {
            param_dictionary.Add(PARAM_COINS_SPENT, coins_spent.ToString());
        }

        // The numeric value is always the group's listed unlock cost, whatever method was used,
        // while the amount actually paid appears only in CoinsSpent.
        track(new MetricEventData("GroupUnlocked", CATEGORY_PUZZLE_GROUPS, param_dictionary, puzzle_group.PuzzleGroupUnlockCost), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    private void on_video_group_unlocked_event_listener(PuzzleGroup puzzle_group)
    {
        // Filed under Monetization/Video at NORMAL level. Unlike the other group listeners, there
        // is no null check on the group.
        track(new MetricEventData(
                                "GroupUnlocked", 
                                CATEGORY_MONETIZATION, 
                                CATEGORY_VIDEO, 
                                new Dictionary<string, string>
                                {
                                    { puzzle_group.IsSpecialPack ? PARAM_SETLIST_NAME : PARAM_GROUP_NUMBER, puzzle_group.IsSpecialPack ? puzzle_group.PuzzlePackGroupName : $"{puzzle_group.PuzzleGroupIdentifier:00}" }
                                }), MetricsLevel.NORMAL);

        // Uses the same AppsFlyer event name as on_video_coins_earned_listener, so both kinds of
        // rewarded video count as VideoCompleted.
        AppsFlyer.track_event("VideoCompleted");
    }
    //=========================================================
    //=========================================================
    private void puzzle_group_made_platinum_listener(PuzzleGroup puzzle_group)
    {
        if (puzzle_group == null)
        {
            return;
        }

        // PreviousRank is the group's earlier platinum record count, zero-padded like the group
        // number, so 2 becomes "02".
        track(new MetricEventData(
                                    "PlatinumStarted", 
                                    CATEGORY_PUZZLE_GROUPS, 
                                    new Dictionary<string, string>
                                    {
                                        { puzzle_group.IsSpecialPack ? PARAM_SETLIST_NAME : PARAM_GROUP_NUMBER, puzzle_group.IsSpecialPack ? puzzle_group.PuzzlePackGroupName : $"{puzzle_group.PuzzleGroupIdentifier:00}" },
                                        { PARAM_PREVIOUS_RANK, puzzle_group.PreviousPlatinumRecords.ToString("00") }
                                    }), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    private void on_purchase_initiated_listener(string product_id)
    {
        // Sends no event. It only updates the global coin balance and unlocked-level values when a
        // purchase begins, and it does so even while SuppressMetrics is set.
        refresh_global_game_data();
    }
    //=========================================================
    //=========================================================
    private void on_video_coins_earned_listener(int coins_earned, string provider)
    {
        // Both arguments are ignored; only the fact that a video finished is sent, and only to
        // AppsFlyer.
        AppsFlyer.track_event("VideoCompleted");
    }
    //=========================================================
    //=========================================================
    private void offer_completed_listener(int coins_received)
    {
        // The received coin amount is ignored; only the offerwall completion is sent, and only to
        // AppsFlyer.
        AppsFlyer.track_event("OfferwallCompleted");
    }
    //=========================================================
    //=========================================================
    private void hint_displayed_listener(PopupHint.HintType hint_type)
    {
        // Each time a hint popup is shown, its hint type is recorded under Funnels/Hints.
        track(new MetricEventData("HintDisplayed", CATEGORY_FUNNELS, CATEGORY_HINTS, new Dictionary<string, string>
        {
            { PARAM_NAME, hint_type.ToString() }
        }));
    }
    //=========================================================
    //=========================================================
    private void hint_performed_desired_actions_listener(PopupHint.HintType hint_type, bool did_perform_desired_action)
    {
        // When the player didn't perform the hinted action, nothing is sent.
        if(did_perform_desired_action == true)
        {
            // The answer comes from PuzzleGroupManager.Instance.CurrentPuzzleSolution at the
            // moment the action is reported.
            var puzzle_level_metrics = new Dictionary<string, string>
            {
                { "Answer", PuzzleGroupManager.Instance.CurrentPuzzleSolution }
            };

            track(new MetricEventData("HintAction", CATEGORY_FUNNELS, CATEGORY_HINTS, new Dictionary<string, string>
            {
                { PARAM_NAME, hint_type.ToString() },
                { PARAM_ADDITIONAL_DATA, puzzle_level_metrics.to_json() }
            }));
        }
    }
    //=========================================================
    //=========================================================
    private void reward_notification_awarded_listener(int reward_amount)
    {
        // Passes Notifications in the event-name position and Local as the category, with no
        // subcategory. The awarded amount is the numeric value.
        track(new MetricEventData(CATEGORY_NOTIFICATIONS, CATEGORY_LOCAL, new Dictionary<string, string>
        {
            { PARAM_TYPE, "Rewarded" }
        }, reward_amount), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    private void platinum_retry_listener(PuzzleGroup puzzle_group, int coins_spent)
    {
        // Filed under PuzzleGroups with the literal subcategory GroupRetried, and the retry cost
        // as the numeric value. There is no null check on the group.
        track(new MetricEventData("PlatinumRetried", CATEGORY_PUZZLE_GROUPS, "GroupRetried", new Dictionary<string, string>
        {
            { puzzle_group.IsSpecialPack ? PARAM_SETLIST_NAME : PARAM_GROUP_NUMBER, puzzle_group.IsSpecialPack ? puzzle_group.PuzzlePackGroupName : $"{puzzle_group.PuzzleGroupIdentifier:00}" }
        }, coins_spent), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    private void on_cross_promo_accepted_listener(string campaign_name)
    {
        // Accepted and declined cross-promos produce the same shape under UI/CrossPromo, differing
        // only in the action name.
        track(new MetricEventData("Accepted", CATEGORY_UI, CATEGORY_CROSS_PROMO, new Dictionary<string, string>
        {
            { PARAM_NAME, campaign_name }
        }));
    }
    //=========================================================
    //=========================================================
    private void on_cross_promo_decline_listener(string campaign_name)
    {
        track(new MetricEventData("Declined", CATEGORY_UI, CATEGORY_CROSS_PROMO, new Dictionary<string, string>
        {
            { PARAM_NAME, campaign_name }
        }));
    }
    //=========================================================
    //=========================================================
    private void on_special_iap_popup_shown_listener(string offer_name)
    {
        // A single popup showing produces two events. One is a generic Displayed event typed
        // SpecialIAP; the other is StarterPackDisplayed. Both carry the offer name.
        track(new MetricEventData("Displayed", CATEGORY_UI, CATEGORY_POPUP, new Dictionary<string, string>
        {
            { PARAM_TYPE, "SpecialIAP" },
            { PARAM_OFFER, offer_name }
        }));

        track(new MetricEventData("StarterPackDisplayed", CATEGORY_UI, CATEGORY_POPUP, new Dictionary<string, string>
        {
            { PARAM_OFFER, offer_name }
        }));
    }
    //=========================================================
    //=========================================================
    private void on_special_iap_popup_dismissed_listener(string offer_name)
    {
        // Only the StarterPackDismissed form exists; no generic dismissal event is sent.
        track(new MetricEventData("StarterPackDismissed", CATEGORY_UI, CATEGORY_POPUP, new Dictionary<string, string>
        {
            { PARAM_OFFER, offer_name }
        }));
    }
    //=========================================================
    //=========================================================
    private void coin_regen_collected_listener(int amount)
    {
        // An object dictionary is used because the values mix strings, the A/B variables' values
        // and the integer amount. The whole dictionary is later serialised to JSON.
        var additional_data = new Dictionary<string, object>
        {
            { "RewardRegenTime", CoinRegenManager.Instance.RegenType.ToString() },
            { "RewardRequireNetwork", ABVariables.COIN_REGEN_REQUIRE_NETWORK.Value },
            { "RewardBaseAmount", ABVariables.COIN_REGEN_BASE_AWARD_AMOUNT.Value },
            { "RewardMaxAmount", ABVariables.COIN_REGEN_MAX_AWARD_AMOUNT.Value },
            { "CollectAmount", amount }
        };

        // Only timer-based regen has a target time. It is read from the timer registered under the
        // CoinRegen key string and cast to int, which drops any fractional part.
        if (CoinRegenManager.Instance.RegenType == CoinRegenManager.RegenTypes.Timer)
        {
            int target_time = (int)DateTimeUtilities.get_timestamp_from_epoch_double(CyleBex.TimerManager.get_target_date("CoinRegen::limited_currency_regen_timer"));
            additional_data.Add("TargetTime", target_time);
        }

        // The regen details travel only inside AdditionalData; the event itself has no numeric
        // value.
        track(new MetricEventData("Regen", CATEGORY_RESOURCES, CATEGORY_COINS, new Dictionary<string, string>
        {
            { PARAM_ADDITIONAL_DATA, additional_data.to_json() }
        }), MetricsLevel.AMPLITUDE);
    }
    //=========================================================
    //=========================================================
    void rate_us_dismissed_listener()
    {
        // The three Rate Us listeners send the same Complete event under UI/RateUs and differ only
        // in ButtonName. Here it is Close.
        track(new MetricEventData(
                                    "Complete",
                                    CATEGORY_UI,
                                    "RateUs",
                                    new Dictionary<string, string>
                                    {
                                        { PARAM_BUTTON_NAME, "Close" }
                                    }), MetricsLevel.NORMAL);
    }
    //=========================================================
    //=========================================================
    void rate_us_clicked_listener()
    {
        // Reports the player choosing to rate.
        track(new MetricEventData(
                                    "Complete",
                                    CATEGORY_UI,
                                    "RateUs",
                                    new Dictionary<string, string>
                                    {
                                        { PARAM_BUTTON_NAME, "Rate" }
                                    }), MetricsLevel.NORMAL);
    }
    //=========================================================
    //=========================================================
    void rate_us_dont_ask_clicked_listener()
    {
        // Reports the player choosing not to be asked again.
        track(new MetricEventData(
                                    "Complete",
                                    CATEGORY_UI,
                                    "RateUs",
                                    new Dictionary<string, string>
                                    {
                                        { PARAM_BUTTON_NAME, "DontAsk" }
                                    }), MetricsLevel.NORMAL);
    }
}
