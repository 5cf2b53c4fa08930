using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using CyleBex;

using UnityEngine;

// This class is used to access the cross promotional campaign system. Currently this can only be used
// for the games that are part of the suite of games.
// Basic usage is that during any campaign the initial setup method is called once. And then decline() or
// redirect_to_target_url() can be called from there on out. This is setup to be used across all platforms
// and on all devices, to enable as much cross-marketing as possible.
//
public static class CrossPromo
{
	// Starting with the static string, the cloudfront address is used for all applicable
	// fetching. In debug builds the direct_s3_url is used instead. These names should not need to be
	// edited unless the infrastructure that supports crosspromo is changed.
	private const string CLOUDFRONT_URL = "https://crosspromo-cdn.example/";
	private const string DIRECT_S3_URL = "https://crosspromo-origin.example/";
	
	// Location for support with interface version checks, this directory structure is Version/Campaign_Name/
	private const string VERSION_PATH_STRING = "Version";

	// Marker for placements that you do not want to have a package name check for whether or not the device
	// has the application installed.
	private const string ALWAYS_SHOW = "alwaysshow";
	
	// All files uploaded to S3 should follow this format with campaign_name_json.json as the file name,
	// but should not be in a subdirectory.
	private const string JSON_S3_FILE_NAME = "{0}{1}.json";
	
	// At the moment only two versions of Android are supported, Google and Amazon, as those are the only
	// two stores that the overwhelming majority of our users are going to use at any given time.
	private const string PLATFORM_AMAZON = "amazon";
    private const string PLATFORM_GOOGLE = "google";
	private const string PLATFORM_IPAD = "ipad";
	private const string PLATFORM_IOS = "ios";
	
	// The campaign decision runs as a coroutine, and since only one coroutine will ever run for this,
	// its identifier is a constant.
	private const string DECIDE_CAMPAIGN_COROUTINE = "decide_campaign_coroutine"; 
	
	// Regardless of the message defined in the campaign, these are the various core components that
	// the JSON file should have available.
	private const string GENERAL_CATEGORY_NAME = "general_properties";
	private const string URL_CATEGORY_NAME = "market_urls";
	private const string PACKAGE_CATEGORY_NAME = "package_names";
	
	// The midnight check is a TimerStopwatch that restarts the waterfall once the server day changes.
	private const string MIDNIGHT_TIMER_NAME = "CrossPromoMidnight";

	// Used only for android generic clicks that open up a market address, there has to be some indication
	// that the goal was being worked towards and the indication of success also has to be tracked.
	private const string DOWNLOAD_SAVE_KEY = "CrossPromo::LastDownload";
	private const string CAMPAIGN_SAVE_KEY = "CrossPromo::LastDownloadCampaign";

	// Metric keys
	private const string INSTALLED_GAMES_KEY = "InstalledGames";
	private const string CAMPAIGN_KEY = "Campaign";
	private const string PLACEMENT_KEY = "Placement";
	private const string TOTAL_DISPLAYS_KEY = "TotalDisplays";

	private static object s_coroutine_object = new object();
	
	// The advertiser URL for app stores is a melding of multiple sources of data including campaign name,
	// the token provided by the advertiser and other sources internally. The package name identifies
	// what marketing campaign or platform type is being used.
	private static string s_campaign_url = string.Empty;
	private static string s_market_url = string.Empty;
	private static string s_game_token = string.Empty;
	private static string s_platform_name = string.Empty;
	
	// Every download shares the same timeout in seconds.
	private static float s_download_timeout = 10f;
	
	// The current campaign as retrieved from the S3 bucket and if it is available, the same campaign as it
	// was last known about.
	private static CampaignCriteria s_current_campaign = new CampaignCriteria();
	
	// The current progression level of the user. Through the use of set_progression_level this can be
	// modified at any point in the interaction flow.
	private static int s_current_progression_level = 0;
	
	// s_start_new_cycle is used to track if there are no viable campaigns for the current user.
	private static bool s_start_new_cycle = false;
	
	// s_startup_complete is set once the AB variables are ready and the first campaign decision has started.
	private static bool s_startup_complete = false;
	
	// The image placements to fill; every campaign has to supply an image for each of these to be shown.
	private static string[] s_placements_to_fill = null;
	
	// It is possible to have multiple requests in queue, this is a running list of the image
	// coroutines that are still downloading.
	private static List<string> s_active_coroutine_list = new List<string>();
	
	// If it is required to send a message upon hitting 'no, thanks' listeners can be attatched to this event.
	// It seems counter-intuitive to pass the name of the campaign to be the method, but package names should
	// be kept internal and all areas using this class are going to be doing the hand-shake portion of a
	// successful handling of this class.
	//
	public static event System.Action<string> on_cross_promo_decline_event = null;

	// If it is required to send a message upon hitting the download button, listeners can be attached to this
	// event.
	// It seems counter-intuitive to pass the name of the campaign to be the method, but package names should
	// be kept internal and all areas using this class are going to be doing the hand-shake portion of a
	// successful handling of this class.
	//
	public static event System.Action<string> on_cross_promo_clicked_event = null;

	// The first listener tells whether a campaign is available after the waterfall has run, the second
	// only fires when that campaign has not been shown yet this cycle.
	//
	public static event System.Action<bool> on_cross_promo_is_available = null;
	public static event System.Action on_new_cross_promo_is_available = null;
	public static bool IsCrossPromotionReady { get; private set; }

	public static Dictionary<string, Texture> DownloadedTextures { get; private set; }
	public static string DisplayName { get; private set; }
	public static string CampaignName { get; private set; }
	public static string PackageName { get; private set; }

	static CrossPromo()
	{
		DownloadedTextures = new Dictionary<string, Texture>();
	}
	
	/// <summary>
	/// Does nothing without at least one placement, since every campaign must supply an image for
	/// each placement to be shown.
	/// </summary>
	public static void setup(params string[] placements_to_fill)
	{
		if (null == placements_to_fill)
		{
			return;
		}
		else if (0 == placements_to_fill.Length)
		{
			return;
		}
		
		s_placements_to_fill = placements_to_fill;
		fetch_platform_name();
		s_game_token = AppIDs.CrossPromoAttributionToken;
		did_install_last_cross_promo();
		read_waterfall_file_from_disk();
		
		SessionManager.OnApplicationPauseEvent += on_application_pause_listener;
		SessionManager.OnApplicationQuitEvent += on_application_quit_listener;
		SessionManager.OnApplicationResumeEvent += on_application_resume_listener;

		// Offline at setup, the AB check is started later when the connection comes back.
		if (false == NetworkStateManager.isConnected)
		{
			NetworkStateManager.OnConnectedEvent += online_connection_status_listener;
			return;
		}

		CoroutineManager.Instance.start_coroutine(s_coroutine_object, "check_ab_variable_status", check_ab_variable_status_coroutine());
		
	}

