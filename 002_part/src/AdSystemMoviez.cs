/*
 * Builds the ad profile name from the platform and requests it: Android gives "Moviez.Amazon" or
 * "Moviez.GooglePlay", iOS gives "Moviez.iPhone", and any other platform gives plain "Moviez".
 */
using UnityEngine;


public class AdSystemMoviez : AdSystem4Pics
{   
	public const string MOVIEZ_AD_DISABLER_PURCHASED = "AdSystem::MoviezAdDisablerPurchased";
	
    protected override void refresh_ad_profile()
    {
        string profile_name = "Moviez";
		if (Platforms.platform == Platform.ANDROID)
		{
			if (Platforms.IsAmazon)
			{
				profile_name += ".Amazon";
			}
			else
			{
				profile_name += ".GooglePlay";
			}
		}
		else if (Platforms.IsiOS)
		{
			profile_name += ".iPhone";
		}

        AdSystem.request_profile(profile_name);
    }
}
