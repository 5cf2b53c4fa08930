/*
 * Builds a nested popup menu of test actions that exists only in debug builds and drives it from
 * one popup list. Each screen is a FunctionMenu holding its labels in display order plus a map
 * from label to action. Opening a screen pushes it onto m_menu_stack and points
 * m_current_function_dictionary and the popup's items at it. menu_item_selected then looks up the
 * popup's current value and runs the matching action. The toggles in the powers screen subscribe
 * handlers to main-screen button events, and those handlers start coroutines that unlock, reset or
 * auto-solve the tapped puzzle group.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// init_coroutine yields this many end-of-frame waits before it touches the FPS tracker
	/// singleton and builds the menu.
	/// </summary>
	private const int NUM_FRAMES_TO_WAIT_FOR_INITIALIZATION = 3;

	/// <summary>
	/// Always inserted with a null action, so it shows in the list but never gets a dictionary
	/// entry. Picking it does nothing, and it can repeat within one menu without a duplicate-key
	/// error.
	/// </summary>
	private const string MENU_SEPARATOR = "----------";
	/// <summary>
	/// set_current_menu appends this label once per menu object. Its presence as a key in
	/// function_dictionary is also how it tells that the Back entry already exists.
	/// </summary>
	private const string BACK_SELECTION = "--! BACK";

	/// <summary>
	/// Replaced by reference in set_current_menu, so lookups always go to the dictionary of the
	/// menu that is currently shown.
	/// </summary>
	private Dictionary<string, System.Action> m_current_function_dictionary = new Dictionary<string, Action>();

	/// <summary>
	/// One screen of the menu. function_list is what the popup displays and may repeat separator
	/// labels. function_dictionary holds only the labels that have an action.
	/// </summary>
	private class FunctionMenu
	{
		/// <summary>
		/// refresh compares Name against POWER_MENU to decide whether to rebuild the screen. The
		/// sale submenus pass literal names instead of these constants.
		/// </summary>
		public const string MAIN_MENU = "main_menu";
		public const string POWER_MENU = "power_menu";
		public const string ADS_MENU = "ads_menu";
		public const string COINS_MENU = "coins_menu";
		public const string TIME_MENU = "time_menu";
		public const string SALES_MENU = "sales_menu";
		public const string SERVER_MENU = "server_menu";
		public const string METRICS_MENU = "metrics_menu";
		public const string ABTEST_MENU = "abtest_menu";

		public Dictionary<string, System.Action> function_dictionary = new Dictionary<string, System.Action>();
		public List<string> function_list = new List<string>();

		public FunctionMenu(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Registers an empty delegate rather than null, so an info line is selectable and plays
		/// the click sound but changes nothing.
		/// </summary>
		public void insert_into_menu(string item_name)
		{
			insert_into_menu(item_name, delegate
			{

			});
		}

		/// <summary>
		/// A null action leaves the label display-only. A non-null action goes through
		/// Dictionary.Add, which throws on a label already in this menu, so each actionable label
		/// in one menu must be unique.
		/// </summary>
		public void insert_into_menu(string item_name, Action action_to_execute)
		{
			if(action_to_execute != null)
			{
				function_dictionary.Add(item_name, action_to_execute);
			}

			function_list.Add(item_name);
		}
	}

	/// <summary>
	/// The bottom entry is the main menu pushed by create_main_menu, and the top entry is the menu
	/// being shown. go_back_a_menu never pops below one entry.
	/// </summary>
	private Stack<FunctionMenu> m_menu_stack = new Stack<FunctionMenu>();

	[SerializeField]
	private GCPopupList m_popup_list;
	[SerializeField]
	private UILabel m_fps_label;

	/// <summary>
	/// These three flags track whether the matching handlers are subscribed. powers_menu reads them
	/// to pick each toggle's ON/OFF label and the opposite switch as its action.
	/// </summary>
	private bool m_unlock_mode_on = false;
	private bool m_auto_complete_group_on = false;
	private bool m_reset_group_complete_on = false;

	private int m_screen_width = 0;

	/// <summary>
	/// Rebuilds the power screen so its toggle labels match the flags. With a stack of [main,
	/// power] and unlock off, picking "Unlock next selection - OFF" sets the flag and calls this.
	/// The stack drops to [main], and then powers_menu pushes a fresh screen that shows "- ON".
	/// Nothing happens unless the popup is open and the power screen sits on top of another menu.
	/// </summary>
	public void refresh()
	{
		if( m_popup_list.isOpen && m_menu_stack.Count > 1 && 
		    m_menu_stack.Peek().Name == FunctionMenu.POWER_MENU)
		{
			go_back_a_menu();
			powers_menu();
		}
	}

	void Start()
	{
		// Outside debug builds the object is destroyed before any coroutine starts, so no menu,
		// FPS logging or event hooks ever exist.
		if(!Debug.isDebugBuild)
		{
			Destroy(gameObject);
			return;
		}

		StartCoroutine(init_coroutine());
	}

	/// <summary>
	/// Waits one fixed update, then deactivates and reactivates the popup's GameObject so its
	/// disable and enable callbacks run again after a layout change.
	/// </summary>
	private IEnumerator on_screen_change()
	{
		yield return new WaitForFixedUpdate();

		m_popup_list.gameObject.SetActive(false);
		m_popup_list.gameObject.SetActive(true);
	}

	private IEnumerator init_coroutine()
	{
		for( int i = 0; i < NUM_FRAMES_TO_WAIT_FOR_INITIALIZATION; i++ )
		{
			yield return new WaitForEndOfFrame();
		}

		// FPS tracking is switched on and logged to a file as part of startup, before the menu is
		// built.
		MonoBehaviourSingleton<FpsTracker>.Instance.FPSTrackingEnabled = true;
		MonoBehaviourSingleton<FpsTracker>.Instance.enable_fps_logging_to_file("FpsSamples.csv");

		create_main_menu();

		// Runs the popup re-enable once after the first items are assigned.
		StartCoroutine(on_screen_change());
	}

	private void create_main_menu()
	{
		FunctionMenu main_menu = new FunctionMenu(FunctionMenu.MAIN_MENU);

		// Each entry ending in "!--" takes a submenu method as its action. A fresh FunctionMenu is
		// built on every opening, so labels that depend on state (times, toggles, platinum mode)
		// are recomputed each time.
		main_menu.insert_into_menu("SERVER !--", server_menu);
		main_menu.insert_into_menu("ADS !--", ads_menu);
		main_menu.insert_into_menu("COINS !--", coins_menu);
		main_menu.insert_into_menu("POWERS !--", powers_menu);
		main_menu.insert_into_menu("METRICS !--", metrics_menu);
		main_menu.insert_into_menu("TIME !--", time_info_menu);
		main_menu.insert_into_menu("SALES !--", sales_menu);
		main_menu.insert_into_menu("ABTest !--", abtest_menu);

		main_menu.insert_into_menu(MENU_SEPARATOR, null);

		main_menu.insert_into_menu("Show Ad IAP", delegate
		{
			show_ad_remover_iap();
		});

		main_menu.insert_into_menu("Show Wait IAP", delegate
		{
			show_wait_remover_iap();
		});

		main_menu.insert_into_menu("Show Starter Pack IAP", delegate
		{
			show_starter_pack_iap();
		});

		// The main menu is made current and pushed but not shown, unlike open_sub_menu. Its Back
		// entry only closes the popup, because the stack then holds a single menu.
		set_current_menu(main_menu);

		m_menu_stack.Push(main_menu);
	}

	private void ads_menu()
	{
		FunctionMenu ads_menu = new FunctionMenu(FunctionMenu.ADS_MENU);

		ads_menu.insert_into_menu("refresh banner ad", delegate
		{
			AdSystem.next_banner();
		});

		ads_menu.insert_into_menu("show idle interstitial", delegate
		{
			AdSystem.show_interstitial("idle", null);
		});

		ads_menu.insert_into_menu("show idle video interstitial", delegate
		{
			AdSystem.show_interstitial("idle_video_interstitial", null);
		});

		open_sub_menu(ads_menu);
	}
	
	private void coins_menu()
	{
		FunctionMenu coins_menu = new FunctionMenu(FunctionMenu.COINS_MENU);

		coins_menu.insert_into_menu("+100 coins", delegate
		{
			add_coins(100);
		});

		coins_menu.insert_into_menu("+1000 coins", delegate
		{
			add_coins(1000);
		});

		coins_menu.insert_into_menu("+10000 coins", delegate
		{
			add_coins(10000);
		});

		coins_menu.insert_into_menu("Infinite Coins!", delegate
		{
			infinite_coins();
		});

		// Added only when this platform flag is set, so the number of entries in this menu varies
		// with the build.
		if (Platforms.IsAmazonUnlocked)
		{
			coins_menu.insert_into_menu("Clear IAP Cooldowns", delegate
			{
				clear_iap_cooldowns();
			});
		}

		coins_menu.insert_into_menu(MENU_SEPARATOR, null);

		coins_menu.insert_into_menu("0 coins", delegate
		{
			// Passes the negated current balance to add_coins. For example, a balance of 557 sends
			// -557.
			add_coins(-MonoBehaviourSingleton<PlayerResourceManager>.Instance.CurrentCurrency);
		});

		coins_menu.insert_into_menu(MENU_SEPARATOR, null);

		// Nests a third level, so while it is open the stack is [main, coins, hints].
		coins_menu.insert_into_menu("HINTS !--", hints_menu);

		open_sub_menu(coins_menu);
	}

	private void hints_menu()
	{
		FunctionMenu hints_menu = new FunctionMenu(FunctionMenu.COINS_MENU);
		
		hints_menu.insert_into_menu("+10 hints", delegate
		{
			add_hints(10);
		});

		hints_menu.insert_into_menu("+50 hints", delegate
		{
			add_hints(50);
		});
		
		hints_menu.insert_into_menu("+100 hints", delegate
		{
			add_hints(100);
		});
		
		hints_menu.insert_into_menu(MENU_SEPARATOR, null);
		
		hints_menu.insert_into_menu("0 hints", delegate
		{
			// Uses the same negation as the coin reset, here applied to the current hint count.
			add_hints(-MonoBehaviourSingleton<PlayerResourceManager>.Instance.CurrentHints);
		});
		
		open_sub_menu(hints_menu);
	}

	/// <summary>
	/// The entries depend on whether the current group is in platinum mode and on the three toggle
	/// flags. refresh rebuilds this screen after a toggle changes.
	/// </summary>
	private void powers_menu()
	{
		FunctionMenu power_menu = new FunctionMenu(FunctionMenu.POWER_MENU);

		power_menu.insert_into_menu("Remove letters", delegate
		{
			max_out_power(PowerBase.PowerType.RemoveLetter, true);
		});

		power_menu.insert_into_menu("Solve puzzle", delegate
		{
			max_out_power(PowerBase.PowerType.SolveLetter, true);
		});

		power_menu.insert_into_menu("Solve puzzle - no popup", delegate
		{
			max_out_power(PowerBase.PowerType.SolveLetter, false);
		});

		power_menu.insert_into_menu(MENU_SEPARATOR, null);

		// Checks the group for null before reading IsPlatinumMode. With no current group, only the
		// plain "Solve puzzle group" entry appears.
		if(PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && 
		   PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode)
		{
			power_menu.insert_into_menu("Solve platinum - one record", delegate
			{
				// The 1, 2 and 3 here become solve_puzzle_group's platinum_count. The non-platinum
				// entry relies on the default of 0.
				solve_puzzle_group(1);
			});

			power_menu.insert_into_menu("Solve platinum - two records", delegate
			{
				solve_puzzle_group(2);
			});

			power_menu.insert_into_menu("Solve platinum - three records", delegate
			{
				solve_puzzle_group(3);
			});
		}
		else
		{
			power_menu.insert_into_menu("Solve puzzle group", delegate
			{
				solve_puzzle_group();
			});
		}

		power_menu.insert_into_menu(MENU_SEPARATOR, null);

		if(m_unlock_mode_on)
		{
			// Each toggle's label shows the current state, and its action is the opposite switch.
			// Repeated picks therefore alternate between subscribing and unsubscribing.
			power_menu.insert_into_menu("Unlock next selection - ON", turn_off_group_unlocking);
		}
		else
		{
			power_menu.insert_into_menu("Unlock next selection - OFF", turn_on_group_unlocking);
		}

		if(m_auto_complete_group_on)
		{
			power_menu.insert_into_menu("Auto Complete Group - ON", turn_off_auto_complete_group);
		}
		else
		{
			power_menu.insert_into_menu("Auto Complete Group - OFF", turn_on_auto_complete_group);
		}

		if(m_reset_group_complete_on)
		{
			power_menu.insert_into_menu("Reset Selected Group - ON", turn_off_reset_group);
		}
		else
		{
			power_menu.insert_into_menu("Reset Selected Group - OFF", turn_on_reset_group);
		}
		
		open_sub_menu(power_menu);
	}

	private void time_info_menu()
	{
		FunctionMenu time_info_menu = new FunctionMenu(FunctionMenu.TIME_MENU);

		bool device_time_enabled = false;
		// The info lines are fixed strings computed when the screen opens and do not update while
		// it is shown.
		time_info_menu.insert_into_menu("Device Time Enabled: " + device_time_enabled);

		time_info_menu.insert_into_menu("Login Time Set: " + NetworkTime.IsLoginDateSet);

		time_info_menu.insert_into_menu("Current Time: " + NetworkTime.ProjectedDate.ToString("G"));

		// The remaining-time line is added only when regen is not Disabled.
		if(MonoBehaviourSingleton<CoinRegenManager>.Instance.RegenType != CoinRegenManager.RegenTypes.Disabled)
		{
			time_info_menu.insert_into_menu("Regen Time Remaining: " + TimeHelper.format_time_variable_format(MonoBehaviourSingleton<CoinRegenManager>.Instance.get_time_remaining()));
		}

		if(MonoBehaviourSingleton<CoinRegenManager>.Instance.RegenType == CoinRegenManager.RegenTypes.Timer)
		{
			time_info_menu.insert_into_menu("Set Regen Time to 5s", delegate
			{
			});
		}

		open_sub_menu(time_info_menu);
	}

	private void sales_menu()
	{
		FunctionMenu sales_menu = new FunctionMenu(FunctionMenu.SALES_MENU);

		sales_menu.insert_into_menu("Coin Sale", coin_sale_menu);
		sales_menu.insert_into_menu("Tapjoy Sale", tapjoy_sale_menu);

		if(Platforms.platform == Platform.Android && !Platforms.IsAmazon)
		{
			sales_menu.insert_into_menu("Consume Google Entitlements", delegate
			{
			});
		}

		open_sub_menu(sales_menu);
	}

	private void coin_sale_menu()
	{
		FunctionMenu coin_sale_menu = new FunctionMenu("coin_sale_menu");

		// DateUntilCanShow is converted to local time before its date and time parts are
		// formatted.
		System.DateTime popup_cooldown_date = PopupCoinSale.DateUntilCanShow.ToLocalTime();

		coin_sale_menu.insert_into_menu(string.Format("Popup can show: {0} {1}", popup_cooldown_date.ToShortDateString(), popup_cooldown_date.ToLongTimeString()));
		
		coin_sale_menu.insert_into_menu("Reset Popup Cooldown", delegate
		{
		});

		open_sub_menu(coin_sale_menu);
	}

	private void tapjoy_sale_menu()
	{
		FunctionMenu tapjoy_sale_menu = new FunctionMenu("tapjoy_sale_menu");

		System.DateTime popup_cooldown_date = PopupTapjoySale.DateUntilCanShow.ToLocalTime();

		tapjoy_sale_menu.insert_into_menu(string.Format("Popup can show: {0} {1}", popup_cooldown_date.ToShortDateString(), popup_cooldown_date.ToLongTimeString()));

		tapjoy_sale_menu.insert_into_menu("Reset Popup Cooldown", delegate
		{
		});

		open_sub_menu(tapjoy_sale_menu);
	}

	private void server_menu()
	{
		FunctionMenu server_menu = new FunctionMenu(FunctionMenu.SERVER_MENU);

		server_menu.insert_into_menu("ask for manifest.json", delegate
		{
			DownloadManager4Pics.Instance.ask_server_for_bundle_download_info();
		});

		server_menu.insert_into_menu("clear download cache", delegate
		{
			// Clears the asset bundle cache that Unity keeps.
			Caching.CleanCache();
		});

		open_sub_menu(server_menu);
	}

	private void metrics_menu()
	{
		FunctionMenu metrics_menu = new FunctionMenu(FunctionMenu.METRICS_MENU);
		
		metrics_menu.insert_into_menu("gen 500 fake disk packets", delegate
		{
			generate_fake_metrics_packets(500);
		});
		
		metrics_menu.insert_into_menu("delete cached packets", delegate
		{
		});
		
		open_sub_menu(metrics_menu);
	}

	private void abtest_menu()
	{
		FunctionMenu abtest_menu = new FunctionMenu(FunctionMenu.ABTEST_MENU);
		
		abtest_menu.insert_into_menu("export ab variable dashboard state", delegate
		{
			// The two exports differ only in the boolean argument.
			ABVariableFileOverrides.Instance.export_variable_state(string.Empty, true);
		});
		
		abtest_menu.insert_into_menu("export ab variable local state", delegate
		{
			ABVariableFileOverrides.Instance.export_variable_state(string.Empty, false);
		});
		
		open_sub_menu(abtest_menu);
	}

	/// <summary>
	/// Writes number_to_generate copies of one packet into the metrics save directory, with file
	/// names numbered from 10000. For 500, that makes files 10000 through 10499. The number is
	/// appended straight onto SaveDirectory, so the files land inside it only if that path ends in
	/// a separator. WriteAllText overwrites files of the same name. A failure partway leaves the
	/// earlier files in place.
	/// </summary>
	private void generate_fake_metrics_packets(int number_to_generate)
	{
		// A fixed JSON packet, written verbatim to every file.
		string fake_packet = "{\"header\":{\"data_version\":1, \"app_id\":\"49\", \"advertiser_id\":\"00000000-0000-0000-0000-000000000000\", \"user_id\":\"\", \"session_num\":40, \"packet_id\":10008},\"events_block\":[{\"timestamp\":1438708756511, \"network_time_delta\":\"\", \"timezone\":-18000, \"id\":10000, \"name\":\"ABTest:Variables\", \"event_data\":{\"AdditionalData\":\"{\\\"StartingCoins\\\":500,\\\"CoinReward\\\":1,\\\"CoinRegen.Enabled\\\":false,\\\"CoinRegen.Type\\\":\\\"Timer\\\",\\\"CoinRegen.BaseRegenAmount\\\":30,\\\"CoinRegen.MaxRegenAmount\\\":30,\\\"CoinRegen.RegenTime\\\":240,\\\"CoinRegen.DailyResetHour\\\":11,\\\"CoinRegen.RequireNetwork\\\":true,\\\"CoinRegen.FirstCollectInstant\\\":true,\\\"PuzzlePackCost\\\":150,\\\"PlatinumRetryCost\\\":10,\\\"HintButtonEnabled\\\":1,\\\"SolvePowerEnabled\\\":0,\\\"ShufflePowerEnabled\\\":1,\\\"RemoveLetterCost\\\":75,\\\"AddLetterCost\\\":25,\\\"SolvePuzzleCost\\\":150,\\\"RevealNextPicCost\\\":10,\\\"FreeUsesRemoveLetter\\\":1,\\\"FreeUsesSolveLetter\\\":1,\\\"FreeUsesSolvePuzzle\\\":1,\\\"ProgressionType\\\":\\\"Linear\\\",\\\"TimeGateDuration\\\":\\\"0,0,0,0,-1\\\",\\\"VideoUnlockAvailable\\\":1,\\\"ConstantGroupUnlockCost\\\":30,\\\"AlternateMapScreen\\\":true,\\\"ShowAffiliateLink\\\":1,\\\"LocalNotification\\\":1,\\\"StuckIdleTime\\\":120,\\\"PlatinumModeEnabled\\\":1,\\\"PlatinumStartLevel\\\":5,\\\"VideoAdsEnabled\\\":true,\\\"VideoAdReward\\\":25,\\\"PuzzlesBeforeRateUsPopup\\\":5,\\\"RateUsTitle\\\":\\\"Rate Us\\\",\\\"RateUsMessage\\\":\\\"Would you kindly rate our app?\\\",\\\"IsKontagentActive\\\":true,\\\"PopupLockedTimedUnlockString\\\":\\\"This group will unlock in HH:MM:SS.\\\\nHaving Fun? You can unlock this group for {0} {1}.\\\",\\\"PopupLockedDescriptionString\\\":\\\"Do you wish to unlock for XX coins?\\\",\\\"PopupLockedCannotAffordString\\\":\\\"You cannot afford XX coins to unlock.\\\",\\\"PopupLockedCannotUnlockString\\\":\\\"Complete more puzzle groups to make this group available.\\\",\\\"IAPAmount.Coins.TierOne\\\":250}\"}},{\"timestamp\":1438708756514, \"network_time_delta\":\"\", \"timezone\":-18000, \"id\":10001, \"name\":\"ABTest:Variables\", \"event_data\":{\"AdditionalData\":\"{\\\"IAPAmount.Coins.TierTwo\\\":600,\\\"IAPAmount.Coins.TierThree\\\":2000,\\\"IAPAmount.Coins.TierFour\\\":5000,\\\"SendLeanplumMetrics\\\":true,\\\"DisabledMetricEvents\\\":\\\"\\\"}\"}},{\"timestamp\":1438708756519, \"network_time_delta\":\"\", \"timezone\":-18000, \"id\":10002, \"name\":\"Performance:LeanPlum:ServerResponded\", \"event_value\":\"0\", \"event_data\":{\"Value\":\"0\"}},{\"timestamp\":1438708772561, \"network_time_delta\":-1, \"timezone\":-18000, \"id\":10003, \"name\":\"Resources:Coins:Gained\", \"event_data\":{\"Type\":\"PuzzleSolved\", \"Balance\":\"556\"}},{\"timestamp\":1438708772561, \"network_time_delta\":-1, \"timezone\":-18000, \"id\":10004, \"name\":\"Puzzles:PuzzleGuessed\", \"event_value\":\"1\", \"event_data\":{\"AdditionalData\":\"{\\\"FalseLetters\\\":null, \\\"LetterBank\\\":\\\"\\\", \\\"Answer\\\":\\\"White Wedding\\\"}\", \"GroupNumber\":\"01\", \"PuzzleNumber\":\"10\", \"IsPlatinum\":\"False\", \"Value\":\"1\"}},{\"timestamp\":1438708772561, \"network_time_delta\":-1, \"timezone\":-18000, \"id\":10005, \"name\":\"Puzzles:PuzzleSolved\", \"event_value\":\"11\", \"event_data\":{\"AdditionalData\":\"{\\\"FalseLetters\\\":null, \\\"LetterBank\\\":\\\"\\\", \\\"Answer\\\":\\\"White Wedding\\\"}\", \"GroupNumber\":\"01\", \"PuzzleNumber\":\"10\", \"IsPlatinum\":\"False\", \"GuessCount\":\"0\", \"Value\":\"11\"}},{\"timestamp\":1438708777491, \"network_time_delta\":-1, \"timezone\":-18000, \"id\":10006, \"name\":\"Resources:Coins:Gained\", \"event_data\":{\"Type\":\"Debug\", \"Balance\":\"557\"}},{\"timestamp\":1438708786658, \"network_time_delta\":-1, \"timezone\":-18000, \"id\":10007, \"name\":\"PuzzleGroups:GroupUnlocked\", \"event_value\":\"30\", \"event_data\":{\"GroupNumber\":\"02\", \"Type\":\"Time\", \"Balance\":\"662\", \"Value\":\"30\"}},{\"timestamp\":1438708786658, \"network_time_delta\":-1, \"timezone\":-18000, \"id\":10008, \"name\":\"PuzzleGroups:GroupCompleted\", \"event_value\":\"0\", \"event_data\":{\"GroupNumber\":\"01\", \"IsPlatinum\":\"False\", \"Value\":\"0\"}}]}";
		int start_id = 10000;
		int end_id = start_id + number_to_generate;
		
		try
		{
			if(!System.IO.Directory.Exists(GCMetricsAdapter.SaveDirectory))
			{
				System.IO.Directory.CreateDirectory(GCMetricsAdapter.SaveDirectory);
			}
			
			// end_id is exclusive, so exactly number_to_generate files are attempted.
			for(int i = start_id; i < end_id; ++i)
			{
				string file_path = GCMetricsAdapter.SaveDirectory + i;
				System.IO.File.WriteAllText(file_path, fake_packet);
			}
		}
		catch (System.Exception)
		{
		}
	}

	private void set_current_menu(FunctionMenu menu)
	{
		// Appends the separator and Back entries only the first time a menu object is shown.
		// Returning to it via go_back_a_menu neither duplicates them nor hits Dictionary.Add's
		// duplicate-key exception.
		if(!menu.function_dictionary.ContainsKey(BACK_SELECTION))
		{
			menu.insert_into_menu(MENU_SEPARATOR, null);

			menu.insert_into_menu(BACK_SELECTION, go_back_a_menu);
		}

		m_current_function_dictionary = menu.function_dictionary;
		// The popup receives the menu's own list object, so entries added to it later also affect
		// what the popup holds.
		m_popup_list.items = menu.function_list;
	}

	/// <summary>
	/// Closes before swapping items and shows afterwards, so the popup reopens with the new menu's
	/// labels and that menu on top of the stack.
	/// </summary>
	private void open_sub_menu(FunctionMenu menu)
	{
		m_popup_list.Close();
		set_current_menu(menu);
		m_menu_stack.Push(menu);
		m_popup_list.Show();
	}

	/// <summary>
	/// Pops the top menu and reshows the one beneath it. With only the main menu left, the stack is
	/// untouched and the popup simply closes. For example, a stack of [main, coins, hints] becomes
	/// [main, coins].
	/// </summary>
	private void go_back_a_menu()
	{
		if(m_menu_stack.Count > 1)
		{
			m_popup_list.Close();
			m_menu_stack.Pop();
			FunctionMenu previous_menu = m_menu_stack.Peek();
			set_current_menu(previous_menu);
			m_popup_list.Show();
		}
		else
		{
			m_popup_list.Close();
		}
	}

	void Update()
	{
		// Closes the popup without touching the stack, so the top menu stays current.
		if(Input.GetKeyUp(KeyCode.Escape) || Input.GetKeyUp(KeyCode.Menu))
		{
			m_popup_list.Close();
		}

		if(m_fps_label != null)
		{
			m_fps_label.text = MonoBehaviourSingleton<FpsTracker>.Instance.FPS + " FPS";
		}

		// m_screen_width starts at 0, so the first Update normally triggers this too, and it does
		// so again on every width change.
		if(m_screen_width != Screen.width)
		{
			m_screen_width = Screen.width;
			StartCoroutine(on_screen_change());
		}
	}

	/// <summary>
	/// A separator or unknown label finds nothing and runs nothing. A found action plays the click
	/// sound before it runs, and it may itself replace the current menu. The popup value is cleared
	/// whether or not anything ran.
	/// </summary>
	public void menu_item_selected()
	{
		Action selection_action = null;

		if(m_current_function_dictionary.TryGetValue(m_popup_list.value, out selection_action))
		{
			if(selection_action != null)
			{
				SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_CLICK, 0f);
				selection_action();
			}
		}

		m_popup_list.value = null;
	}

	private void add_coins(int coins)
	{
		// Gives the coins with the Debug gain source. Negative amounts come through here from the
		// "0 coins" entry.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.gain_currency(coins, false, false, PlayerResourceManager.CurrencyGainSource.Debug);
	}

	private void infinite_coins()
	{
		// Flips the infinite-coins flag, so each pick alternates it.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.InfiniteCoinsEnabled = (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.InfiniteCoinsEnabled);
	}

	private void add_hints(int hints)
	{
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.gain_hints(hints, false, false, PlayerResourceManager.HintGainSource.Debug);
	}

	/// <summary>
	/// Skips null or empty ids and any id that does not resolve to an offer. It clears the timer
	/// named after each offer plus "_Cooldown", so an offer named X clears "X_Cooldown".
	/// </summary>
	private void clear_iap_cooldowns()
	{
		foreach (string id in IAPManager.Instance.all_offer_ids)
		{
			if (!string.IsNullOrEmpty(id))
			{
				IAPOffer offer = IAPManager.Instance.get_offer_by_offer_id(id);
				if (offer != null)
				{
					CyleBex.TimerManager.clear_timer(offer.Name + "_Cooldown");
				}
			}
		}
	}

	/// <summary>
	/// Does nothing when there is no current puzzle or a tutorial is showing. Otherwise it uses the
	/// power repeatedly at zero cost until use_power returns false or MAX_LETTERS_ALLOWED_IN_POOL
	/// uses are reached.
	/// </summary>
	private void max_out_power(PowerBase.PowerType power_type, bool show_success_popup)
	{
		Puzzle puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		
		if(puzzle != null && !TutorialManager.Instance.is_tutorial_showing())
		{
			PowerBase power = PowerManager.Instance.get_power(power_type);

			if(power != null)
			{
				// Metrics are suppressed around the loop and turned back on afterwards.
				SongMetrics.SuppressMetrics = true;

				for(int i = 0; i < PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL; ++i)
				{
					// The cost is set to 0 before every use. After the loop, OriginalCurrencyCost
					// is restored.
					power.currency_cost = 0;

					if(!PowerManager.Instance.use_power(power_type))
					{
						break;
					}
				}

				power.currency_cost = power.OriginalCurrencyCost;

				// enable again
				SongMetrics.SuppressMetrics = false;

				// When no popup is wanted, it dismisses the success popup that matches the group
				// type, either the regular one or the platinum one.
				if(!show_success_popup)
				{
					if(!PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum)
					{
						PopupSuccess popup_success = PopupUIManager.Instance.get_popup(PopupBase.PopupType.Success) as PopupSuccess;

						if(popup_success != null)
						{
							popup_success.dismiss();
						}
					}
					else
					{
						PopupPlatinumSuccess popup_platinum_success = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumSuccess) as PopupPlatinumSuccess;
						
						if(popup_platinum_success != null)
						{
							popup_platinum_success.dismiss();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Sounds are muted for the whole run. A platinum group first gets its record count set. After
	/// that, SolveLetter is maxed once per unfinished puzzle without a popup. With 4 of 12 done,
	/// that is 8 calls, each acting on whatever CurrentPuzzle is at that moment.
	/// </summary>
	private void solve_puzzle_group(int platinum_count = 0)
	{
		SoundManager.SuppressSounds = true;

		PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;

		if(puzzle_group != null)
		{
			if(puzzle_group.IsPlatinumMode)
			{
				puzzle_group.debug_set_platinum_records(platinum_count);
			}

			for(int i = puzzle_group.NumberOfPuzzlesCompleted; i < puzzle_group.TotalNumberOfPuzzles; ++i)
			{
				max_out_power(PowerBase.PowerType.SolveLetter, false);
			}
		}

		SoundManager.SuppressSounds = false;
	}

	private void show_ad_remover_iap()
	{
		// The top popup is dismissed and the debug offer is set before SpecialIAP is shown, so the
		// popup opens with that offer.
		PopupUIManager.Instance.dismiss_top_popup();
		PopupSpecialIAP.set_debug_iap_offer(IAPIDs.IAPAdDisabler);
		PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
	}
	
	private void show_wait_remover_iap()
	{
		PopupUIManager.Instance.dismiss_top_popup();
		PopupSpecialIAP.set_debug_iap_offer(IAPIDs.IAPWaitDisabler);
		PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
	}
	
	private void show_starter_pack_iap()
	{
		PopupUIManager.Instance.dismiss_top_popup();
		PopupSpecialIAP.set_debug_iap_offer(IAPIDs.IAPStarterPackA);
		PopupUIManager.Instance.show_popup(PopupBase.PopupType.SpecialIAP);
	}

	/// <summary>
	/// Subscribes the handler, records the flag and calls refresh so the power screen relabels. The
	/// ON/OFF labels keep subscribe and unsubscribe alternating.
	/// </summary>
	private void turn_on_group_unlocking()
	{
		GameUIManager.MainScreen.m_locked_group_button_clicked += unlock_any_group;
		m_unlock_mode_on = true;
		refresh();
	}

	private void turn_off_group_unlocking()
	{
		GameUIManager.MainScreen.m_locked_group_button_clicked -= unlock_any_group;
		m_unlock_mode_on = false;
		refresh();
	}

	private void turn_on_auto_complete_group()
	{
		GameUIManager.MainScreen.m_load_puzzle_group_button_clicked += auto_complete_group;
		m_auto_complete_group_on = true;
		refresh();
	}

	private void turn_off_auto_complete_group()
	{
		GameUIManager.MainScreen.m_load_puzzle_group_button_clicked -= auto_complete_group;
		m_auto_complete_group_on = false;
		refresh();
	}

	private void turn_on_reset_group()
	{
		// Hooks the same handler to both the locked-group button and the platinum load button. If
		// unlock mode is also on, a locked-group tap starts both coroutines.
		GameUIManager.MainScreen.m_locked_group_button_clicked += reset_group_complete_status;
		GameUIManager.MainScreen.m_platinum_load_puzzle_group_button_clicked += reset_group_complete_status;
		m_reset_group_complete_on = true;
		refresh();
	}
	
	private void turn_off_reset_group()
	{
		GameUIManager.MainScreen.m_locked_group_button_clicked -= reset_group_complete_status;
		GameUIManager.MainScreen.m_platinum_load_puzzle_group_button_clicked -= reset_group_complete_status;
		m_reset_group_complete_on = false;
		refresh();
	}

	/// <summary>
	/// Each of these three handlers only starts a coroutine with the tapped group's index, so the
	/// work happens after the click has been processed.
	/// </summary>
	private void unlock_any_group(int puzzle_group_index)
	{
		StartCoroutine(wait_for_end_of_frame_to_unlock(puzzle_group_index));
	}

	private void auto_complete_group(int puzzle_group_index)
	{
		StartCoroutine(wait_for_group_load_to_complete(puzzle_group_index));
	}

	private void reset_group_complete_status(int puzzle_group_index)
	{
		StartCoroutine(wait_for_end_of_frame_to_reset_group_progress(puzzle_group_index));
	}

	/// <summary>
	/// After one end-of-frame wait, it resolves the index against the pack groups or the regular
	/// groups depending on LoadingSpecialGroup. It then unlocks the group by the Debug method and
	/// also marks special packs as purchased.
	/// </summary>
	private IEnumerator wait_for_end_of_frame_to_unlock(int puzzle_group_index)
	{
		yield return new WaitForEndOfFrame();

		PuzzleGroup puzzle_group;

		if(!PuzzleGroupManager.LoadingSpecialGroup)
		{
			puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(puzzle_group_index);
		}
		else
		{
			puzzle_group = PuzzleGroupManager.Instance.get_puzzle_pack_group(puzzle_group_index);
		}

		if(puzzle_group != null)
		{
			puzzle_group.set_puzzle_group_locked_state(false, PuzzleGroup.GroupUnlockMethod.Debug, 0, true);

			if(PuzzleGroupManager.LoadingSpecialGroup)
			{
				puzzle_group.set_special_puzzle_pack_is_purchased(true, PuzzleGroup.GroupUnlockMethod.Debug, 0);
			}

			// With auto-complete on, it switches to the puzzle screen and chains into
			// auto_complete_group, so one tap both unlocks and solves the group.
			if(m_auto_complete_group_on)
			{
				GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen, true);
				auto_complete_group(puzzle_group_index);
			}
		}
	}

	private IEnumerator wait_for_group_load_to_complete(int puzzle_group_index)
	{
		// A one-second wait gives the group screen time to load before solving starts.
		yield return new WaitForSeconds(1f);

		PuzzleGroup puzzle_group;

		if(!PuzzleGroupManager.LoadingSpecialGroup)
		{
			puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(puzzle_group_index);
		}
		else
		{
			puzzle_group = PuzzleGroupManager.Instance.get_puzzle_pack_group(puzzle_group_index);
		}

		// The flag is checked again after the wait, so turning auto-complete off within that
		// second stops the solve. Otherwise the group is loaded and switched to before
		// solve_puzzle_group runs.
		if(m_auto_complete_group_on)
		{
			puzzle_group.load_puzzle_group();
			PuzzleGroupManager.Instance.switch_to_puzzle_group(puzzle_group_index);
			solve_puzzle_group();
		}
	}

	/// <summary>
	/// Clears the group's completion status but leaves it unlocked. For special packs it also marks
	/// the pack as not purchased.
	/// </summary>
	private IEnumerator wait_for_end_of_frame_to_reset_group_progress(int puzzle_group_index)
	{
		yield return new WaitForEndOfFrame();

		PuzzleGroup puzzle_group;
		
		if(!PuzzleGroupManager.LoadingSpecialGroup)
		{
			puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(puzzle_group_index);
		}
		else
		{
			puzzle_group = PuzzleGroupManager.Instance.get_puzzle_pack_group(puzzle_group_index);
		}

		if(puzzle_group != null)
		{
			puzzle_group.reset_group_complete_status();
			puzzle_group.set_puzzle_group_locked_state(false, PuzzleGroup.GroupUnlockMethod.Debug, 0, true);

			if(PuzzleGroupManager.LoadingSpecialGroup)
			{
				puzzle_group.set_special_puzzle_pack_is_purchased(false, PuzzleGroup.GroupUnlockMethod.Debug, 0);
			}
		}
	}
}