	public static void reset_campaign_waterfall()
	{
		// The running decision is stopped before partial state is cleared, so a half-finished walk
		// never writes into the fresh state.
		CoroutineManager.Instance.stop_coroutine(s_coroutine_object, DECIDE_CAMPAIGN_COROUTINE);
		CrossPromo.IsCrossPromotionReady = false;
		clear_incomplete_campaign_setup();
		CoroutineManager.Instance.start_coroutine(s_coroutine_object, DECIDE_CAMPAIGN_COROUTINE, decide_campaign_coroutine());
	}

	private static void clear_last_cycle()
	{
		if (null == s_campaigns_from_file)
		{
			return;
		}
		foreach (var each_crosspromo in s_campaigns_from_file)
		{
			CampaignCriteria this_campaign = each_crosspromo.Value;
			if(null == this_campaign)
				continue;
			
			this_campaign.has_been_shown_this_cycle = false;
			this_campaign.sessions_this_cycle = 0;
			this_campaign.impressions_this_cycle = 0;
		}
		// save...
		serialize_output_file();
	}

	static void on_application_pause_listener (bool new_session_started)
	{
		begin_new_session();
	}

	private static void on_application_resume_listener(bool new_session_started)
	{
		did_install_last_cross_promo();
	}

	private static void on_application_quit_listener()
	{
		increase_current_campaign_session();
	}

	private static bool did_install_last_cross_promo()
	{
		bool app_is_installed = false;
		// Set only in redirect_to_target_url after a store click for a campaign whose package is
		// not alwaysshow.
		string package_name = PlayerPrefs.GetString(DOWNLOAD_SAVE_KEY, null);
		if(string.IsNullOrEmpty(package_name))
			return false;
		
		app_is_installed = MarketUtilities.is_application_installed(package_name);
		
		if (app_is_installed)
		{
			string campaign_name = PlayerPrefs.GetString(CAMPAIGN_SAVE_KEY, null);
			if(false == string.IsNullOrEmpty(campaign_name))
			{
				Metrics.track_event(new MetricEventData("CrossPromoInstall", "Ads", "CrossPromo", new Dictionary<string, string> { {CAMPAIGN_KEY, campaign_name} }));
			}
		}
		// The download marker is deleted so the check runs once per store click.
		PlayerPrefs.DeleteKey(DOWNLOAD_SAVE_KEY);
		PlayerPrefs.Save();
		
		return app_is_installed;
	}

	private static void begin_new_session()
	{
		increase_current_campaign_session();
		s_start_new_cycle = false;
		reset_campaign_waterfall();
	}

	private static void increase_current_campaign_session()
	{
		// Sessions are counted only while a campaign is loaded and ready; otherwise
		// s_current_campaign may be a blank placeholder.
		if(false == CrossPromo.IsCrossPromotionReady)
			return;

		try
		{
			// Counters saturate at Int32.MaxValue instead of wrapping negative, which would make
			// the campaign look unused again.
			s_current_campaign.sessions_this_cycle = checked(s_current_campaign.sessions_this_cycle + 1);
		}
		catch( OverflowException )
		{
			s_current_campaign.sessions_this_cycle = Int32.MaxValue;
		}
		
		// Once the session count makes the campaign invalid, it is marked shown, saved with its
		// cooldown, and the waterfall moves on to the next campaign.
		if(false == is_current_campaign_valid())
		{
			s_current_campaign.has_been_shown_this_cycle = true;
			add_campaign_to_output_file(s_current_campaign, CampaignName);
			reset_campaign_waterfall();
		}
		else
		{
			add_campaign_to_output_file(s_current_campaign, CampaignName);
		}
	}
	
	// To be called whenever a user sees the cross-promotional ad.
	// The Ad could have been shown in a session they have already seen this campaign in
	// If so this next campaign will be used for the upcoming session
	public static void increase_campaign_impression_count(int how_many_additional_impressions = 1)
	{
		// The display time is stamped before counting so the daily reset in
		// is_current_campaign_valid compares against this impression's day.
		s_current_campaign.last_display_time = NetworkTime.ProjectedDate;

		try
		{
			s_current_campaign.total_impressions_ever = checked(s_current_campaign.total_impressions_ever + how_many_additional_impressions);
		}
		catch( OverflowException )
		{
			s_current_campaign.total_impressions_ever = Int32.MaxValue;
		}

		try
		{
			s_current_campaign.daily_impression_count = checked(s_current_campaign.daily_impression_count + how_many_additional_impressions);
		}
		catch( OverflowException )
		{
			s_current_campaign.daily_impression_count = Int32.MaxValue;
		}

		try
		{
			s_current_campaign.impressions_this_cycle = checked(s_current_campaign.impressions_this_cycle + how_many_additional_impressions);
		}
		catch( OverflowException )
		{
			s_current_campaign.impressions_this_cycle = Int32.MaxValue;
		}
		
		if(false == is_current_campaign_valid())
		{
			s_current_campaign.has_been_shown_this_cycle = true;
			add_campaign_to_output_file(s_current_campaign, CampaignName);
			reset_campaign_waterfall();
		}
		else
		{
			add_campaign_to_output_file(s_current_campaign, CampaignName);
		}
	}
	
	// To be called whenever a user levels up or changes a pointer in the game that is used to determine
	// the cross-promotional campaign to be shown. Some ways of doing this would be to increase based
	// on game UI appearing, such as the level complete screen or a profile screen that has a
	// 'current level' text box present. Whatever way is determined, it should be something that is
	// unique to the user and consistent across all platforms.
	public static void set_progression_level(int progress_indicator)
	{
		if (0 > progress_indicator)
		{
			return;
		}
		s_current_progression_level = progress_indicator;
		
		// A progression change only re-runs the waterfall after startup, with no image downloads
		// in flight and no ready campaign, so a campaign being shown is never replaced.
		if(s_startup_complete && 
		   0 == s_active_coroutine_list.Count && 
		   false == CrossPromo.IsCrossPromotionReady)
		{
			clear_last_cycle();
			reset_campaign_waterfall();
		}
	}
	
