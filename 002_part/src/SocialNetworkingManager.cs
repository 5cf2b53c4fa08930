using UnityEngine;
using System.Collections;


#if UNITY_IPHONE
#endif

/// <summary>
/// Manages sharing within other social networks, not the networking itself.
/// </summary>
public class SocialNetworkingManager : MonoBehaviour
{
    public const string FACEBOOK_BASE_URL_PRITEZA = "http://images.priteza.example/";
    private const string GOOGLE_PLAY_LINK_PRITEZA = "https://play.google.com/store/apps/details?id=com.example.priteza";
    private const string AMAZON_LINK_PRITEZA = "http://www.amazon.com/gp/mas/dl/android?p=com.example.priteza";
    private const string ITUNES_LINK_PRITEZA = "https://itunes.apple.com/us/app/4-pics-1-song/id000000000?mt=8";

    private const string FACEBOOK_POST_LINK_PRITEZA = "https://go.onelink.me/ONELINK_APP_ID?pid=Social_Facebook&c=Wall_Posts&af_web_dp=https%3A%2F%2Ffb.me%2FFACEBOOK_APP_LINK_ID";

    private const string HASHTAG_PRITEZA = "#4pics1song";

    private const string TWITTER_STRING = "Do you know music? Help me figure out this puzzle! {0} {1}";
    private const string TWITTER_STRING_SOCIAL_BRAG = "I got {1} {0} in group {2}! Can you beat my best time of {3}? {4} {5}";
    private const string TWITTER_USER_CANCELLED_STRING = "cancelled";
    private const string TWITTER_USER_CANCELED_STRING = "canceled";
    private const int TWITTER_RESIZE_HEIGHT_LIMIT = 500;

    private const string FACEBOOK_NAME = "Do you know this song?";
    private const string FACEBOOK_PLATINUM_NAME = "Can you beat my time?";
    private const string FACEBOOK_MESSAGE = "Think you know music? Play for free today!";

    private const string GAME_NAME_PRITEZA = "4 Pics 1 Song";

    private PuzzleGroup m_active_puzzle_group = null;

    private bool m_twitter_logging_in = false;
    private bool m_attempting_facebook_action = false;
    private bool m_facebook_take_screenshot = false;

	public static event System.Action s_facebook_button_pressed_event;
    public static event System.Action s_facebook_login_successful_event;
    public static event System.Action s_facebook_post_successful_event;

