/*
 * Sends requests for free coins or group unlocks to rewarded ads or an offerwall, then pays out
 * when the ad system reports a granted reward. show_video and show_group_unlock_video store the
 * requested reward in static fields and in PlayerPrefs. The reward listener fires later and reads
 * that record to decide between coins and a group unlock. initialize reloads the record and
 * subscribes the listeners, so it must run before any reward arrives. Offerwall rewards skip the
 * stored type and grant the amount the provider reports.
 */
using UnityEngine;

public class SongAdLogic
{
    public enum VideoRewardTypes
    {
        Coins,
        GroupUnlock,
    };

    private const string LAST_REWARD_TYPE_PREF = "RewardedVideo::RewardType";
    private const string LAST_GROUP_IDENTIFIER_PREF = "RewardedVideo::RewardGroup";

    /// <summary>
    /// Read only when the stored reward type is GroupUnlock. initialize restores it from the saved
    /// group identifier, so it survives a restart.
    /// </summary>
    private static PuzzleGroup s_puzzle_group_to_unlock;
    private static VideoRewardTypes s_last_video_reward_type = VideoRewardTypes.Coins;

	public static event System.Action s_on_ad_opened_event;
    public static event System.Action<int, string> s_on_coins_earned_event;
    public static event System.Action s_offerwall_opened_event;
    public static event System.Action<int> s_offerwall_offer_completed_event;
	public static event System.Action<PuzzleGroup> s_on_group_unlocked_event;

    public static void initialize()
    {
        // The saved int is cast back to the enum. The default 0 maps to Coins, the first member.
        s_last_video_reward_type =
            (VideoRewardTypes)PlayerPrefs.GetInt(LAST_REWARD_TYPE_PREF, 0);

        int group_identifier = PlayerPrefs.GetInt(LAST_GROUP_IDENTIFIER_PREF, 0);
        s_puzzle_group_to_unlock = PuzzleGroupManager.Instance.get_puzzle_group(group_identifier);

        AdSystem.OnRewardGrantedEvent += on_incentivized_reward_granted_listener;
        AdSystem.OnIncentivizedFailedEvent += on_incentivized_display_failed_listener;
        InternalBanner.OnTouchedBannerEvent += on_banner_touched_event_listener;
    }

    public static void on_free_coins_button_click (string placement_alias)
    {
        // Amazon-unlocked builds go straight to the IAP shop and show no ad.
        if (Platforms.IsAmazonUnlocked)
        {
            GameUIManager.Instance.open_shop (ShopScreen.ShopPage.IAPShopScreen);
            return;
        }

        if (!GameUIManager.Instance.is_internet_available ()) {
            GameUIManager.Instance.show_no_internet_dialog ();
            return;
        }

        // Even when this picks video, show_video can still fall back to the offerwall if
        // VIDEO_ADS_ENABLED is off.
        if (ABVariables.FREE_COINS_VIDEO_ADS_ENABLED.Value) {
            show_video (VideoRewardTypes.Coins);
        } else {
            show_tapjoy (placement_alias);
        }
    }

    private static void on_banner_touched_event_listener(AppType app_type)
    {
        if (!GameUIManager.Instance.is_internet_available())
        {
            GameUIManager.Instance.show_no_internet_dialog();
        }
    }

    public static void show_tapjoy(string placement_alias)
    {
        if (!GameUIManager.Instance.is_internet_available())
        {
            GameUIManager.Instance.show_no_internet_dialog();
            return;
        }

        // During a Tapjoy sale the alias gets a suffix, so "OfferWallShopScreen" becomes
        // "OfferWallShopScreenSale" and a separate placement is shown.
        string tapjoy_alias = placement_alias;
        if (SalesManager.Instance.is_sale_active(SalesManager.SaleType.TapjoySale))
        {
            tapjoy_alias += "Sale";
        }

        AdSystem.show_incentivized(tapjoy_alias);

        if (s_offerwall_opened_event != null)
        {
            s_offerwall_opened_event();
        }
    }