	public static void decline()
	{
		if (null != on_cross_promo_decline_event)
		{
			on_cross_promo_decline_event(CampaignName);
		}
	}

	public static void redirect_to_target_url(string placement_name)
	{
		if (null != on_cross_promo_clicked_event)
		{
			on_cross_promo_clicked_event(CampaignName);
		}
		
		Metrics.track_event(new MetricEventData("Pressed", "Ads", "CrossPromo", new Dictionary<string, string> { {CAMPAIGN_KEY, CampaignName}, {PLACEMENT_KEY, placement_name}, {TOTAL_DISPLAYS_KEY, s_current_campaign.total_impressions_ever.ToString()} }));

		string market_url_to_use = s_market_url;
		// The {PLACEMENT_TYPE} token is filled per click, so one stored market URL serves every
		// placement.
		market_url_to_use = market_url_to_use.Replace("{PLACEMENT_TYPE}", placement_name);

		//should save ad download
		if (ALWAYS_SHOW != PackageName)
		{
			PlayerPrefs.SetString(DOWNLOAD_SAVE_KEY, PackageName);
			PlayerPrefs.SetString(CAMPAIGN_SAVE_KEY, CampaignName);
			PlayerPrefs.Save();
		}
		
		Application.OpenURL(market_url_to_use);
	}
	
	private static void online_connection_status_listener(bool is_connected)
	{
		if (is_connected)
		{
			CoroutineManager.Instance.start_coroutine(s_coroutine_object, "check_ab_variable_status", check_ab_variable_status_coroutine());
			NetworkStateManager.OnConnectedEvent -= online_connection_status_listener;
		}
	}
	
	// Waits until the campaign waterfall AB variable has been initialized before deciding on a campaign.
	private static IEnumerator check_ab_variable_status_coroutine()
	{
		if(ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value != null &&
		   ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value.Length > 0 &&
		   !string.IsNullOrEmpty( ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value[0] ))
		{
			// Waits for the remote value to leave its "uninitialized" placeholder, checking once
			// per frame with no time limit.
			while (ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value[0] == "uninitialized")
			{
				yield return new WaitForEndOfFrame();
			}
			s_startup_complete = true;
			CoroutineManager.Instance.start_coroutine(s_coroutine_object, DECIDE_CAMPAIGN_COROUTINE, decide_campaign_coroutine());
		}
		else
		{
			track_error_metrics("CampaignWaterfallInvalidContents");
		}

		// The midnight timer is started even when the waterfall value is invalid, so a later day
		// change can still run the waterfall.
		CoroutineManager.Instance.start_coroutine(s_coroutine_object, "midnight_check_coroutine", midnight_check_coroutine());
	}

	private static IEnumerator midnight_check_coroutine()
	{
		while (false == NetworkTime.IsLoginDateSet)
		{
			yield return new WaitForEndOfFrame();
		}

		// create a timer that covers the amount of time between whatever time it currently is and when 
		// midnight goes off of the server clock
		DateTime tomorrow_midnight = new DateTime(NetworkTime.ProjectedDate.Year, NetworkTime.ProjectedDate.Month, NetworkTime.ProjectedDate.Day);
		tomorrow_midnight = tomorrow_midnight.AddDays(1);
		TimeSpan time_till_midnight = tomorrow_midnight - NetworkTime.ProjectedDate;
		TimerManager.add_stopwatch_timer(MIDNIGHT_TIMER_NAME, time_till_midnight);
		
		// This subscribes again on every daily restart, so each later midnight adds one more
		// handler call for the same timer name.
		TimerStopwatch.on_timer_finished_event += midnight_waterfall_restart;
	}

	private static void midnight_waterfall_restart(string timer_name)
	{
		// verify that the timer finish is for midnight restart
		if (MIDNIGHT_TIMER_NAME != timer_name)
		{
			return;
		}
		if (0 == s_active_coroutine_list.Count && 
		   false == CrossPromo.IsCrossPromotionReady)
		{
			clear_last_cycle();
			reset_campaign_waterfall();
		}

		CoroutineManager.Instance.start_coroutine(s_coroutine_object, "midnight_check_coroutine", midnight_check_coroutine());
	}

	// Picks the store platform name used to look up market urls and package names.
	private static void fetch_platform_name()
	{
		// Any device that is not an Amazon device is treated as a google app store product.
		if( Platforms.IsAmazon )
		{
			s_platform_name = PLATFORM_AMAZON;
		}
		else
		{
			s_platform_name = PLATFORM_GOOGLE;
        }
	}
	