    private static SocialNetworkingManager s_instance = null;
    public static SocialNetworkingManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("SocialNetworkingManager");
                s_instance = go.AddComponent<SocialNetworkingManager>();
                s_instance.init();
                s_instance.load_instance_data();
            }

            return s_instance;
        }            
    }

    private void init()
    {
        PuzzleGroupManager.s_puzzle_completed_event += on_puzzle_completed;
    }

    private string FacebookPostLink
    {
        get{ return FACEBOOK_POST_LINK_PRITEZA; }
    }

    internal string MarketPlaceLink
    {
        get { return Platforms.IsAmazon ? AMAZON_LINK_PRITEZA : GOOGLE_PLAY_LINK_PRITEZA; }
    }

    public static int NumPuzzlesWithoutLoggingIntoFacebook { get; private set; }
    public static int NumPuzzlesWithoutAskingAFriend { get; private set; }
    public static bool HasEverLoggedIntoFacebook { get; private set; }

    private void on_puzzle_completed(PuzzleGroup unused = null, int wrong_guess_count = 0)
    {
        NumPuzzlesWithoutLoggingIntoFacebook++;
        NumPuzzlesWithoutAskingAFriend++;
    }

    /*-----   Twitter   -----*/

    public void post_to_twitter(bool take_screenshot = true, PuzzleGroup post_group = null)
    {
        if (!GameUIManager.Instance.is_internet_available())
        {
            GameUIManager.Instance.show_no_internet_dialog();
            return;
        }

        if (m_twitter_logging_in)
        {
            return;
        }

        if (post_group != null)
        {
            m_active_puzzle_group = post_group;
        }
        else if (PuzzleGroupManager.Instance.LastPuzzleGroupCompleted != null)
        {
            m_active_puzzle_group = PuzzleGroupManager.Instance.LastPuzzleGroupCompleted;
        }
        else
        {
            m_active_puzzle_group = null;
        }

        if (!GCTwitter.is_logged_in())
        {
            if (take_screenshot)
            {
                GCTwitter.s_twitter_login_successful += twitter_login_with_screenshot;
                GCTwitter.s_twitter_login_failed += twitter_login_failed_with_screenshot;
            }
            else if (m_active_puzzle_group != null)
            {
                GCTwitter.s_twitter_login_successful += twitter_login_without_screenshot;
                GCTwitter.s_twitter_login_failed += twitter_login_failed_without_screenshot;
            }
            else
            {
                return;
            }

            m_twitter_logging_in = true;
            GCTwitter.login();
        }
        else if (take_screenshot || m_active_puzzle_group != null)
        {
            twitter_login_successful(take_screenshot);
        }
    }

    private void twitter_login_with_screenshot()
    {
        GCTwitter.s_twitter_login_successful -= twitter_login_with_screenshot;
        GCTwitter.s_twitter_login_failed -= twitter_login_failed_with_screenshot;
        twitter_login_successful(true);
    }

    private void twitter_login_without_screenshot()
    {
        GCTwitter.s_twitter_login_successful -= twitter_login_without_screenshot;
        GCTwitter.s_twitter_login_failed -= twitter_login_failed_without_screenshot;
        twitter_login_successful(false);
    }

    private void twitter_login_successful(bool take_screenshot)
    {
        m_twitter_logging_in = false;

        PopupSocialNetworking twitter_popup =
            PopupUIManager.Instance.get_popup(PopupBase.PopupType.TwitterConfirmation)
                as PopupSocialNetworking;

        if(twitter_popup != null)
        {
            string tweet;

            if (take_screenshot)
            {
                tweet = string.Format(TWITTER_STRING, string.Empty, string.Empty);
            }
            else
            {
                string stars_or_records = ABVariables.ALTERNATE_MAP_SCREEN.Value
                    && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value
                    ? "stars"
                    : "records";

                // "I got [X] [Records/Stars] in group [Y]! Can you beat my best time of [ZZ:ZZ]? <MARKETPLACELINK> #4pics1song";
                tweet = string.Format(TWITTER_STRING_SOCIAL_BRAG,
                stars_or_records,
                    PuzzleGroup.PLATINUM_RECORDS_TO_STRING_MAPPING[m_active_puzzle_group.CurrentPlatinumRecords].ToLower(), // x
                    m_active_puzzle_group.GroupName, // y
                    TimeHelper.format_time_without_hours(m_active_puzzle_group.BestPlatinumTime), // ZZ:ZZ
                    string.Empty,
                    string.Empty
                    );
            }

            twitter_popup.show(tweet, take_screenshot);
        }
    }

    private void twitter_login_failed_with_screenshot(string error)
    {
        GCTwitter.s_twitter_login_successful -= twitter_login_with_screenshot;
        GCTwitter.s_twitter_login_failed -= twitter_login_failed_with_screenshot;
        twitter_login_failed(error);
    }

    private void twitter_login_failed_without_screenshot(string error)
    {
        GCTwitter.s_twitter_login_successful -= twitter_login_without_screenshot;
        GCTwitter.s_twitter_login_failed -= twitter_login_failed_without_screenshot;
        twitter_login_failed(error);
    }

    private void twitter_login_failed(string error)
    {
        m_twitter_logging_in = false;
        if (!error.Contains(TWITTER_USER_CANCELLED_STRING) &&
            !error.Contains(TWITTER_USER_CANCELED_STRING))
        {
            GameUIManager.Instance.show_error_message(
                "We're sorry. Twitter has had an error logging in.");
        }
    }

    public void screen_shot_then_post_to_twitter()
    {
        StartCoroutine(screenshot_then_callback_coroutine(twitter_texture_done_scaling));
    }

    private IEnumerator screenshot_then_callback_coroutine(System.Action<Texture2D> done_scaling_callback)
    {
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;

        Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0.0f, 0.0f, width, height), 0, 0);
        texture.Apply(false);

        if (height > TWITTER_RESIZE_HEIGHT_LIMIT)
        {
            TextureScale.Point(texture, width / 2, height / 2, done_scaling_callback);
        }
        else
        {
            done_scaling_callback(texture);
        }
    }

    private void twitter_texture_done_scaling(Texture2D texture)
    {
        byte[] imageBytes = texture.EncodeToPNG();
        Destroy(texture);

        string tweet = string.Format(TWITTER_STRING, MarketPlaceLink, HASHTAG_PRITEZA);
        GCTwitter.post_to_twitter_with_image(tweet, imageBytes);
    }

    public void post_to_twitter_without_screenshot()
    {

        string stars_or_records = ABVariables.ALTERNATE_MAP_SCREEN.Value
            && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value
            ? "stars"
            : "records";

        string tweet = string.Format(TWITTER_STRING_SOCIAL_BRAG,
            stars_or_records,
            PuzzleGroup.PLATINUM_RECORDS_TO_STRING_MAPPING[m_active_puzzle_group.CurrentPlatinumRecords].ToLower(), // x
            m_active_puzzle_group.GroupName, // y
            TimeHelper.format_time_without_hours(m_active_puzzle_group.BestPlatinumTime), // ZZ:ZZ
            MarketPlaceLink,
            HASHTAG_PRITEZA
            );

        GCTwitter.post_to_twitter(tweet);
    }
    
    public void log_out_twitter()
    {
        if (GCTwitter.is_logged_in())
        {
            GCTwitter.logout();
        }
    }
        
    /*-----   Facebook   -----*/

    public void post_to_facebook(bool help_request = true, PuzzleGroup post_group = null)
	{
		if (s_facebook_button_pressed_event != null)
		{
			s_facebook_button_pressed_event();
		}

        if (post_group != null)
        {
            m_active_puzzle_group = post_group;
        }
        else if (PuzzleGroupManager.Instance.LastPuzzleGroupCompleted != null)
        {
            m_active_puzzle_group = PuzzleGroupManager.Instance.LastPuzzleGroupCompleted;
        }
        else
        {
            m_active_puzzle_group = null;
        }

        if (!GameUIManager.Instance.is_internet_available())
        {
            GameUIManager.Instance.show_no_internet_dialog();
            return;
        }

        if (!m_attempting_facebook_action)
        {
            if (!GCFacebookManager.Instance.IsLoggedIn)
            {
                if (help_request)
                {
                    GCFacebookManager.on_login_complete_event += facebook_login_successful_help_request;
                }
                else
                {
                    GCFacebookManager.on_login_complete_event += facebook_login_successful_score_post;
                }

                GCFacebookManager.on_login_failed_event += facebook_login_failed;
                m_attempting_facebook_action = true;
                GCFacebookManager.Instance.login();
            }
            else
            {
                create_and_send_facebook_post(help_request);
            }
        }
        else
        {
            Debug.Log("SocialNetworkingManager::m_attempting_facebook_action");
        }
    }

    private void unregister_facebook_login_events()
    {
        GCFacebookManager.on_login_complete_event -= facebook_login_successful_help_request;
        GCFacebookManager.on_login_complete_event -= facebook_login_successful_score_post;
        GCFacebookManager.on_login_failed_event -= facebook_login_failed;
        m_attempting_facebook_action = false;
    }

    private void facebook_login_successful_help_request()
    {
        facebook_login_successful_logic();

        if (GCFacebookManager.Instance.IsLoggedIn)
        {
            create_and_send_facebook_post(true);
        }
    }

    private void facebook_login_successful_score_post()
    {
        facebook_login_successful_logic();

        if (GCFacebookManager.Instance.IsLoggedIn)
        {
            create_and_send_facebook_post(false);
        }
    }

    private void facebook_login_successful_logic()
    {
		if (s_facebook_login_successful_event != null)
		{
			s_facebook_login_successful_event();
		}

        HasEverLoggedIntoFacebook = true;
        NumPuzzlesWithoutLoggingIntoFacebook = 0;
        unregister_facebook_login_events();
    }

    private void facebook_login_failed(string error)
    {
        unregister_facebook_login_events();        
    }

    private void create_and_send_facebook_post(bool help_request)
    {
        Puzzle puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
        string message = string.Empty;
        string description = string.Empty;
        string fb_image_url = string.Empty;

        if (help_request)
        {
            message = FACEBOOK_NAME;
            description = string.Format("{0}. Possible letters: {1}. {2}",
                puzzle.PuzzleBlankSolutionDisplay, puzzle.PuzzleJumbledSolutionDisplay, FACEBOOK_MESSAGE);
            fb_image_url = puzzle.PuzzleFacebookImageURL;
        }
        else
        {
            if (m_active_puzzle_group == null)
            {
                return;
            }

            message = FACEBOOK_PLATINUM_NAME;

            string stars_or_records = ABVariables.ALTERNATE_MAP_SCREEN.Value
                && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value
                ? "stars"
                : "records";

            description = string.Format(TWITTER_STRING_SOCIAL_BRAG,
                stars_or_records,
                PuzzleGroup.PLATINUM_RECORDS_TO_STRING_MAPPING[m_active_puzzle_group.CurrentPlatinumRecords].ToLower(), // x
                m_active_puzzle_group.GroupName, // y
                TimeHelper.format_time_without_hours(m_active_puzzle_group.BestPlatinumTime), // ZZ:ZZ
                string.Empty,
                string.Empty
            );

            fb_image_url = m_active_puzzle_group.PlatinumFacebookImageURL;
        }

        GCFacebookManager.on_feed_post_successful_event += facebook_post_complete;
        GCFacebookManager.on_feed_post_failed_event += facebook_post_failed;
        m_attempting_facebook_action = true;
        GCFacebookManager.Instance.post_to_feed(new FacebookPostData(message, GAME_NAME_PRITEZA,
            description, new System.Uri(FacebookPostLink), new System.Uri(fb_image_url)));
    }

	private void facebook_post_complete()
    {
		if (s_facebook_post_successful_event != null)
		{
			s_facebook_post_successful_event();
		}

        NumPuzzlesWithoutAskingAFriend = 0;
        GCFacebookManager.on_feed_post_successful_event -= facebook_post_complete;
        GCFacebookManager.on_feed_post_failed_event -= facebook_post_failed;
        m_attempting_facebook_action = false;
    }

    private void facebook_post_failed(string error)
    {
        facebook_post_complete();
    }
    
    public void log_out_facebook()
    {
        GCFacebookManager.Instance.logout();
    }
        
    /*-----   Instance Data   -----*/

    public void save_instance_data()
    {
        SaveSystem.set_bool(
            "PGM::m_has_ever_logged_into_facebook", HasEverLoggedIntoFacebook);
    }

    public void load_instance_data()
    {
        HasEverLoggedIntoFacebook = SaveSystem.get_bool("PGM::m_has_ever_logged_into_facebook");
    }
}
