#define PROFILING_ENABLED

using UnityEngine;
using System.Collections;
using UnityEngine.SocialPlatforms;

/// <summary>
/// This is the main game loop. It initializes various components and loads/saves game
/// state.
/// </summary>
public class PuzzleMain : MonoBehaviour
{
	public const string PRITEZA_DOWNLOAD_DIR = "http://cdn.priteza.example/priteza/";
    public const string SAVE_STRING_NUMBER_OF_RUNS = "PuzzleMain::NumberOfRuns";

    private const string PRITEZA_WAIT_DISABLER_PURCHASED = "PuzzleMain::PritezaWaitDisablerPurchased";
    private const string SAVED_BUNDLE_VERSION_STRING = "PuzzleMain::SavedBundleVersion";
    private const string SAVED_GAME_VERSION_STRING = "PuzzleMain::SavedGameVersionNumber";
    private const int GAME_VERSION_NUMBER = 1;
    private const string LEGACY_PREF_NOTIFICATIONS_ENABLED = "notifications_enabled";
    private const string FIRST_RUN_PLAYER_PREF_STRING = "PuzzleMain::FirstRunTime";
    private const int DAYS_BEFORE_NEW_BUYER = 1;

    private static NotificationsManager s_notification_instance = null;
    private static System.DateTime s_first_run_time = System.DateTime.MaxValue;

    public static event System.Action on_game_finished_initializing_event = null;

    public static int NumberOfRuns { get; private set; }
    public static bool StarterPackIAPAvailable { get; private set; }
    public static bool IsGameBuilding { get; set; }
    private static PopupSpecialIAP.PopupPlacement s_starter_pack_iap_popup_placement =
        PopupSpecialIAP.PopupPlacement.GameStart;
    public static PopupSpecialIAP.PopupPlacement StarterPackIAPPopupPlacement
    {
        get { return s_starter_pack_iap_popup_placement; }
        set { s_starter_pack_iap_popup_placement = value; }
    }
    public static System.TimeSpan TimeSinceFirstLaunch
    {
        get { return System.DateTime.Now - s_first_run_time; }
    }
    public static bool IsWaitDisablerPurchased
    {
        get
        {
            return IAPOfferRemoveWait.HasPurchased
                || IAPOfferNewBuyer.HasPurchased
                || IAPOfferUnlockAllGroups.HasPurchased;
        }
    }

    private bool m_has_loaded = false;

    private void Awake()
    {
#if UNITY_ANDROID
        init_orientation();
#endif

        NumberOfRuns = SaveSystem.get_int(SAVE_STRING_NUMBER_OF_RUNS, 0);
        SaveSystem.set_int(SAVE_STRING_NUMBER_OF_RUNS, NumberOfRuns + 1);

        if (NumberOfRuns > 0)
        {
            s_first_run_time = TimeUtility.get_date_from_key(FIRST_RUN_PLAYER_PREF_STRING,
                System.DateTime.MaxValue);
        }

        if (s_first_run_time == System.DateTime.MaxValue)
        {
            s_first_run_time = System.DateTime.Now;
            TimeUtility.save_date_with_key(FIRST_RUN_PLAYER_PREF_STRING, s_first_run_time);
        }
    }
    
    private void Start()
    {
        load_instance_data();
        SessionManager.OnApplicationPauseEvent += save_instance_data;
        SessionManager.OnApplicationQuitEvent += () => save_instance_data();
        // Instantiate song metrics in PuzzleMain's scene since it has to be
        // destroyed when this scene is exited. This call is done here to make
        // sure it happens before media manager creates its connection
        // to song metrics server
        UnityHelper.instantiate_singleton<SongMetrics>(null, "SongMetrics");
        CrossPromo.setup(new string[] {"small"});
        StartCoroutine(late_init());
    }

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) //Windows Phone back button
            || Input.GetKeyUp(KeyCode.Return)
#if UNITY_ANDROID
            || Input.GetKeyUp(KeyCode.Menu)