	// Walks the campaign waterfall and loads the first viable campaign.
	private static IEnumerator decide_campaign_coroutine()
	{
		if (ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value.Length == 0)
		{
			track_error_metrics("CampaignWaterfallEmpty");
			if (null != on_cross_promo_is_available)
			{
				on_cross_promo_is_available(false);
			}
			yield break;
		}

		// Get out, there are no data requirements to fetch more information at this time and not safe to
		// move a campaign currently in play.
		if (is_current_campaign_valid())
		{
			yield break;
		}

		int installed_games_counter = 0;
		string installed_games_string = string.Empty;
		prune_old_saved_campaigns();
		// The flag is cleared before the walk so listeners never see a half-loaded campaign as
		// ready.
		CrossPromo.IsCrossPromotionReady = false;
		for (int waterfall_index = 0; waterfall_index < ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value.Length; waterfall_index++)
		{
			// CampaignName and the campaign URL are reassigned for every entry, so on any continue
			// they hold the last tried campaign until the next one overwrites them.
			CampaignName = ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value[waterfall_index];
			
			if (string.IsNullOrEmpty(CampaignName))
			{
				track_error_metrics("CampaignWaterfallInvalidContents");
				continue;
			}
			
			// Debug builds fetch from the direct origin and release builds from the CDN. For
			// example, version 2 and campaign "Foo" give a base of "<host>Version2/Foo/" and a
			// json file "<host>Version2/Foo/Foo.json".
			s_campaign_url = ((true == Debug.isDebugBuild)?(DIRECT_S3_URL):(CLOUDFRONT_URL));
			s_campaign_url = string.Format("{0}{1}{2}/{3}/", s_campaign_url, VERSION_PATH_STRING, ABVariables.CROSS_PROMO_VERSION.Value.ToString(), CampaignName);
			
			// This system tests based on the campaign name as the actual campaign string address would not be
			// sure to find that by itself.
			string json_url_to_check = string.Format(JSON_S3_FILE_NAME, s_campaign_url, CampaignName);
			
			bool did_timeout = false;
			WWW www_data_object = new WWW(json_url_to_check);
			float start_download_time = Time.unscaledTime;
			while (!www_data_object.isDone)
			{
				// The timeout is measured in unscaled time so a paused or slowed timescale does
				// not stretch the 10 second limit.
				if (s_download_timeout >= Time.unscaledTime - start_download_time)
				{
					yield return new WaitForEndOfFrame();
				}
				else
				{
					// actually out of time, go to the next campaign as this one has failed on
					// terms of download speed.
					did_timeout = true;
					break;
				}
			}

			// clear this campaign if we've timed out
			if (did_timeout)
			{
				clear_incomplete_campaign_setup();
				track_error_metrics("S3DownloadTimeout");
				continue;
			}

			if (false == string.IsNullOrEmpty(www_data_object.error))
			{
				track_error_metrics("S3DownloadContentError");
				continue;
			}

			// only check the response if we didn't timeout and we have no error
			string json_file_to_check = www_data_object.text;
			if (string.IsNullOrEmpty(json_file_to_check))
			{
				track_error_metrics("S3DownloadContentError");
				continue;
			}
	
			if(!parse_campaign_info_json(json_file_to_check))
			{
				continue;
			}

			if(!is_current_campaign_valid())
				continue;

			// For science, give up and move on.
			if (string.IsNullOrEmpty(PackageName))
			{
				continue;
			}

			// Can't install what is already installed. Some campaigns may need to override this
			// for AB testing.
			if (ALWAYS_SHOW != PackageName.ToLower() && MarketUtilities.is_application_installed(PackageName))
			{
				installed_games_string += PackageName + ", ";
				installed_games_counter++;
				continue;
			}

			// Image downloads run as separate coroutines; this loop only waits for
			// s_active_coroutine_list to empty, then checks below that every placement produced a
			// texture.
			fetch_data_from_urls();
			
			did_timeout = false;
			start_download_time = Time.unscaledTime;

			// let these run until the end of images requested, either all ready, or caught in another loop
			while (s_active_coroutine_list.Count > 0)
			{
				if (s_download_timeout >= Time.unscaledTime - start_download_time)
				{
					yield return new WaitForEndOfFrame();
				}
				else
				{
					// actually out of time, go to the next campaign as this one has failed on
					// terms of download speed.
					did_timeout = true;
					break;
				}
			}
			
			// Out of time and images won't be ready, stop and end the thread for this one.
			if (did_timeout)
			{
				clear_incomplete_campaign_setup();
				track_error_metrics("S3DownloadTimeout");
				continue;
			}

			// Something has gone terribly wrong, not all of the images were able to be fetched
			// even though s_active_coroutine_list.Count==0
			if (DownloadedTextures.Count != s_placements_to_fill.Length)
			{
				track_error_metrics("S3DownloadContentError");
				continue;
			}

			if (null != on_cross_promo_is_available)
			{
				on_cross_promo_is_available(true);
			}

			// this is meant for the main menu to know if it should hint the
			// ads are available to the user.
			if (null != on_new_cross_promo_is_available &&
				false == s_current_campaign.has_been_shown_this_cycle)
			{
				on_new_cross_promo_is_available();
			}

			CrossPromo.IsCrossPromotionReady = true;
			
			if (false == string.IsNullOrEmpty(installed_games_string))
			{
				Metrics.track_event(new MetricEventData("InstalledGamesList", "Ads", "CrossPromo", new Dictionary<string, string> { {INSTALLED_GAMES_KEY, installed_games_string} }));
			}
			
			yield break;
		}
		// Reached only when no entry in the waterfall was viable: the per-cycle counters of every
		// saved campaign are cleared and the walk runs once more. s_start_new_cycle stops that
		// retry from looping; begin_new_session clears it again.
		clear_last_cycle();
		if(!s_start_new_cycle)
		{
			s_start_new_cycle = true;
			reset_campaign_waterfall();
		}
		// The no-fill metric is used only when every waterfall entry was skipped as already
		// installed; any other mix of failures counts as no viable campaign.
		if(ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value.Length > 0 &&
		   ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value.Length == installed_games_counter)
		{
			track_error_metrics("AllCampaignsCompletedNoFill");
		}
		else
		{
			track_error_metrics("NoViableCampaign");
		}
		
		if (null != on_cross_promo_is_available)
		{
			on_cross_promo_is_available(false);
		}
	}

	private static bool is_current_campaign_valid()
	{
		if(s_current_campaign.has_been_shown_this_cycle)
		{
			return false;
		}

		if(s_current_campaign.minimum_level > s_current_progression_level)
		{
			return false;
		}

		// do you not require a check, whose limit is 0
		if(0 != s_current_campaign.daily_impression_limit)
		{
			// a new day resets the daily impression count
			if(NetworkTime.ProjectedDate.Year > s_current_campaign.last_display_time.Year ||
			   NetworkTime.ProjectedDate.DayOfYear > s_current_campaign.last_display_time.DayOfYear)
			{
				s_current_campaign.daily_impression_count = 0; 
			}

			if(s_current_campaign.daily_impression_count >= s_current_campaign.daily_impression_limit)
			{
				return false;
			}
		}

		
		// The cooldown is only enforced when the campaign has a positive cooldown;
		// on_cooldown_until_time is set in add_campaign_to_output_file once the campaign is marked
		// shown.
		if(0 < s_current_campaign.recently_shown_cooldown_seconds &&
		   NetworkTime.ProjectedDate < s_current_campaign.on_cooldown_until_time)
		{
			return false;
		}
		
		// if the criteria that will trigger the campaign to end has been meant, do not show this campaign.
		if(s_current_campaign.waterfall_advance_criteria == "impressions")
		{
			// The comparison is strictly greater, so with criteria_value 3 the campaign stays
			// valid through the fourth impression and stops only once the count reaches 4. Any
			// criteria string other than impressions or sessions never ends the campaign here.
			if(s_current_campaign.impressions_this_cycle > s_current_campaign.criteria_value)
			{
				return false;			
			}
		}
		else if(s_current_campaign.waterfall_advance_criteria == "sessions")
		{
			if(s_current_campaign.sessions_this_cycle > s_current_campaign.criteria_value)
			{
				return false;			
			}
		}	
		return true;
	}
	
