/*
 * Gives the ad system a profile name built from platform and store, and records cross-promo shows
 * as a saved count and a saved last-shown time. The rest of the ad logic comes from the base
 * class, and Start calls refresh_ad_profile before any banner or interstitial setup.
 */
using System;
using UnityEngine;

/// <summary>
/// Priteza variant. It builds the ad profile name from platform and store.
/// </summary>
public class AdSystemPriteza : AdSystem4Pics
{
    public const string PRITEZA_AD_DISABLER_PURCHASED = "AdSystem::PritezaAdDisablerPurchased";
    const string TIMES_CROSS_PROMO_SHOWN = "AdSystem::TimesCrossPromo";
    const string LAST_TIME_CROSS_PROMO_SHOWN = "AdSystem::LastTimeCrossPromo";

    const int MAX_TIME_TO_SHOW_CROSS_PROMO = 3;

    protected override void refresh_ad_profile()
    {
        // Examples: "Priteza.Amazon", "Priteza.AmazonUnlocked", "Priteza.GooglePlay", "Priteza.iPhone".
        // Other platforms use plain "Priteza".
        string profile_name = "Priteza";
        // Only Android splits by store. iPhone and iPad each get a suffix, and other platforms
        // keep the plain base name.
        if (Platforms.platform == Platform.Android)
        {
            if (Platforms.IsAmazon) {
                profile_name += ".Amazon";
                if (Platforms.IsAmazonUnlocked)
                {
                    profile_name += "Unlocked";
                }
            } else {
                profile_name += ".GooglePlay";
            }
        }
        else if (Platforms.platform == Platform.IPhone) {
            profile_name += ".iPhone";
        }
        else if (Platforms.platform == Platform.IPad) {
            profile_name += ".iPad";
        }

        AdSystem.request_profile(profile_name);
    }

    /// <summary>
    /// Saves the current time and bumps the stored counter by one, starting from 0 when absent. It
    /// then removes itself from the displayed event, so each subscription counts one display.
    /// </summary>
    void increment_cross_promo_shown(string provider, string placement)
    {
        TimeUtility.save_date_with_key(LAST_TIME_CROSS_PROMO_SHOWN, DateTime.Now);

        int times_cross_promo_shown = PlayerPrefs.GetInt(TIMES_CROSS_PROMO_SHOWN, 0);
        PlayerPrefs.SetInt(TIMES_CROSS_PROMO_SHOWN, times_cross_promo_shown + 1);

        AdSystem.OnInterstitialDisplayedEvent -= increment_cross_promo_shown;
    }

}