#endif
            )
        {
            GameUIManager.Instance.hardware_button_pressed();
        }  
    }

    private void OnDestroy()
    {
        CodeProfiler.output_results();
    }

    /// <summary>
    /// Sets up the orientation of the game.
    /// </summary>
    private void init_orientation()
    {
        Screen.orientation = ScreenOrientation.Portrait;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.autorotateToLandscapeLeft = false;
    }

    /// <summary>
    /// Initialize various components that need to start without user input.
    /// </summary>
    private IEnumerator late_init()
    {
        yield return new WaitForFixedUpdate();

        if (NumberOfRuns != 0)
        {
            patch_game();
        }
        else
        {
            SaveSystem.set_int(SAVED_GAME_VERSION_STRING, GAME_VERSION_NUMBER);
            SaveSystem.set_string(SAVED_BUNDLE_VERSION_STRING, AppInfo.Instance.Version.ToString());
        }

        MonoBehaviourSingleton<CoinRegenManager>.Instance.initialize();

        PuzzleGroupManager.Instance.late_init();
        GameUIManager.Instance.late_init();

        StartCoroutine(instantiate_plugins());
    }

    private void patch_game()
    {
        int old_game_version = SaveSystem.get_int(SAVED_GAME_VERSION_STRING, 0);

        if (old_game_version != GAME_VERSION_NUMBER)
        {
            if (old_game_version == 0)
            {
                Caching.CleanCache();
                PuzzleGroupManager.Instance.redownload_available_groups();
            }

            SaveSystem.set_int(SAVED_GAME_VERSION_STRING, GAME_VERSION_NUMBER);
        }

        string current_bundle_version = AppInfo.Instance.Version.ToString();
        string saved_bundle_version
            = SaveSystem.get_string(SAVED_BUNDLE_VERSION_STRING, string.Empty);

        if (current_bundle_version != saved_bundle_version)
        {
            PuzzleGroupManager.Instance.refresh_premium_puzzle_images();
            SaveSystem.set_string(SAVED_BUNDLE_VERSION_STRING, current_bundle_version);
        }
    } 

    /// <summary>
    /// This is broken down into a coroutine so that items aren't all hammered in on Awake
    /// and Start.
    /// </summary>
    private IEnumerator instantiate_plugins()
    {
        yield return new WaitForSeconds(1.0f);

        s_notification_instance = NotificationsManager.Instance;

        if (PlayerPrefs.HasKey(LEGACY_PREF_NOTIFICATIONS_ENABLED))
        {
            s_notification_instance.NotificationsEnabled =
                PlayerPrefs.GetInt(LEGACY_PREF_NOTIFICATIONS_ENABLED, 1) == 1;
            PlayerPrefs.DeleteKey(LEGACY_PREF_NOTIFICATIONS_ENABLED);
        }

        yield return wait_for_fixed_update(2);

        UnityHelper.instantiate_singleton<AdSystem4Pics>(PluginPrefabReferences.AdSystem);

        yield return wait_for_fixed_update(2);

        SongAdLogic.initialize();

        SocialNetworkingManager social_networking_manager = SocialNetworkingManager.Instance;
        IAPManager.Instance.on_initialized_event += on_iap_manager_initialized_listener;
        IAPManager.Instance.initialize();

        StartCoroutine(finished_initializing());
    }

    private IEnumerator finished_initializing()
    {
        yield return wait_for_fixed_update(2);
        Automation.log("----- Main init finished -----");

        if (on_game_finished_initializing_event != null)
        {
            on_game_finished_initializing_event();
        }
    }

    private IEnumerator wait_for_fixed_update(int num_updates_to_wait)
    {
        for (int i = 0; i < num_updates_to_wait; ++i)
        {
            yield return new WaitForFixedUpdate();
        }
    }

    public void on_iap_manager_initialized_listener()
    {
        show_game_start_placement();
    }

    private void show_game_start_placement()
    {
            StarterPackIAPAvailable = StarterPackManager.IsStarterPackAvailable;
            StarterPackIAPPopupPlacement = PopupSpecialIAP.PopupPlacement.GameStart;

            if (PopupCoinSale.can_show())
            {
                PopupUIManager.Instance.show_popup(PopupBase.PopupType.CoinSale);
            }
            else if (PopupTapjoySale.can_show())
            {
                PopupUIManager.Instance.show_popup(PopupBase.PopupType.TapjoySale);
            }
            else if (!IAPSaleGeneric.SalePopupShown
                && PopupSpecialIAP.can_show_popup(PopupSpecialIAP.PopupPlacement.GameStart))
            {
                PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
            }
    }

    private void save_instance_data(bool new_session = false)
    {
        if (m_has_loaded)
        {
			PuzzleGroupManager.Instance.save_instance_data();
            PlayerResourceManager.Instance.save_instance_data();
            TutorialManager.Instance.save_instance_data();
            HintManager.Instance.save_instance_data();
            SocialNetworkingManager.Instance.save_instance_data();
            SaveSystem.save_game_state();
        }
    }

    private void load_instance_data()
    {
		PowerManager.Instance.load_instance_data();
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.load_instance_data();
        PuzzleGroupManager.Instance.load_instance_data();
        m_has_loaded = true;
    }
}