	private static void track_error_metrics(string error)
	{
		Dictionary<string, object> additional_data = new Dictionary<string, object>
		{
			{"Error", error}
		};
		Metrics.track_event(new MetricEventData("Debug", "CyleBex", "CrossPromo", new Dictionary<string, string> { {"AdditionalData", additional_data.to_json()} }), MetricsLevel.Debug);
	}
	
	private static void clear_incomplete_campaign_setup()
	{
		for (int i = 0; i < s_active_coroutine_list.Count; i++)
		{
			CoroutineManager.Instance.stop_coroutine(s_coroutine_object, s_active_coroutine_list[i]);
		}
		s_active_coroutine_list.Clear();
		
		DownloadedTextures.Clear();
		s_market_url = string.Empty;
		CampaignName = string.Empty;
		PackageName = string.Empty;
		DisplayName = string.Empty;
		s_current_campaign = new CampaignCriteria();
	}
	
	// Starts an image download for every placement of the current campaign.
	private static void fetch_data_from_urls()
	{
		if (string.IsNullOrEmpty(CampaignName) || 
			string.IsNullOrEmpty(PackageName) || 
			string.IsNullOrEmpty(s_campaign_url))
		{
			return;
		}
		
		string next_image_to_fetch = string.Empty;
		
		// For each image defined and as placed in the array statically this will cycle through and attempt
		// to retrieve all images.
		for (int next_placement_index = 0; next_placement_index < s_placements_to_fill.Length; next_placement_index++)
		{
			next_image_to_fetch = s_placements_to_fill[next_placement_index];
			
			add_coroutine_helper(next_image_to_fetch, fetch_texture_coroutine(next_image_to_fetch));
		}
	}
	
	// Fetch each texture from the S3 Bucket with relation to the placement and campaign
	// name, each will be saved on WWW completion, and removed from queue.
	private static IEnumerator fetch_texture_coroutine(string image_size_to_fetch)
	{
		// Each image is "<campaign url><campaign>_<placement>.png"; the placement name also serves
		// as the coroutine name and texture key, so placements must be unique.
		string texture_url = string.Format("{0}{1}_{2}.png", s_campaign_url, CampaignName, image_size_to_fetch);
		WWW www_data_object = new WWW(texture_url);
		
		yield return www_data_object;
		
		// A failed image download is reported and the texture is left out.
		if (!string.IsNullOrEmpty(www_data_object.error))
		{
			track_error_metrics("S3DownloadContentError");
			yield break;
		}
		
		// This is not sorted, and should not need to be.
		DownloadedTextures.Add(image_size_to_fetch, www_data_object.texture);
		s_active_coroutine_list.Remove(image_size_to_fetch);
	}
	
	// Convenience method for starting several queues at once without returning the status internally.
	private static void add_coroutine_helper(string coroutine_name, IEnumerator coroutine_return_value)
	{
		if (CoroutineManager.Instance.start_coroutine(s_coroutine_object, coroutine_name, coroutine_return_value))
		{
			// Only coroutines that actually started are tracked, so the wait loop in
			// decide_campaign_coroutine does not hang on one that never ran.
			s_active_coroutine_list.Add(coroutine_name);
		}
	}

	private static string CrossPromoJsonSavePath
	{
		get
		{
			// GetDirectoryName of a path ending in a slash returns the CrossPromo folder itself
			// without the trailing separator.
			return Path.GetDirectoryName(Application.persistentDataPath + "/CrossPromo/");
		}
	}

	// Helper for centralized value
	private static string CrossPromoJsonSaveFile
	{
		get
		{
			return CrossPromoJsonSavePath + '/' + JSON_SAVE_FILE_NAME;
		}
	}
	
	private const string TOP_LEVEL_JSON_NODE_NAME = "cross_promotion_campaign";
	private const string JSON_SAVE_FILE_NAME = "CrossPromoWaterfall.json";
	
	private static bool parse_campaign_info_json(string json_string)
	{
		Hashtable full_decoded_json_hash = JSONUtility.decode_json(json_string) as Hashtable;
		if(null == full_decoded_json_hash)
			return false;

		if(!full_decoded_json_hash.ContainsKey( TOP_LEVEL_JSON_NODE_NAME ))
			return false;
		
		Hashtable campaign_details_nodes = full_decoded_json_hash[TOP_LEVEL_JSON_NODE_NAME] as Hashtable;
		if(null == campaign_details_nodes)
			return false;
		foreach (DictionaryEntry each_detail_category in campaign_details_nodes)
		{
			if(null == each_detail_category.Value)
				continue;
			
			string each_category_name = each_detail_category.Key as string;
			
			if(GENERAL_CATEGORY_NAME == each_category_name)
			{
				if(false == parse_general_info(each_detail_category.Value as Hashtable))
					return false;
			}
			else if(URL_CATEGORY_NAME == each_category_name)
			{
				parse_url_info(each_detail_category.Value as Hashtable);
			}
			else if(PACKAGE_CATEGORY_NAME == each_category_name)
			{
				parse_package_info(each_detail_category.Value as Hashtable);
			}
		}
		return true;
	}
	
	// return true if there is a valid campaign in this file
	// return false otherwise
	
	// values can be updated from the json file
	//	user_facing_name 
	// values cannot change, prevent out-of-sync data in campaigns
	//	campaign_revision 
	
	// values that effect how the crosspromo system behaves
	// 	minimum_level 
	//	daily_impression_limit 
	//	recently_shown_cooldown_seconds 
	//	waterfall_advance_criteria
	//	criteria_value 
	