    public static void show_video(VideoRewardTypes type)
    {
        if (!GameUIManager.Instance.is_internet_available())
        {
            GameUIManager.Instance.show_no_internet_dialog();
            return;
        }

        if (!ABVariables.VIDEO_ADS_ENABLED.Value)
        {
            show_tapjoy("OfferWallShopScreen");
            return;
        }

        // The type is stored before the ad opens so the grant listener, which fires later, knows
        // what to pay. It is also persisted in case the app restarts.
        s_last_video_reward_type = type;
        PlayerPrefs.SetInt(LAST_REWARD_TYPE_PREF, (int)s_last_video_reward_type);
        AdSystem.show_incentivized("Video_Coins");

        if (s_on_ad_opened_event != null)
        {
            s_on_ad_opened_event();
        }
    }

    /// <summary>
    /// Unlike show_video, this checks neither connectivity nor the video-ads flag before showing
    /// the ad.
    /// </summary>
    public static void show_group_unlock_video(PuzzleGroup group)
    {
        s_last_video_reward_type = VideoRewardTypes.GroupUnlock;
        s_puzzle_group_to_unlock = group;
        PlayerPrefs.SetInt(LAST_REWARD_TYPE_PREF, (int)s_last_video_reward_type);
        // The group's identifier is saved so initialize can look the same group up again.
        PlayerPrefs.SetInt(LAST_GROUP_IDENTIFIER_PREF, s_puzzle_group_to_unlock.PuzzleGroupIdentifier);
        AdSystem.show_incentivized("Video_Unlock");

        if (s_on_ad_opened_event != null)
        {
            s_on_ad_opened_event();
        }
    }

    private static void on_incentivized_display_failed_listener(string provider, string placement)
    {
        // Only failed group-unlock attempts show an error. Coin-video failures stay silent.
        if (s_last_video_reward_type == VideoRewardTypes.GroupUnlock)
        {
            GameUIManager.Instance.show_error_message("No videos currently available.");
        }
    }


    private static void on_incentivized_reward_granted_listener(ref RewardInfo reward_info)
    {
        // Rewards of zero or less are ignored entirely.
        if (reward_info.m_reward_amount <= 0)
        {
            return;
        }

        // Any provider whose name contains "Tapjoy" is treated as the offerwall. It grants exactly
        // the reported amount, whatever the stored reward type.
        if (reward_info.m_provider_name.Contains("Tapjoy"))
        {
            PopupCoinReward popup_message =
                PopupUIManager.Instance.get_popup(PopupBase.PopupType.CoinRewardMessage)
                    as PopupCoinReward;
            popup_message.show(reward_info.m_reward_amount);

            PlayerResourceManager.Instance.gain_currency(reward_info.m_reward_amount,
                false, false, PlayerResourceManager.CurrencyGainSource.Offerwall);

            if (s_offerwall_offer_completed_event != null)
            {
                s_offerwall_offer_completed_event(reward_info.m_reward_amount);
            }

            return;
        }

        // Any type other than Coins, which here can only be GroupUnlock, unlocks the stored group
        // rather than paying coins.
        if (s_last_video_reward_type != VideoRewardTypes.Coins)
        {
            if (PuzzleGroupManager.Instance != null)
            {
                PuzzleGroupManager.Instance.unlock_puzzle_group(s_puzzle_group_to_unlock,
                    PuzzleGroup.GroupUnlockMethod.Video, 0, true);

                if (s_on_group_unlocked_event != null)
                {
                    s_on_group_unlocked_event(s_puzzle_group_to_unlock);
                }
            }
        }
        else
        {
            // Video coin rewards pay the configured COINS_REWARDED_PER_VIDEO_AD value, not
            // reward_info.m_reward_amount.
            PopupCoinReward popup_message =
                PopupUIManager.Instance.get_popup(PopupBase.PopupType.CoinRewardMessage)
                    as PopupCoinReward;
            popup_message.show(ABVariables.COINS_REWARDED_PER_VIDEO_AD.Value);

            PlayerResourceManager.Instance.gain_currency(ABVariables.COINS_REWARDED_PER_VIDEO_AD.Value,
                false, false, PlayerResourceManager.CurrencyGainSource.Video);

            if (s_on_coins_earned_event != null)
            {
                s_on_coins_earned_event(ABVariables.COINS_REWARDED_PER_VIDEO_AD.Value,
                    reward_info.m_provider_name);
            }
        }
    }
}