	// values stored
	//	has_been_shown_this_cycle 
	//	sessions_this_cycle
	//	impressions_this_cycle
	//	daily_impression_count				// how many times has this been shown today		
	//	total_impressions_ever					// how many times has the player seen this campaign, over all time
	//	last_display_time						// compared by day of year against network time
	//	on_cooldown_until_time				// if the game is played again, is the recently shown cooldown done
	private const string JSON_FACING_NAME							= "user_facing_name";
	private const string JSON_CAMPAIGN_REVISION				= "campaign_revision";
	private const string JSON_MIN_LEVEL						= "minimum_level";
	private const string JSON_DAILY_LIMIT						= "daily_impression_limit";
	private const string JSON_SHOWN_COOLDOWN				= "recently_shown_cooldown_seconds";
	private const string JSON_ADVANCE_CRITERIA				= "waterfall_advance_criteria";
	private const string JSON_CRITERIA_VALUE				= "criteria_value";
	private const string JSON_HAS_BEEN_SHOWN				= "has_been_shown_this_cycle";
	private const string JSON_CYCLE_SESSIONS				= "sessions_this_cycle";
	private const string JSON_DAILY_IMPRESSIONS				= "daily_impression_count";
	private const string JSON_TOTAL_IMPRESSIONS				= "total_impressions_ever";
	private const string JSON_CYCLE_IMPRESSIONS				= "impressions_this_cycle";
	private const string JSON_LAST_DISPLAY					= "last_display_time";
	private const string JSON_COOLDOWN_UNTIL				= "on_cooldown_until_time";
	
	// helper class for database of crosspromo information
	private class CampaignCriteria
	{
		public string user_facing_name;
		public int campaign_revision;
		public int minimum_level;
		public int daily_impression_limit;
		public int recently_shown_cooldown_seconds;
		public string waterfall_advance_criteria;
		public int criteria_value;
		/// <summary>
		/// Defaults to true so a blank CampaignCriteria, as built by
		/// clear_incomplete_campaign_setup, always fails is_current_campaign_valid and lets
		/// decide_campaign_coroutine walk the waterfall.
		/// </summary>
		public bool has_been_shown_this_cycle = true;
		public int sessions_this_cycle;
		public int daily_impression_count;
		public int total_impressions_ever;
		public int impressions_this_cycle;
		public DateTime last_display_time = new DateTime();
		public DateTime on_cooldown_until_time = new DateTime();
	}
	
	private static bool parse_general_info(Hashtable data)
	{
		if(null == data)
			return false;

		if(data.ContainsKey(JSON_FACING_NAME))
		{
			s_current_campaign.user_facing_name = data[JSON_FACING_NAME] as string;
			DisplayName = s_current_campaign.user_facing_name;
		}
		else
		{
			return false;
		}

		// on new campaign, start over tracking, it is now this campaign's timeline
		s_current_campaign.has_been_shown_this_cycle 	= false;
		s_current_campaign.sessions_this_cycle 			= 0;
		s_current_campaign.impressions_this_cycle 		= 0;
		s_current_campaign.daily_impression_count 		= 0;
		s_current_campaign.total_impressions_ever 		= 0;
		s_current_campaign.last_display_time 			= new DateTime();
		s_current_campaign.on_cooldown_until_time 		= new DateTime();


		
		if(data.ContainsKey(JSON_CAMPAIGN_REVISION))
		{
			try
			{
				s_current_campaign.campaign_revision = Convert.ToInt32( data[JSON_CAMPAIGN_REVISION]);
			}
			catch(Exception)
			{
				return false;
			}
			// When the saved copy is restored, every criterion comes from the device file and the
			// remaining keys of this json are never read, so changed limits in the remote file
			// only take effect after campaign_revision is raised.
			if(restore_saved_campaign(s_current_campaign, CampaignName))
			{
				return true;
			}
		}
		else
		{		
			return false;
		}

		
		
		
		foreach (DictionaryEntry each_possible_campaign_criteria in data)
		{
			string each_crosspromo_criteria_key = each_possible_campaign_criteria.Key as string;
			
			if(null == each_crosspromo_criteria_key)
				continue;
			
			// this field has already been handled
			if(each_crosspromo_criteria_key == JSON_FACING_NAME)
				continue;
			
			// special comparison, nothing to value set
			if(each_crosspromo_criteria_key == JSON_CAMPAIGN_REVISION)
				continue;
				
			if(false == parse_specific_criteria(s_current_campaign, each_crosspromo_criteria_key, each_possible_campaign_criteria.Value))
				return false;
		}

		
		return true;
	}

	private static bool parse_specific_criteria(CampaignCriteria current_working_campaign, 
												string data_key, 
												object data_value)
	{
		if((null==data_value) || (string.IsNullOrEmpty(data_key)))
			return false;

		try
		{
			if(data_key == JSON_MIN_LEVEL)
				current_working_campaign.minimum_level				= Convert.ToInt32(data_value);

			else if(data_key == JSON_DAILY_LIMIT)
				current_working_campaign.daily_impression_limit		= Convert.ToInt32(data_value);		
			else if(data_key == JSON_SHOWN_COOLDOWN)
				current_working_campaign.recently_shown_cooldown_seconds= Convert.ToInt32(data_value);
				
			// the waterfall advances once the criteria (impressions or sessions) passes its value
			else if(data_key == JSON_ADVANCE_CRITERIA)
				current_working_campaign.waterfall_advance_criteria	= (string)data_value;
			else if(data_key == JSON_CRITERIA_VALUE)
				current_working_campaign.criteria_value					= Convert.ToInt32(data_value);
			
			// saved values
			else if(data_key == JSON_HAS_BEEN_SHOWN)
				current_working_campaign.has_been_shown_this_cycle	= Convert.ToBoolean(data_value);
			else if(data_key == JSON_CYCLE_SESSIONS)
				current_working_campaign.sessions_this_cycle			= Convert.ToInt32(data_value);
			
			else if(data_key == JSON_DAILY_IMPRESSIONS)
				current_working_campaign.daily_impression_count			= Convert.ToInt32(data_value);
			else if(data_key == JSON_TOTAL_IMPRESSIONS)
				current_working_campaign.total_impressions_ever			= Convert.ToInt32(data_value);
			else if(data_key == JSON_CYCLE_IMPRESSIONS)
				current_working_campaign.impressions_this_cycle			= Convert.ToInt32(data_value);
			else if(data_key == JSON_LAST_DISPLAY)
				current_working_campaign.last_display_time				= Convert.ToDateTime(data_value);
			else if(data_key == JSON_COOLDOWN_UNTIL)
				current_working_campaign.on_cooldown_until_time			= Convert.ToDateTime(data_value);
		}
		catch(Exception)
		{
			return false;
		}
		return true;
	}

	
	//	market_urls is a dictionary of store URLs keyed by platform name.
	//	external code needs to know what URL to use based on platform.
	private static void parse_url_info(Hashtable data)
	{
		if(null == data)
			return;
		
		
		// Both store lookups are keyed by the platform name chosen in fetch_platform_name, so a
		// campaign without an entry for that store has no URL or package name.
		string url_to_use = data[s_platform_name] as string;

		if(string.IsNullOrEmpty(url_to_use))
		{
			track_error_metrics("S3DownloadContentError");
			return;
		}
		url_to_use = url_to_use.Replace("{GAME_TOKEN}", s_game_token);
		
		if(url_to_use.Contains("{ADVERTISER_ID}"))
		{
			// remove the entire advertising tag so the link still works without it
			if(string.IsNullOrEmpty(DeviceUtilities.AdvertiserID))
			{
				// Without an advertiser id the whole query pair is removed rather than left with
				// an empty value; the removal only matches when the tag follows an ampersand.
				url_to_use = url_to_use.Replace("&advertising_id={ADVERTISER_ID}", null);
			}
			else
				url_to_use = url_to_use.Replace("{ADVERTISER_ID}", WWW.EscapeURL(DeviceUtilities.AdvertiserID));
		}
		
		s_market_url = url_to_use;
	}
	
	// Required for clicking the cross-promotional template, this is used to determine the name of
	// the package for testing to see if the appliation needs to be displayed or if it will be considered
	// declined silently by default.
	private static void parse_package_info(Hashtable data)
	{
		if(null == data)
			return;
		
		PackageName = data[s_platform_name] as string;
		if (string.IsNullOrEmpty(PackageName))
		{
			track_error_metrics("S3DownloadContentError");
			return;
		}
	}

	private static Dictionary<string, CampaignCriteria> s_campaigns_from_file;

	private static bool read_waterfall_file_from_disk()
	{
		// The file is loaded at most once per run; later calls return false without reading, so
		// the in-memory set is the only source after startup.
		if(null == s_campaigns_from_file)
			s_campaigns_from_file = new Dictionary<string, CampaignCriteria>();
		else
			return false;
		string file_contents = null;
		try
		{
			if(File.Exists(CrossPromoJsonSaveFile))
				file_contents = File.ReadAllText(CrossPromoJsonSaveFile);
		}
		catch(Exception)
		{
		}
		
		if(string.IsNullOrEmpty(file_contents))
			return false;
		
		Hashtable full_decoded_json_hash = JSONUtility.decode_json(file_contents) as Hashtable;
		if(null == full_decoded_json_hash)
			return false;
		
		if(!full_decoded_json_hash.ContainsKey( TOP_LEVEL_JSON_NODE_NAME ))
			return false;

		Hashtable campaign_details_nodes = full_decoded_json_hash[TOP_LEVEL_JSON_NODE_NAME] as Hashtable;
		if(null == campaign_details_nodes)
			return false;

		foreach (DictionaryEntry each_detail_campaign in campaign_details_nodes)
		{
			if(null == each_detail_campaign.Value)
				continue;
			
			Hashtable current_campaign_info = each_detail_campaign.Value as Hashtable;
			
			if(null == current_campaign_info)
				continue;
			
			// open up a new campaign criteria slot for this particular campaign
			CampaignCriteria this_campaign = new CampaignCriteria();
			foreach (DictionaryEntry each_possible_campaign_criteria in current_campaign_info)
			{
				string each_crosspromo_criteria_key = each_possible_campaign_criteria.Key as string;

				
				// The name and revision are stored here and then still passed to
				// parse_specific_criteria, which matches none of its keys for them and returns
				// true.
				if(each_crosspromo_criteria_key == JSON_FACING_NAME)
				{
					this_campaign.user_facing_name = each_possible_campaign_criteria.Value as string;
				}
				else if(each_crosspromo_criteria_key == JSON_CAMPAIGN_REVISION)
				{
					try
					{
						this_campaign.campaign_revision = Convert.ToInt32( each_possible_campaign_criteria.Value);
					}
					catch(Exception)
					{
						return false;
					}
				}
			
				// One criterion that fails to convert, or has a null value, aborts the whole load.
				// Campaigns added before that point stay in the dictionary and later ones are
				// lost.
				if(!parse_specific_criteria(this_campaign, 
											each_crosspromo_criteria_key, 
											each_possible_campaign_criteria.Value))
					return false;
			}
			
			// A duplicate campaign key would throw here; Hashtable keys from one decoded object
			// are unique, so this only adds each name once.
			s_campaigns_from_file.Add(each_detail_campaign.Key as string, this_campaign);
		}		
		
		return true;
	}
	
	// clean-up method to remove campaigns that are no longer in the waterfall 
	// to prevent load/write out bloat at scale
	private static void prune_old_saved_campaigns()
	{
		// Pruning needs entries to inspect; an absent or empty saved set has nothing to remove.
		if((null == s_campaigns_from_file) || (0 == s_campaigns_from_file.Count))
			return;

		
		List<string> campaigns_to_remove = new List<string>();
		
		// get a list of all the things we are going to remove
		foreach (var campaign_kvp in s_campaigns_from_file)
		{
			string each_campaign_name = campaign_kvp.Key;
			
			if(null != each_campaign_name)
				campaigns_to_remove.Add(each_campaign_name);
		}
		
		// which campaigns are in the currently possible crosspromo sets are kept
		for (int waterfall_index = 0; 
			 waterfall_index < ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value.Length;
			 waterfall_index++)
		{

			string active_campaign_name = ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.Value[waterfall_index];
			
			if (string.IsNullOrEmpty(active_campaign_name))
			{
				continue;
			}
			// List.Remove drops only the first match; a campaign appearing twice in the waterfall
			// is still removed from the prune list because saved names are unique.
			campaigns_to_remove.Remove(active_campaign_name);
		}
		
		// short-circuit if every saved campaign is still in the waterfall
		// and nothing needs to be removed
		if(campaigns_to_remove.Count == 0)
			return;

		for (int i = 0; i < campaigns_to_remove.Count; i++) 
		{
			s_campaigns_from_file.Remove(campaigns_to_remove[i]);
		}
	}
	
	
	private static bool restore_saved_campaign(CampaignCriteria check_against_this_campaign, string campaign_name)
	{
		if(null == s_campaigns_from_file)
			return false;
		if(0 == s_campaigns_from_file.Count)
			return false;
		CampaignCriteria single_campaign = new CampaignCriteria();

		if(s_campaigns_from_file.TryGetValue(campaign_name, out single_campaign))
		{

			// A saved entry is kept only while its revision is at least the downloaded one; a
			// higher remote revision drops the saved counters and the caller parses the fresh
			// criteria instead. For example, saved revision 2 against remote revision 3 returns
			// false, while saved 3 against remote 3 restores.
			if(check_against_this_campaign.campaign_revision > single_campaign.campaign_revision)
			{
				return false;	
			}
			
			overwrite_campaign(s_current_campaign, single_campaign);
			
			return true;
		}
		return false;
	}


	private static void overwrite_campaign(CampaignCriteria overwrite_this, CampaignCriteria with_this_one)
	{
		overwrite_this.user_facing_name 					= with_this_one.user_facing_name;
		overwrite_this.campaign_revision 					= with_this_one.campaign_revision;
		overwrite_this.minimum_level 						= with_this_one.minimum_level;
		overwrite_this.daily_impression_limit 				= with_this_one.daily_impression_limit;
		overwrite_this.recently_shown_cooldown_seconds 		= with_this_one.recently_shown_cooldown_seconds;
		overwrite_this.waterfall_advance_criteria 			= with_this_one.waterfall_advance_criteria;
		overwrite_this.criteria_value 						= with_this_one.criteria_value;
		overwrite_this.has_been_shown_this_cycle 			= with_this_one.has_been_shown_this_cycle;
		overwrite_this.sessions_this_cycle					= with_this_one.sessions_this_cycle;
		overwrite_this.daily_impression_count 				= with_this_one.daily_impression_count;
		overwrite_this.total_impressions_ever 				= with_this_one.total_impressions_ever;
		overwrite_this.impressions_this_cycle 				= with_this_one.impressions_this_cycle;
		overwrite_this.last_display_time		 				= with_this_one.last_display_time;
		overwrite_this.on_cooldown_until_time					= with_this_one.on_cooldown_until_time;
	}

	// always overwrite the values onto the output file, yet write out all the values in the current memory
	private static void add_campaign_to_output_file(CampaignCriteria add_this_campaign, string campaign_name)
	{
		if(null == s_campaigns_from_file)
			return;
		
		// The cooldown end is stamped from the current campaign whenever it is marked shown this
		// cycle, before it is copied into the saved set. For example, a 3600 second cooldown sets
		// the end one hour after the projected network time.
		if(s_current_campaign.has_been_shown_this_cycle)
		{
			s_current_campaign.on_cooldown_until_time = NetworkTime.ProjectedDate.AddSeconds(s_current_campaign.recently_shown_cooldown_seconds);
		}
		
		// Existing entries are updated in place so the dictionary keeps one CampaignCriteria
		// object per campaign name.
		if(s_campaigns_from_file.ContainsKey(campaign_name))
		{
			overwrite_campaign(s_campaigns_from_file[campaign_name], add_this_campaign);
		}
		else
		{
			CampaignCriteria new_campaign = new CampaignCriteria();
			overwrite_campaign(new_campaign, add_this_campaign);
			s_campaigns_from_file.Add(campaign_name, new_campaign);
		}		
		// Every change rewrites the whole file, holding all saved campaigns and not only the one
		// that changed.
		serialize_output_file();
	}
	
	// write every saved campaign out to the waterfall file
	private static void serialize_output_file()
	{
		Dictionary<string, object> existing_complete_file_dictionary = new Dictionary<string, object>();
		
		foreach (KeyValuePair<string, CampaignCriteria> kvp in s_campaigns_from_file) 
		{
			Dictionary<string, object> this_campaign_dictionary = new Dictionary<string, object>();
			
			this_campaign_dictionary[JSON_FACING_NAME]						= kvp.Value.user_facing_name;
			this_campaign_dictionary[JSON_CAMPAIGN_REVISION]			= kvp.Value.campaign_revision;
			this_campaign_dictionary[JSON_MIN_LEVEL]					= kvp.Value.minimum_level;
			this_campaign_dictionary[JSON_DAILY_LIMIT]					= kvp.Value.daily_impression_limit;
			this_campaign_dictionary[JSON_SHOWN_COOLDOWN]				= kvp.Value.recently_shown_cooldown_seconds;
			this_campaign_dictionary[JSON_ADVANCE_CRITERIA]			= kvp.Value.waterfall_advance_criteria;
			this_campaign_dictionary[JSON_CRITERIA_VALUE]				= kvp.Value.criteria_value;
			this_campaign_dictionary[JSON_HAS_BEEN_SHOWN]			= kvp.Value.has_been_shown_this_cycle;
			this_campaign_dictionary[JSON_CYCLE_SESSIONS]			= kvp.Value.sessions_this_cycle;
			this_campaign_dictionary[JSON_DAILY_IMPRESSIONS]			= kvp.Value.daily_impression_count;
			this_campaign_dictionary[JSON_TOTAL_IMPRESSIONS]			= kvp.Value.total_impressions_ever;
			this_campaign_dictionary[JSON_CYCLE_IMPRESSIONS]			= kvp.Value.impressions_this_cycle;
			// Dates are written with the default ToString and read back with Convert.ToDateTime,
			// so both use the device's current culture.
			this_campaign_dictionary[JSON_LAST_DISPLAY]				= kvp.Value.last_display_time.ToString();
			this_campaign_dictionary[JSON_COOLDOWN_UNTIL]				= kvp.Value.on_cooldown_until_time.ToString();
				
			existing_complete_file_dictionary[kvp.Key] = this_campaign_dictionary;
		}
		
		Dictionary<string, object> writeout_output_dictionary = new Dictionary<string, object>();
		writeout_output_dictionary[TOP_LEVEL_JSON_NODE_NAME] = existing_complete_file_dictionary;
		string file_contents = writeout_output_dictionary.to_json();
	
		try
		{
			if(false == Directory.Exists(CrossPromoJsonSavePath))
				Directory.CreateDirectory(CrossPromoJsonSavePath);
			File.WriteAllText(CrossPromoJsonSaveFile, file_contents);
		}
		catch(Exception )
		{
		}
	}
}
