/*
 * Builds and owns every puzzle group, the numbered regular groups and the premium pack groups, and
 * routes gameplay through whichever group is current. Groups are created in init from packaged
 * counts plus a saved or default download manifest, and more can be appended later from new
 * download info. After creation, load_instance_data restores each group's saved state, rebuilds
 * the static progress counters and marks the manager loaded, while late_init patches old
 * advancement saves and schedules an out-of-puzzles check. During play, answers arrive through
 * SolutionUIManager's event and are checked against the current group, and dismissing the result
 * popup advances the puzzle or closes the group. Most public state is static or event based, so
 * other systems read progress without holding the instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PuzzleGroupManager : MonoBehaviour
{
	//
	//	tunables
	//
	public const int NUM_PACKAGED_PUZZLE_GROUPS_PRITEZA = 63;
	/// <summary>
	/// Number of premium pack groups created as packaged content; these go into the separate pack
	/// list.
	/// </summary>
	public const int NUM_PACKAGED_PUZZLE_PACK_GROUPS_PRITEZA = 9;
	public const int MAX_LETTERS_ALLOWED_IN_POOL = 14;
	public const int MAX_LENGTH_OF_WORD = 10;
	public const int MAX_LENGTH_OF_LINE = 10;
	public const string PRITEZA_PUZZLE_PREFABS_FOLDER = "PuzzlePrefabs";
	public const string PUZZLE_PREFABS_PREFIX = "Puzzles";
	public const string PUZZLE_PACK_PREFABS_PREFIX = "Premium";
	
	// save game states
	const int PUZZLE_GROUP_MANAGER_VERSION = 1;
	/// <summary>
	/// Save key for the stored manager version; late_init compares it to
	/// PUZZLE_GROUP_MANAGER_VERSION to run the advancement patch once.
	/// </summary>
	const string PUZZLE_GROUP_MANAGER_VERSION_SAVE_STRING = "PGM::Version";
	/// <summary>
	/// Save key under which IsGroupAutoDLEnabled is persisted; load_instance_data reads it back
	/// with a default of true.
	/// </summary>
	const string PUZZLE_GROUP_MANAGER_AUTO_DL_ENABLED_SAVE_STRING = "PGM::AutoDL";
	
	// advancement case
	const string ADVANCEMENT_CASE_PLAYER_PREF = "CS::AdvancementBehavior";
	/// <summary>
	/// Zero, which is also the value Locked takes in PuzzleAdvancementBehavior; used both as the
	/// locked advancement case and as the default when no manager version is saved.
	/// </summary>
	const int ADVANCEMENT_CASE_LOCKED_VALUE = 0;
	/// <summary>
	/// Seconds check_out_of_puzzles waits after late_init before comparing completed groups with
	/// the total.
	/// </summary>
	const float TIME_UNTIL_OUT_OF_PUZZLES_CHECK = 10f;
	
	/// <summary>
	/// Texture exposed through DefaultPremiumTexture.
	/// </summary>
	[SerializeField] Texture m_default_premium_texture;
	/// <summary>
	/// Built-in name, description and texture for packaged premium packs, matched to packs by their
	/// position in the pack list.
	/// </summary>
	[SerializeField] PremiumPuzzlePackInfo[] m_built_in_premium_info;
	/// <summary>
	/// One-based group numbers (group_index + 1) that always skip the unlock timer, whatever the
	/// caller passes to create_a_puzzle_group.
	/// </summary>
	[SerializeField] List<int> m_groups_to_skip_unlock_timer;
	/// <summary>
	/// Per-pack unlock requirements, read by get_mystery_box_groups_to_complete only when
	/// ALTERNATE_MAP_SCREEN is on.
	/// </summary>
	[SerializeField] MysteryBoxDefinitions[] m_mystery_box_defines;
	/// <summary>
	/// Optional asset bundle overrides keyed by one-based group number, applied at the start of
	/// load_instance_data.
	/// </summary>
	List<PuzzleGroupDescription> m_replacement_puzzle_groups;
	
	//	contains global singleton functions
	static PuzzleGroupManager s_instance = null;
	
	//for sorting note prefab groups out of asset bundles
	List<PuzzleGroup> m_puzzle_groups = null;
	/// <summary>
	/// Premium pack groups; the index in m_current_puzzle_group_index refers to this list while
	/// LoadingSpecialGroup is true.
	/// </summary>
	List<PuzzleGroup> m_puzzle_pack_groups = null;
	public List<PuzzleGroup> m_vertical_list_of_groups;
	/// <summary>
	/// Index of the active group in the list chosen by LoadingSpecialGroup; -1 means no group is
	/// active and CurrentPuzzleGroup returns null.
	/// </summary>
	int m_current_puzzle_group_index = -1;
	
	/// <summary>
	/// Static progress counters, filled from saved groups in load_puzzle_instance_data and then
	/// updated as puzzles and groups complete or unlock.
	/// </summary>
	private static int s_num_completed_puzzles = 0;
	/// <summary>
	/// Counts groups that are complete or in platinum mode, both regular and special;
	/// FreePuzzleGroupsCompleted subtracts the special ones.
	/// </summary>
	private static int s_num_completed_groups = 0;	//	includes special groups
	private static int s_num_unlocked_groups = 0;
	private static int s_num_completed_special_pack_groups = 0;

	/// <summary>
	/// Picks which list CurrentPuzzleGroup, IsInPlatinumPuzzle and the click handlers index into.
	/// </summary>
	public static bool LoadingSpecialGroup { get; set; } // Flag used to load the Special Group

	//while tracking the current puzzle, at what try are we with this instance of the puzzle?
	public int CurrentPuzzleTryAttempts { get; private set; }
	
	/// <summary>
	/// Set when a non-platinum or platinum run finishes its last puzzle in
	/// puzzle_solution_inputted.
	/// </summary>
	public PuzzleGroup LastPuzzleGroupCompleted { get; private set; }
	/// <summary>
	/// Set by switch_to_puzzle_group whenever a valid group is loaded.
	/// </summary>
	public PuzzleGroup LastPuzzleGroupStarted { get; private set; }
	/// <summary>
	/// Counts correct answers since the last power use; reset by
	/// reset_num_puzzles_without_using_power on PowerBase.s_power_used.
	/// </summary>
	private int m_num_puzzles_without_using_power = 0;
	
	/// <summary>
	/// Becomes true once any loaded group is found in platinum mode, which makes
	/// PuzzleGroupsUntilPlatinum return 0.
	/// </summary>
	private static bool s_has_started_platinum = false;
	/// <summary>
	/// Default true; overwritten from the save on load_instance_data.
	/// </summary>
	private static bool s_group_auto_dl_enabled = true;
	
	//for case studies - time gate setups
	float[] m_required_minutes_per_group = null;
	/// <summary>
	/// Set at the end of load_instance_data; until then create_a_puzzle_group skips loading saved
	/// data and save_instance_data does nothing.
	/// </summary>
	bool m_has_loaded = false;
	
	//
	//
	//	events
	//
	//
	public static event System.Action<PuzzleGroup,int> s_puzzle_completed_event;
	public static event System.Action<PuzzleGroup> s_puzzle_incorrect_event;
	public static event System.Action<PuzzleGroup> s_puzzle_group_loaded_event;
	public static event System.Action<PuzzleGroup> s_puzzle_group_completed_event;
	/// <summary>
	/// Raised when a success popup is dismissed and the group still has a next puzzle.
	/// </summary>
	public static event System.Action<PuzzleGroup> s_puzzle_completed_and_popup_dismissed_event;
	/// <summary>
	/// Raised when a success popup is dismissed and the group has no next puzzle, after switching
	/// to the main screen.
	/// </summary>
	public static event System.Action s_puzzle_group_completed_and_popup_dismissed_event;
	public static event System.Action s_all_puzzle_groups_unlocked;
	public static event System.Action<bool> s_auto_download_toggled;
	
	void Awake()
	{
		// Only the first manager to wake becomes the singleton and runs init; if the Instance
		// getter already created it, Awake does not init again.
		if (s_instance == null)
		{
			s_instance = this;
			init();
		}
	}

	public static PuzzleGroupManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				// Lazy path for callers that run before Awake: finds the scene object by name and
				// runs init right away, so init happens once either way.
				s_instance = GameObject.Find("PuzzleGroupManager").GetComponent<PuzzleGroupManager>();
				s_instance.init();
			}
			return s_instance;
		}
	}

	/// <summary>
	/// Sets the prefab folders, creates all groups, parses the time gate setup and subscribes the
	/// manager's handlers to gameplay and UI events.
	/// </summary>
	void init()
	{
		GCProfilerScript.start_timer( "PuzzleGroupManager.init", "Function Start" );
		
		//only puzzle notes prefabs are allowed in this directory.
		PuzzlePrefabsFolder = PRITEZA_PUZZLE_PREFABS_FOLDER;
		SpecialPuzzlePackPrefabsFolder = PuzzlePrefabsFolder + "/" + PUZZLE_PACK_PREFABS_PREFIX;
		
		//	setup puzzle groups
		generate_puzzle_groups();
		
		//coming in first try
		CurrentPuzzleTryAttempts = 1;
		
		//	set up time gates
		string time_gate_setup = ABVariables.TIME_GATE_SETUP.Value;
		// Parses a comma list of minutes per completed-group count, for example "0,0,30,-1" gives
		// [0,0,30,-1]; an entry that fails to parse becomes 0, and an empty setting leaves the
		// array null so NewTimeGateSystemEnabled is false.
		if (!string.IsNullOrEmpty(time_gate_setup))
		{
			string[] groupings = time_gate_setup.Split(',');
			m_required_minutes_per_group = new float[groupings.Length];
			for (int i = 0; i < groupings.Length; ++i)
			{
				if (!float.TryParse(groupings[i], out m_required_minutes_per_group[i]))
				{
					m_required_minutes_per_group[i] = 0;
				}
			}
		}
		
		//register events
		SolutionUIManager.s_solution_inputted_event += puzzle_solution_inputted;
		PopupUIManager.s_popup_dismiss_event += go_to_next_puzzle;
		GameUIManager.s_core_screen_and_sub_screen_when_sub_screen_changes_event += handle_platinum_timer_for_sub_screens;
		GameUIManager.s_switch_to_main_menu_event += on_switch_to_main_menu;
		PowerBase.s_power_used += reset_num_puzzles_without_using_power;
		PuzzleUIManager.s_platinum_buy_button_pressed += platinum_unlock_image;
		PuzzleGroup.s_puzzle_group_platinum_records_reset += puzzle_group_platinum_records_reset_listener;
		Puzzle.s_puzzle_loaded_event += puzzle_loaded_event_listener;
		
		GCProfilerScript.end_timer("PuzzleGroupManager.init", "Function Complete");
	}
	
	/// <summary>
	/// Runs the advancement patch when the saved version differs, arms the first-group listener
	/// when nothing is completed yet and starts the delayed out-of-puzzles check.
	/// </summary>
	public void late_init()
	{
		GCProfilerScript.start_timer("PuzzleGroupManager.late_init", "Function Start");
		
		//changed in new aggregated puzzle groups - locked directly to start
		int saved_puzzle_group_manager_version = SaveSystem.get_int(PUZZLE_GROUP_MANAGER_VERSION_SAVE_STRING, ADVANCEMENT_CASE_LOCKED_VALUE);
		// A missing key reads back as 0, which differs from version 1, so both fresh and older
		// saves run the patch once before the new version is stored.
		if (saved_puzzle_group_manager_version != PUZZLE_GROUP_MANAGER_VERSION)
		{
			SaveSystem.set_int(PUZZLE_GROUP_MANAGER_VERSION_SAVE_STRING, PUZZLE_GROUP_MANAGER_VERSION);
			patch_advancement_to_locked(saved_puzzle_group_manager_version);
		}
		
		//track first completed group
		if (PuzzleGroupsCompleted == 0)
		{
			s_puzzle_group_completed_and_popup_dismissed_event += first_group_completed_listener;
		}
		
		//start check
		StartCoroutine(check_out_of_puzzles());

		GCProfilerScript.end_timer("PuzzleGroupManager.late_init", "Function Complete");
	}
	
	IEnumerator check_out_of_puzzles()
	{
		yield return new WaitForSeconds(TIME_UNTIL_OUT_OF_PUZZLES_CHECK);
		
		// PuzzleGroupsCompleted includes special packs, so this only fires when every regular and
		// every pack group counts as completed.
		if (PuzzleGroupsCompleted == (m_puzzle_groups.Count + m_puzzle_pack_groups.Count))
		{
			PopupUIManager.Instance.show_popup(PopupBase.PopupType.OutOfPuzzles);
		}
	}

	/// <summary>
	/// Creates a child GameObject with a PuzzleGroup component and appends it to the regular or
	/// pack list; the object name uses the one-based number, so index 4 gives "PuzzleGroup05" or
	/// "PremiumGroup05".
	/// </summary>
	private PuzzleGroup create_a_puzzle_group(int group_index, int num_groups_to_complete_before_unlocking, bool skip_unlock_timer, bool is_included_in_game_package, string unsigned_url, int bundle_version, bool is_special_group)
	{
		int level_according_to_priteza = group_index + 1;
		GameObject go = new GameObject((is_special_group ? "PremiumGroup" : "PuzzleGroup") + level_according_to_priteza.ToString("D2"));
		PuzzleGroup puzzle_group = go.AddComponent<PuzzleGroup>();
		UnityHelper.add_child_to_parent(go, gameObject, false);
		
		// The skip list holds one-based numbers, so it is checked against
		// level_according_to_priteza, not group_index.
		if (m_groups_to_skip_unlock_timer.Contains(level_according_to_priteza))
		{
			skip_unlock_timer = true;
		}
		
		puzzle_group.init(group_index, num_groups_to_complete_before_unlocking, skip_unlock_timer, is_included_in_game_package, unsigned_url, bundle_version, is_special_group);
		
		// Groups created after load_instance_data has run would otherwise miss their saved state,
		// since that pass only covers groups existing at the time.
		if (m_has_loaded)
		{
			puzzle_group.load_instance_data();
		}

		if (is_special_group)
		{
			m_puzzle_pack_groups.Add(puzzle_group);
		}
		else
		{
			m_puzzle_groups.Add(puzzle_group);
		}
		return puzzle_group;
	}

	/// <summary>
	/// Appends groups from fresh download info, starting at the entry whose group_number follows
	/// the current count and consuming consecutive entries; returns false if that entry is missing
	/// or the list runs short, keeping any groups already created in this call.
	/// </summary>
	public bool create_groups_from_bundle_download_info(BundleDownloadInfo download_info, int num_new_groups, int num_new_special_groups)
	{
		int num_special_groups = m_puzzle_pack_groups.Count;
		int num_groups_total = m_puzzle_groups.Count;
		int group_info_index = -1;
		// In the linear progression case every downloaded group needs one more completed group
		// before unlocking, matching the offset used in generate_puzzle_groups.
		int unlock_int = ABVariables.GROUP_PROGRESSION_TYPE.Value == ABVariables.LINEAR_PROGRESSION_CASE_STUDY_VALUE ? 1 : 0;

		if (num_new_groups > 0)
		{
			for (int list_index = 0; list_index < download_info.GroupInfoList.Count; list_index++)
			{
				// With 70 regular groups and 3 new ones, this looks for group_number 71 and then
				// builds indices 70, 71 and 72 from that entry and the two after it.
				if (download_info.GroupInfoList[list_index].group_number == (num_groups_total + 1))
				{
					group_info_index = list_index;
					break;
				}
			}
			if (group_info_index == -1)
			{
				Debug.LogError("couldn't find correct group info in JSON!");
				return false;
			}
			// Entries are consumed by position after the match, so they must be listed in
			// ascending group_number order for the numbers to line up with new_group_index.
			for (int new_group_index = num_groups_total; new_group_index < (num_groups_total + num_new_groups); new_group_index++)
			{
				if (UnityHelper.ValidIndex(download_info.GroupInfoList, group_info_index))
				{
					BundleDownloadInfo.GroupInfo group_info = download_info.GroupInfoList[group_info_index];
					string signed_url = download_info.get_unsigned_url(group_info.group_number);
					create_a_puzzle_group(new_group_index, group_info.groups_until_unlock + unlock_int, group_info.skip_timer, false, signed_url, group_info.bundle_version, false);
				}
				else
				{
					Debug.LogError("something went wrong while creating groups from JSON info!");
					return false;
				}
				group_info_index++;
			}
		}
		if (num_new_special_groups > 0)
		{
			group_info_index = -1;
			for (int special_list_index = 0; special_list_index < download_info.SpecialGroupInfoList.Count; special_list_index++)
			{
				if (download_info.SpecialGroupInfoList[special_list_index].group_number == (num_special_groups + 1))
				{
					group_info_index = special_list_index;
					break;
				}
			}
			if (group_info_index == -1)
			{
				Debug.LogError("couldn't find correct group info in JSON!");
				return false;
			}
			// Pack groups get their unlock requirement from the mystery box table and their name,
			// description and texture from the special entry.
			for (int new_group_index = num_special_groups; new_group_index < (num_special_groups + num_new_special_groups); new_group_index++)
			{
				if (UnityHelper.ValidIndex(download_info.SpecialGroupInfoList, group_info_index))
				{
					BundleDownloadInfo.SpecialGroupInfo special_group_info = download_info.SpecialGroupInfoList[group_info_index];
					string signed_url = download_info.get_special_unsigned_url(special_group_info.group_number);
					PuzzleGroup puzzle_group = create_a_puzzle_group(new_group_index, get_mystery_box_groups_to_complete(new_group_index), false, false, signed_url, special_group_info.bundle_version, true);
					puzzle_group.set_premium_info(special_group_info.group_name, special_group_info.description, special_group_info.texture_path);
				}
				else
				{
					Debug.LogError("something went wrong while creating groups from JSON info!");
					return false;
				}
				group_info_index++;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Returns m_groups_to_complete of the first definition whose m_setlist_index matches the pack
	/// index; 0 when ALTERNATE_MAP_SCREEN is off or no definition matches.
	/// </summary>
	private int get_mystery_box_groups_to_complete(int index)
	{
		if (!ABVariables.ALTERNATE_MAP_SCREEN.Value) 
		{
			return 0;
		}
		foreach (MysteryBoxDefinitions box_info in m_mystery_box_defines)
		{
			if (box_info.m_setlist_index == index) 
			{
				return box_info.m_groups_to_complete;
			}
		}
		return 0;
	}

	public void refresh_premium_puzzle_images()
	{
		for (int index = 0; index < m_puzzle_pack_groups.Count; index++)
		{
			m_puzzle_pack_groups[index].refresh_premium_texture();
		}
	}
	
	//
	//	creates the packaged puzzle groups and premium packs, then the downloadable ones listed in the manifest
	//
	void generate_puzzle_groups()
	{
		// Lists start with capacity for the packaged groups only; manifest groups grow them past
		// that.
		m_puzzle_groups = new List<PuzzleGroup>(NumPackagedPuzzleGroups);
		m_puzzle_pack_groups = new List<PuzzleGroup>(NumPackagedPuzzlePackGroups);

		bool is_linear_case_study = ABVariables.GROUP_PROGRESSION_TYPE.Value == ABVariables.LINEAR_PROGRESSION_CASE_STUDY_VALUE;
		int num_groups_total = 0;
		int i = 1;
		
		//Iterate through each group
		while (num_groups_total < NumPackagedPuzzleGroups)
		{
			if (is_linear_case_study)
			{
				create_a_puzzle_group(num_groups_total, i-1, false, true, string.Empty, 0, false);
			}
			else if (i <= 2)
			{
				//	first level 
				create_a_puzzle_group(num_groups_total, i-1, false, true, string.Empty, 0, false);
			}
			else
			{
				create_a_puzzle_group(num_groups_total, i-2, false, true, string.Empty, 0, false);
			}
			num_groups_total++;
			i++;
		}

		int num_special_groups = 0;
		i = 1;
		// i is advanced alongside but is not used for pack groups; their requirement comes from
		// the mystery box table.
		while (num_special_groups < NumPackagedPuzzlePackGroups)
		{
			create_a_puzzle_group(num_special_groups, get_mystery_box_groups_to_complete(num_special_groups), false, true, string.Empty, 0, true);
			num_special_groups++;
			i++;
		}

		//iterate through each group, loading the already existing manifest
		string manifest_json = string.Empty;
		// A manifest stored by the download manager wins over the default manifest in Resources;
		// if neither exists the json stays empty and the parse result decides whether any
		// downloadable groups are made.
		if (System.IO.File.Exists(DownloadManager4Pics.ManifestJSONStoragePath))
		{
			manifest_json = System.IO.File.ReadAllText(DownloadManager4Pics.ManifestJSONStoragePath);
		}
		else
		{
			TextAsset default_manifest_json = Resources.Load("default_manifest") as TextAsset;
			if (default_manifest_json != null)
			{
				manifest_json = default_manifest_json.text;
			}
		}
		
		// Set up manifests
		BundleDownloadInfo bundle_info = BundleDownloadInfo.parse_download_info_json(manifest_json);
		if (bundle_info != null)
		{
			int unlock_int = is_linear_case_study ? 1 : 0;
			
			// Manifest groups are appended after the packaged ones, so group_number - 1 matches
			// the list position only when the manifest lists them in order right after the
			// packaged range.
			foreach (BundleDownloadInfo.GroupInfo group_info in bundle_info.GroupInfoList)
			{
				string signed_url = bundle_info.get_unsigned_url(group_info.group_number);
				create_a_puzzle_group(group_info.group_number-1, group_info.groups_until_unlock + unlock_int, group_info.skip_timer, false, signed_url , group_info.bundle_version, false);
			}

			foreach (BundleDownloadInfo.SpecialGroupInfo special_group_info in bundle_info.SpecialGroupInfoList)
			{
				string signed_url = bundle_info.get_special_unsigned_url(special_group_info.group_number);
				PuzzleGroup puzzle_group = create_a_puzzle_group(special_group_info.group_number-1, get_mystery_box_groups_to_complete(special_group_info.group_number-1), false, false, signed_url, special_group_info.bundle_version, true);
				puzzle_group.set_premium_info(special_group_info.group_name, special_group_info.description, special_group_info.texture_path);
			}
			
			// Hands the parsed manifest to the download manager, which show_download_group_popup
			// later reads sizes and messages from.
			DownloadManager4Pics.Instance.BundleDownloadInfo = bundle_info;
		}
	}

	/// <summary>
	/// Converts saved advancement settings to the locked model; reads PuzzleGroupsCompleted, which
	/// load_instance_data fills, so the counts it uses depend on that pass having run.
	/// </summary>
	void patch_advancement_to_locked(int former_version)
	{
		bool default_lock_to_start_groups = true;
		
		//up until this version, the normal behavior was to balance a local setting with an AB test to determine how to advance puzzles
		if (PlayerPrefs.HasKey(ADVANCEMENT_CASE_PLAYER_PREF))
		{
			int saved_advancement_case_as_int = PlayerPrefs.GetInt(ADVANCEMENT_CASE_PLAYER_PREF);
			
			//check casting
			PuzzleAdvancementBehavior was_advancement_case = (PuzzleAdvancementBehavior)saved_advancement_case_as_int;
			default_lock_to_start_groups = was_advancement_case == PuzzleAdvancementBehavior.Original;
			
			if (was_advancement_case == PuzzleAdvancementBehavior.Linear)
			{
				int num_completed_groups = PuzzleGroupsCompleted;

				//unlocks next two puzzle groups. sliding middle of locked/unlocked
				for (int i = 0; i < 2; i++)
				{
					if ((num_completed_groups + i) < m_puzzle_groups.Count)
					{
						m_puzzle_groups[num_completed_groups + i].set_puzzle_group_locked_state(false, PuzzleGroup.GroupUnlockMethod.NotSure);
					}
				}
				//lock the rest
				for (int i = num_completed_groups + 2; i < m_puzzle_groups.Count; i++)
				{
					m_puzzle_groups[i].set_puzzle_group_locked_state(true, PuzzleGroup.GroupUnlockMethod.None);
				}
				
				// Drops the saved current group so play does not resume in a group this pass may
				// have just locked.
				SaveSystem.delete_key("PGM::curr_group");
				
				PlayerPrefs.SetInt(ADVANCEMENT_CASE_PLAYER_PREF, ADVANCEMENT_CASE_LOCKED_VALUE);
			}
		}
		
		if (default_lock_to_start_groups)
		{
			//unlock every group that was already started or completed
			foreach (PuzzleGroup puzzle_group in m_puzzle_groups)
			{
				// Reduces to: the group is complete or has at least one completed puzzle.
				if (puzzle_group.IsPuzzleGroupComplete || (!puzzle_group.IsPuzzleGroupComplete && puzzle_group.NumberOfPuzzlesCompleted > 0))
				{
					puzzle_group.set_puzzle_group_locked_state(false, PuzzleGroup.GroupUnlockMethod.NotSure);
				}
			}
			
			PlayerPrefs.SetInt(ADVANCEMENT_CASE_PLAYER_PREF, ADVANCEMENT_CASE_LOCKED_VALUE);
		}
	}
	
	//
	//	update
	//
	public void Update()
	{
		//	notify the current puzzle group to update its own total time spent
		if (CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.update_total_time();
		}
	}
	
	//
	//	
	//	events
	//
	//
	private void puzzle_solution_inputted(string puzzle_solution)
	{
		if (CurrentPuzzleGroup != null)
		{
			//puzzle is complete
			if (CurrentPuzzleGroup.is_solution(puzzle_solution))
			{
				//track before resseting
				int wrong_guesses = CurrentPuzzle.WrongGuessCount;
				
				//signal current puzzle is complete. the group will page itself forward
				CurrentPuzzleGroup.puzzle_complete();
				
				//save instance data
				save_instance_data_only_for_current_puzzle_group();
				// The group's data is saved and the game state flushed immediately, so a correct
				// answer survives a quit before the popup closes.
				SaveSystem.save_game_state();
				
				m_num_puzzles_without_using_power++;
				s_num_completed_puzzles++;
				SoundManager.play_sound_static( SoundItem.SoundEnum.GUESS_CORRECT );
				
				//figure out if platinum record was earned
				if (CurrentPuzzleGroup.IsPuzzleGroupComplete && CurrentPuzzleGroup.IsPlatinumMode)
				{
					//	recalc records in platinum due to remaining time
					CurrentPuzzleGroup.calculate_platinum_record_amount();
				}

				//notify event
				if (s_puzzle_completed_event != null)
				{
					s_puzzle_completed_event(CurrentPuzzleGroup, wrong_guesses);
				}
				
				//wait for complete popup, group completed popup was dismissed for event listeners
				if (CurrentPuzzleGroup.IsPuzzleGroupComplete)
				{
					// Platinum completions skip increment_groups_completed_count;
					// load_puzzle_instance_data already counts any group in platinum mode as
					// completed.
					if (CurrentPuzzleGroup.IsPlatinumMode)
					{
						PlayerResourceManager.Instance.change_platinum_record_amount(CurrentPuzzleGroup.CurrentPlatinumRecords, false, true);
						PopupPlatinumComplete reward_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumStartOrFinish) as PopupPlatinumComplete;
						if (reward_popup != null)
						{
							reward_popup.show(CurrentPuzzleGroup, true);
						}
					}
					else
					{
						increment_groups_completed_count();
						//if we are going through the special puzzle packs
						if (CurrentPuzzleGroup.IsSpecialPack == true)
						{
							s_num_completed_special_pack_groups++;
						}
					}
					LastPuzzleGroupCompleted = CurrentPuzzleGroup;
					
					if (s_puzzle_group_completed_event != null)
					{
						s_puzzle_group_completed_event(CurrentPuzzleGroup);
					}
				}
				//if active platinum success popup for provisional platinum prompt to go to next puzzle
				else if (CurrentPuzzleGroup.IsPlatinumMode)
				{
					// Mid-run platinum answers show the platinum success popup instead of the
					// regular Success popup; its dismissal also reaches go_to_next_puzzle.
					PopupPlatinumSuccess platinum_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumSuccess) as PopupPlatinumSuccess;
					platinum_popup.show(CurrentPuzzleGroup);
				}
				
				//	let the platinum level handle its own decision to not show the regular success UI
				if (!CurrentPuzzleGroup.IsPlatinumMode && PopupUIManager.Instance != null)
				{
					PopupUIManager.Instance.show_popup(PopupBase.PopupType.Success);
				}
			}
			
			//
			// failure
			//
			else
			{
        // Failure path: CurrentPuzzleTryAttempts counts tries for this load of the puzzle and is
        // reset to 1 by puzzle_loaded_event_listener.
        CurrentPuzzleTryAttempts++;
				CurrentPuzzle.increment_guess_count();
				
				SoundManager.play_sound_static( SoundItem.SoundEnum.GUESS_INCORRECT );
				
				if (SolutionUIManager.Instance != null)
				{
					SolutionUIManager.Instance.incorrect_answer_display();
				}
				
				// The TryAgain popup only appears when the clear-puzzle tutorial tip is not shown
				// instead.
				if (!PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.ClearPuzzle))
				{
					PopupUIManager.Instance.show_popup(PopupBase.PopupType.TryAgain);
				}
				
				if (s_puzzle_incorrect_event != null)
				{
					s_puzzle_incorrect_event(CurrentPuzzleGroup);
				}
			}
		}
	}
	
	/// <summary>
	/// Runs on every popup dismissal but acts only on Success, PlatinumSuccess, or a
	/// PlatinumStartOrFinish popup that is showing completion.
	/// </summary>
	void go_to_next_puzzle(PopupBase popup)
	{
		//ensure popup that was dismissed was successful or group success
		//and popup dimmed event
		if ((popup.popup_type == PopupBase.PopupType.Success) 
		    	|| (popup.popup_type == PopupBase.PopupType.PlatinumSuccess)
		    	|| (popup.popup_type == PopupBase.PopupType.PlatinumStartOrFinish && ((PopupPlatinumComplete)popup).ShowingCompletionPopup == true))
		{
			if (CurrentPuzzleGroup != null)
			{			
				// Keeps a reference so the finished group is still reachable after the screen
				// switch and listeners, whatever the current index becomes.
				PuzzleGroup completed_group = CurrentPuzzleGroup;
				
				//if group is finished, go to core home screen and award in popup
				if (CurrentPuzzleGroup.go_to_next_puzzle(true) == false)
				{
					GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.MainScreen, true);
					if (s_puzzle_group_completed_and_popup_dismissed_event != null)
					{
						s_puzzle_group_completed_and_popup_dismissed_event();
					}

					if (!completed_group.IsPlatinumMode && !completed_group.IsSpecialPack)
					{
						// Compares free completions with the number of regular groups, for example
						// 70 completed minus 5 special against 65 regular groups shows
						// OutOfPuzzles.
						if ((PuzzleGroupsCompleted - s_num_completed_special_pack_groups) == m_puzzle_groups.Count)
						{
							PopupUIManager.Instance.show_popup(PopupBase.PopupType.OutOfPuzzles);
						}
					}
					
					completed_group.unload_puzzle_group();
				}
				//or, notify the completed puzzle story UI
				else if (s_puzzle_completed_and_popup_dismissed_event != null)
				{
					s_puzzle_completed_and_popup_dismissed_event(CurrentPuzzleGroup);
				}
			}
		}
	}
	
	/// <summary>
	/// A newly loaded puzzle starts back at the first try.
	/// </summary>
	void puzzle_loaded_event_listener(Puzzle puzzle)
	{
		CurrentPuzzleTryAttempts = 1;
	}

	//
	//	group interfacing
	//
	public int get_completed_puzzle_count(int group_index)
	{
		if (UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return m_puzzle_groups[group_index].NumberOfPuzzlesCompleted;
		}
		return 0;
	}
	
	/// <summary>
	/// An unknown index gives 1, so completed divided by total for it comes out 0 rather than
	/// dividing by zero.
	/// </summary>
	public int get_total_puzzle_count(int group_index)
	{
		if (UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return m_puzzle_groups[group_index].TotalNumberOfPuzzles;
		}
		return 1;
	}
	
	/// <summary>
	/// Available means not complete, not locked and already loaded in memory; an invalid index is
	/// never available.
	/// </summary>
	public bool is_group_available(int group_index)
	{
		if (UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return !m_puzzle_groups[group_index].IsPuzzleGroupComplete && !m_puzzle_groups[group_index].IsPuzzleGroupLocked && m_puzzle_groups[group_index].IsLoadedInMemory;
		}
		return false;
	}

	public bool is_group_pack_available(int group_index)
	{
		if (UnityHelper.ValidIndex(m_puzzle_pack_groups, group_index))
		{
			return !m_puzzle_pack_groups[group_index].IsPuzzleGroupComplete && !m_puzzle_pack_groups[group_index].IsPuzzleGroupLocked && m_puzzle_pack_groups[group_index].IsLoadedInMemory;
		}
		return false;
	}
	
	public PuzzleGroup get_puzzle_group(int group_index)
	{
		if (UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return m_puzzle_groups[group_index];
		}
		return null;
	}

	public PuzzleGroup get_puzzle_pack_group(int group_index)
	{
		if (UnityHelper.ValidIndex(m_puzzle_pack_groups, group_index))
		{
			return m_puzzle_pack_groups[group_index];
		}
		return null;
	}
	
	/// <summary>
	/// Falls back to the raw index as text when the index is outside the regular list.
	/// </summary>
	public string get_puzzle_group_name(int group_index)
	{
		if (UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			return m_puzzle_groups[group_index].GroupName;
		}
		return group_index.ToString();
	}
	
	//-----

	public static bool IsGroupAutoDLEnabled
	{
		get
		{
			return s_group_auto_dl_enabled;
		}
		// Persists the value and notifies listeners on every set, including the set made while
		// loading saved data.
		set
		{
			s_group_auto_dl_enabled = value;
			SaveSystem.set_bool(PUZZLE_GROUP_MANAGER_AUTO_DL_ENABLED_SAVE_STRING, s_group_auto_dl_enabled);
			
			if (s_auto_download_toggled != null)
			{
				s_auto_download_toggled(s_group_auto_dl_enabled);
			}
		}
	}
	public void toggle_auto_dl(bool current_value)
	{
		IsGroupAutoDLEnabled = current_value;
	}
	
	//-----	
	public static string PuzzlePrefabsFolder { get; private set; }
	public static string SpecialPuzzlePackPrefabsFolder { get; private set; }

	public static int NumPackagedPuzzleGroups
	{
		get
		{
			return NUM_PACKAGED_PUZZLE_GROUPS_PRITEZA;
		}
	}
	public static int NumPackagedPuzzlePackGroups
	{
		get
		{
			return NUM_PACKAGED_PUZZLE_PACK_GROUPS_PRITEZA;
		}
	}
	
	public int PuzzleGroupsTotal
	{
		get
		{
			return m_puzzle_groups.Count;
		}
	}
		
	public int SpecialPuzzleGroupsTotal
	{
		get
		{
			return m_puzzle_pack_groups.Count;
		}
	}
		
	public int AllPuzzleGroupsTotal
	{
		get
		{
			return (m_puzzle_groups.Count + m_puzzle_pack_groups.Count);
		}
	}
	
	/// <summary>
	/// Empty string when no group is active.
	/// </summary>
	public string CurrentPuzzleSolution
	{
		get
		{
			if (CurrentPuzzleGroup != null)
			{
				return CurrentPuzzleGroup.CurrentPuzzleSolution;
			}
			return string.Empty;
		}
	}
	
	public Puzzle CurrentPuzzle
	{
		get
		{
			if (CurrentPuzzleGroup != null)
			{
				return CurrentPuzzleGroup.CurrentPuzzle;
			}
			return null;
		}
	}
	
	/// <summary>
	/// The same index means a regular group or a pack group depending on LoadingSpecialGroup, so
	/// that flag must be set before switching groups.
	/// </summary>
	public PuzzleGroup CurrentPuzzleGroup
	{
		get
		{
			List<PuzzleGroup> group_list = (LoadingSpecialGroup) ? m_puzzle_pack_groups : m_puzzle_groups;
			if (UnityHelper.ValidIndex(group_list, m_current_puzzle_group_index))
			{
				return group_list[m_current_puzzle_group_index];
			}
			return null;
		}
	}
	
	public bool IsCurrentPuzzleGroupComplete
	{
		get
		{
			if (CurrentPuzzleGroup != null)
			{
				return CurrentPuzzleGroup.IsPuzzleGroupComplete;
			}
			return false;
		}
	}
	
	public bool IsCurrentPuzzleGroupPlatinum
	{
		get
		{
			if (CurrentPuzzleGroup != null)
			{
				return CurrentPuzzleGroup.IsPlatinumMode;
			}
			return false;
		}
	}
	
	/// <summary>
	/// Indexes the list directly, so a non -1 index must be valid for the list LoadingSpecialGroup
	/// selects.
	/// </summary>
	public bool IsInPlatinumPuzzle
	{
		get
		{
			List<PuzzleGroup> group_list = (LoadingSpecialGroup) ? m_puzzle_pack_groups : m_puzzle_groups;
			return (m_current_puzzle_group_index != -1 && group_list[m_current_puzzle_group_index].IsPlatinumMode);
		}
	}

	/// <summary>
	/// Only regular groups are checked; pack groups are not considered.
	/// </summary>
	public bool IsAnyUncompletedPuzzleGroupUnlocked
	{
		get
		{
			foreach (PuzzleGroup puzzle_group in m_puzzle_groups)
			{
				if (!puzzle_group.IsPuzzleGroupComplete && !puzzle_group.IsPuzzleGroupLocked)
				{
					return true;
				}
			}
			return false;
		}
	}
	
	/// <summary>
	/// Returns the time left of the first regular group in list order whose lock timer is active,
	/// or TimeSpan.MaxValue when none is.
	/// </summary>
	public TimeSpan ShortestTimeUntilNextUnlock
	{
		get
		{
			TimeSpan shortest_until_next_unlock = TimeSpan.MaxValue;
			foreach (PuzzleGroup puzzle_group in m_puzzle_groups)
			{
				if (puzzle_group.IsLockedTimerActive)
				{
					shortest_until_next_unlock = puzzle_group.TimeLeftToUnlock;
					break;
				}
			}
			return shortest_until_next_unlock;
		}
	}
	
	/// <summary>
	/// Walks from the end, so it returns the highest-index regular group with an active lock timer,
	/// or null.
	/// </summary>
	public PuzzleGroup LatestUnlockingPuzzleGroup
	{
		get
		{
			PuzzleGroup latest_group_unlocking = null;
			for (int i = m_puzzle_groups.Count - 1; i >= 0; i--)
			{
				if (m_puzzle_groups[i].IsLockedTimerActive)
				{
					latest_group_unlocking = m_puzzle_groups[i];
					break;
				}
			}
			return latest_group_unlocking;
		}
	}
	
	public static int PuzzlesCompleted
	{
		get
		{
			return s_num_completed_puzzles;
		}
	}
	
	public static int PuzzleGroupsCompleted	//	includes special groups
	{
		get
		{
			return s_num_completed_groups;
		}
	}
	public static int PuzzleGroupsUnlocked
	{
		get
		{
			return s_num_unlocked_groups;
		}
	}
	public static int SpecialPuzzleGroupsCompleted
	{
		get
		{
			return s_num_completed_special_pack_groups;
		}
	}
	
	public static int FreePuzzleGroupsCompleted
	{
		get
		{
			return PuzzleGroupsCompleted - s_num_completed_special_pack_groups;
		}
	}
	
	/// <summary>
	/// int.MaxValue when platinum is disabled, 0 once any platinum group was seen, otherwise the
	/// remaining count: unlock level 5 with 3 completed gives 2, never below 0.
	/// </summary>
	public static int PuzzleGroupsUntilPlatinum
	{
		get
		{
			bool enabled = ABVariables.PLATINUM_SYSTEM_ENABLED.Value == 1;
			if (!enabled)
			{
				return int.MaxValue;
			}
			int required_to_unlock = ABVariables.PLATINUM_UNLOCK_LEVEL.Value;
			return s_has_started_platinum ? 0 : Mathf.Max(required_to_unlock - PuzzleGroupsCompleted, 0);
		}
	}
	
	public bool AreThereUnfinishedPuzzles
	{
		get
		{
			// Compares completions, which include special packs, against the size of both lists.
			return (PuzzleGroupsCompleted < (PuzzleGroupsTotal + SpecialPuzzleGroupsTotal));
		}
	}	
	
	public int NumPuzzlesWithoutUsingPower
	{
		get
		{
			return m_num_puzzles_without_using_power;
		}
	}

	public int PuzzlePackCost
	{
		get
		{
			return ABVariables.PUZZLE_PACK_COST.Value;
		}
	}
	
	public Texture DefaultPremiumTexture
	{
		get
		{
			return m_default_premium_texture;
		}
	}
	
	public bool NewTimeGateSystemEnabled
	{
		get
		{
			// True whenever a time gate setup string was present at init, even if its entries
			// parsed to 0.
			return (m_required_minutes_per_group != null);
		}
	}
	
	//
	//	bonus functions
	//
	public int get_platinum_button_cost( int index )
	{
		// Out-of-range indices cost 0.
		if (UnityHelper.ValidIndex(PuzzleGroup.PLATINUM_COST_TO_UNLOCK_IMAGE, index))
		{
			return PuzzleGroup.PLATINUM_COST_TO_UNLOCK_IMAGE[index];
		}
		else
		{
			return 0;
		}
	}

	public void skip_puzzle()
	{
		if (CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.go_to_next_puzzle(false);
		}
	}
	
	/// <summary>
	/// Returns the character '\0' when no puzzle is active.
	/// </summary>
	public char solve_letter()
	{
		if (CurrentPuzzle != null)
		{
			return CurrentPuzzle.solve_letter(true);
		}
		return '\0';
	}
	
	public bool solve_puzzle()
	{
		if (CurrentPuzzle != null)
		{
			// Clears the typed letters before the puzzle is solved.
			SolutionUIManager.Instance.complete_clear_solution_letters();
			return CurrentPuzzle.solve_puzzle();
		}
		return false;
	}
	
	public char remove_letter_from_pool()
	{
		if (CurrentPuzzle != null)
		{
			return CurrentPuzzle.remove_letter_from_pool();
		}
		return '\0';
	}
	
	public bool are_letters_available_for_removal()
	{
		if (CurrentPuzzle != null)
		{
			return CurrentPuzzle.are_letters_available_for_removal();
		}
		return false;
	}
	
	public void shuffle_jumbled_letters()
	{
		// Uses Unity's object truth test, so a destroyed puzzle also counts as absent.
		if (CurrentPuzzle)
		{
			CurrentPuzzle.shuffle_letter_display(CurrentPuzzle.PuzzleJumbledSolution);
		}
	}
	
	//the stuff I added for premade puzzle groups
	public void show_download_group_popup(int group_index, bool special_group)
	{
		// Looks up the manifest entry by one-based number (group_index + 1) and shows the download
		// popup with its size; only regular entries supply a message, so pack popups get an empty
		// one.
		if (UnityHelper.ValidIndex(m_puzzle_groups, group_index))
		{
			if (DownloadManager4Pics.Instance.BundleDownloadInfo != null)
			{
				string message = string.Empty;
				int size_in_kb;
				if (!special_group)
				{
					BundleDownloadInfo.GroupInfo group_info = DownloadManager4Pics.Instance.BundleDownloadInfo.get_group_info(group_index + 1);
					if (group_info != null)
					{
						message = group_info.message;
						size_in_kb = group_info.size_in_kb;
					}
					else
					{
						Debug.LogError("couldn't find desired group # in bundle download info!");
						return;
					}
				}
				else
				{
					BundleDownloadInfo.SpecialGroupInfo special_group_info = DownloadManager4Pics.Instance.BundleDownloadInfo.get_special_group_info(group_index + 1);
					if (special_group_info != null)
					{
						size_in_kb = special_group_info.size_in_kb;
					}
					else
					{
						Debug.LogError("couldn't find desired group # in bundle download info!");
						return;
					}
				}
				PopupDownloadGroup download_group_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.DownloadGroup) as PopupDownloadGroup;
				if (download_group_popup != null)
				{
					download_group_popup.show(group_index, special_group, size_in_kb, message);
				}
			}
			else
			{
				Debug.LogWarning("no valid bundle download info available!");
				return;
			}
		}
	}
	
	public void redownload_available_groups()
	{
		StartCoroutine(redownload_available_groups_coroutine());
	}
	
	/// <summary>
	/// Goes through regular groups one at a time, waiting each frame while any bundle is loading
	/// and skipping groups that need no download.
	/// </summary>
	private IEnumerator redownload_available_groups_coroutine()
	{
		for (int group_index = 0; group_index < m_puzzle_groups.Count; group_index++)
		{
			while (is_any_puzzle_downloading())
			{
				yield return new WaitForEndOfFrame();
			}
			
			//start the download
			if (!m_puzzle_groups[group_index].IsAvailableWithoutDownload)
			{
				if (!m_puzzle_groups[group_index].try_start_file_download())
				{
					//couldn't start, a wait, then try to start next pack cycle
					yield return new WaitForSeconds(5);
				}
			}
		}
	}
	
	/// <summary>
	/// True on the first group found with an asset bundle still loading, checking regular groups
	/// from index 62 and pack groups from index 8 onward.
	/// </summary>
	public bool is_any_puzzle_downloading()
	{
		for (int group_index = 62; group_index < m_puzzle_groups.Count; group_index++)
		{
			PuzzleGroup puzzle_group = get_puzzle_group(group_index);
			if (puzzle_group != null)
			{
				if (puzzle_group.CurrentlyLoadingAssetBundle)
				{
					return true;
				}
			}
		}
		for (int group_index = 8; group_index < m_puzzle_pack_groups.Count; group_index++)
		{
			PuzzleGroup puzzle_group = get_puzzle_pack_group(group_index);
			if (puzzle_group != null)
			{
				if (puzzle_group.CurrentlyLoadingAssetBundle)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public void puzzle_group_click_failed( int index )
	{
		List<PuzzleGroup> group_list = (LoadingSpecialGroup) ? m_puzzle_pack_groups : m_puzzle_groups;
		// The locked-group popup only opens for a valid, locked and unfinished group in the list
		// LoadingSpecialGroup selects.
		if (UnityHelper.ValidIndex(group_list, index) && !group_list[index].IsPuzzleGroupComplete && group_list[index].IsPuzzleGroupLocked)
		{
			PopupLockedGroup locked_group_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.LockedGroupVideoNoTimers) as PopupLockedGroup;
			if (locked_group_popup != null)
			{
				locked_group_popup.show(group_list[index], PlayerResourceManager.Instance.CurrentCurrency);
			}
		}
	}
	
	//late language bug fix when shows Aw. Nuts when platinum over time
	public void puzzle_group_click_failed_platinum( int index )
	{
		List<PuzzleGroup> group_list = (LoadingSpecialGroup) ? m_puzzle_pack_groups : m_puzzle_groups;		
		// Indexes without a range check, so the index must be valid for the list
		// LoadingSpecialGroup selects.
		if (group_list[index].IsPuzzleGroupComplete)
		{
			PopupPlatinumComplete platinum_complete_popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumStartOrFinish) as PopupPlatinumComplete;
			if (platinum_complete_popup != null)
			{
				platinum_complete_popup.show(group_list[index], false);
			}
		}
	}
	
	/// <summary>
	/// Applies a group's current platinum record amount to the player's total when that group's
	/// records are reset.
	/// </summary>
	private void puzzle_group_platinum_records_reset_listener(PuzzleGroup puzzle_group)
	{
		PlayerResourceManager.Instance.change_platinum_record_amount(puzzle_group.CurrentPlatinumRecords, false, true);
	}
	
	public void start_platinum_timer()
	{
		if (CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.start_platinum_timer();
		}
	}
	
	public void stop_platinum_timer()
	{
		if (CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.stop_platinum_timer();
		}
	}
	
	/// <summary>
	/// Charges PuzzleGroupUnlockCost unless free_unlock is set; packs are also marked purchased
	/// with the Coins method regardless of unlock_method, and every unlock adds one to
	/// PuzzleGroupsUnlocked.
	/// </summary>
	public void unlock_puzzle_group(PuzzleGroup puzzle_group, PuzzleGroup.GroupUnlockMethod unlock_method, int coins_spent, bool free_unlock = false)
	{
		if (puzzle_group && PlayerResourceManager.Instance != null)
		{
			if (!free_unlock)
			{
				PlayerResourceManager.Instance.spend_currency(puzzle_group.PuzzleGroupUnlockCost, false, false, PlayerResourceManager.CurrencySpendSource.GroupUnlock);
			}
			if (puzzle_group.IsSpecialPack)
			{
				puzzle_group.set_special_puzzle_pack_is_purchased(true, PuzzleGroup.GroupUnlockMethod.Coins, coins_spent);
			}
			puzzle_group.set_puzzle_group_locked_state(false, unlock_method, coins_spent);
			s_num_unlocked_groups++;
		}
	}
	
	//very per usage/switching functions
	private void on_switch_to_main_menu()
	{
		// Saves the active group first, then -1 clears the selection so CurrentPuzzleGroup returns
		// null.
		save_instance_data_only_for_current_puzzle_group();
		switch_to_puzzle_group( -1 );
	}
	
	/// <summary>
	/// Removes itself after its first call, so it reacts to a single group completion only.
	/// </summary>
	private void first_group_completed_listener()
	{
		s_puzzle_group_completed_and_popup_dismissed_event -= first_group_completed_listener;
	}
	
	/// <summary>
	/// In platinum mode the timer pauses while any sub screen is open and resumes when it closes.
	/// </summary>
	private void handle_platinum_timer_for_sub_screens( GameUIManager.PanelScreenTypes main_screen_type, GameUIManager.PanelScreenTypes sub_screen_type)
	{
		if (CurrentPuzzleGroup != null && CurrentPuzzleGroup.IsPlatinumMode)
		{
			if (sub_screen_type != GameUIManager.PanelScreenTypes.None)
			{
				stop_platinum_timer();
			}
			else
			{
				start_platinum_timer();
			}
		}
	}
	
	private void reset_num_puzzles_without_using_power(PowerBase unused = null)
	{
		m_num_puzzles_without_using_power = 0;
	}
	
	/// <summary>
	/// Only acts for the image the current platinum puzzle is on; the new hint flow spends a hint,
	/// otherwise currency at get_platinum_button_cost, and a failed spend pulses the matching HUD
	/// element.
	/// </summary>
	public void platinum_unlock_image(int picture_index)
	{
		if (CurrentPuzzle == null || CurrentPuzzleGroup.IsPlatinumMode == false)
		{
			return;
		}

		if (picture_index != CurrentPuzzle.CurrentPlatinumImage)
		{
			return;
		}
		
		if (ABVariables.NEW_HINT_FLOW_ENABLED.Value)
		{
			if (PlayerResourceManager.Instance.can_spend_hint())
			{
				SoundManager.play_sound_static( SoundItem.SoundEnum.USE_POWER );
				PlayerResourceManager.Instance.spend_hint(PlayerResourceManager.HintSpendSource.PlatinumImageUnlock);
				CurrentPuzzle.fire_platinum_event(picture_index);
			}
			else
			{
				SoundManager.play_sound_static( SoundItem.SoundEnum.GUESS_INCORRECT );
				HUDUIManager.Instance.pulsate_hud_element(HUDUIManager.HudElements.Hints);	
			}
		}
		else
		{
			if (PlayerResourceManager.Instance.can_spend_currency_amount(get_platinum_button_cost(picture_index)))
			{
				SoundManager.play_sound_static( SoundItem.SoundEnum.USE_POWER );
				PlayerResourceManager.Instance.spend_currency(get_platinum_button_cost(picture_index), false, false, PlayerResourceManager.CurrencySpendSource.PlatinumImageUnlock);
				CurrentPuzzle.fire_platinum_event(picture_index);
			}
			else
			{
				SoundManager.play_sound_static( SoundItem.SoundEnum.GUESS_INCORRECT );
				HUDUIManager.Instance.pulsate_hud_element(HUDUIManager.HudElements.Currency);	
			}
		}
	}
	
	public void switch_to_puzzle_group( int group_index )
	{
		// The index is set first because CurrentPuzzleGroup reads it; an index that is not valid
		// for the chosen list loads nothing and raises no event.
		m_current_puzzle_group_index = group_index;
		
		if (CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.load_puzzle();
			LastPuzzleGroupStarted = CurrentPuzzleGroup;
			
			if (s_puzzle_group_loaded_event != null)
			{
				s_puzzle_group_loaded_event(CurrentPuzzleGroup);
			}
		}		
	}
	
	private void save_instance_data_only_for_current_puzzle_group()
	{
		if (CurrentPuzzleGroup != null)
		{
			CurrentPuzzleGroup.save_instance_data();
		}
	}
	
	public void decrement_groups_completed_count()
	{
		s_num_completed_groups--;
		CrossPromo.set_progression_level(PuzzleGroupsCompleted);
	}
	
	/// <summary>
	/// Every change to the completed count is pushed to CrossPromo as the progression level.
	/// </summary>
	public void increment_groups_completed_count()
	{
		s_num_completed_groups++;
		CrossPromo.set_progression_level(PuzzleGroupsCompleted);
	}
	
	//save instance data
	public void save_instance_data()
	{
		// Does nothing before load_instance_data has run; afterwards only unfinished, unlocked
		// groups are saved.
		if (m_has_loaded)
		{
			save_puzzle_instance_data(m_puzzle_groups);
			save_puzzle_instance_data(m_puzzle_pack_groups);			
		}
	}
	
	private void save_puzzle_instance_data(List<PuzzleGroup> puzzle_groups)
	{
		foreach (PuzzleGroup puzzle_group in puzzle_groups)
		{
			if (puzzle_group != null && !puzzle_group.IsPuzzleGroupComplete && !puzzle_group.IsPuzzleGroupLocked)
			{
				puzzle_group.save_instance_data();
			}
		}
	}

	//load instance data
	public void load_instance_data()
	{
		// Replacement entries use one-based group numbers, so entry 5 replaces the bundle of
		// m_puzzle_groups[4].
		if (m_replacement_puzzle_groups != null)
		{
			for (int i = 0; i < m_replacement_puzzle_groups.Count; ++i)
			{
				if (MathHelper.within(m_replacement_puzzle_groups[i].m_group_name - 1, 0, m_puzzle_groups.Count))
				{
					m_puzzle_groups[m_replacement_puzzle_groups[i].m_group_name - 1].set_replacement_asset_bundle(m_replacement_puzzle_groups[i].m_group_asset_bundle);
				}
			}
		}
		// Goes through the property setter, so the toggle event fires with the saved value.
		IsGroupAutoDLEnabled = SaveSystem.get_bool(PUZZLE_GROUP_MANAGER_AUTO_DL_ENABLED_SAVE_STRING, true);
		int total_records_in_puzzles = 0;
		
		//regular puzzle groups
		total_records_in_puzzles = load_puzzle_instance_data(m_puzzle_groups, total_records_in_puzzles);

		//premium puzzle instanced
		total_records_in_puzzles = load_puzzle_instance_data(m_puzzle_pack_groups, total_records_in_puzzles);

		//ensure save sync after group checks
		int extra_platinum = total_records_in_puzzles - PlayerResourceManager.Instance.CurrentPlatinumRecords;
		if (extra_platinum != 0)
		{
			PlayerResourceManager.Instance.change_platinum_record_amount(extra_platinum, false, true);
		}

		// Set last, so groups created after this point load their saved data in
		// create_a_puzzle_group.
		m_has_loaded = true;
	}

	/// <summary>
	/// Loads each group's saved state, adds its counts to the static counters, preloads playable
	/// groups and returns the running platinum record sum passed in plus this list's records.
	/// </summary>
	private int load_puzzle_instance_data(List<PuzzleGroup> puzzle_groups, int total_records)
	{
		if (puzzle_groups != null)
		{
			for (int i = 0; i < puzzle_groups.Count; ++i)
			{
				PuzzleGroup puzzle_group = puzzle_groups[i];
				if (puzzle_group != null)
				{
					puzzle_group.load_instance_data();
					s_num_completed_puzzles += puzzle_group.NumberOfPuzzlesCompleted;
					total_records += puzzle_group.CurrentPlatinumRecords;
					
					//check if any platinum has been vistited already
					if (puzzle_group.IsPlatinumMode)
					{
						s_has_started_platinum = true;
					}
					
					// Groups in platinum mode count as completed as well as finished ones; special
					// packs are also counted separately.
					if (puzzle_group.IsPuzzleGroupComplete || puzzle_group.IsPlatinumMode)
					{
						increment_groups_completed_count();
						//if we are going through the special puzzle packs
						if (puzzle_group.IsSpecialPack == true)
						{
							s_num_completed_special_pack_groups++;
						}
					}
					
					//preload unlocked, unfinished groups that need no download
					if (!puzzle_group.IsPuzzleGroupComplete && !puzzle_group.IsPuzzleGroupLocked && puzzle_group.IsAvailableWithoutDownload)
					{
						puzzle_group.load_puzzle_group();
					}
					
					if (!puzzle_group.IsPuzzleGroupLocked)
					{
						s_num_unlocked_groups++;
					}
					
					//set premium premade setlist packs information if built in
					if (puzzle_group.IsSpecialPack && i < m_built_in_premium_info.Length)
					{
						puzzle_group.set_premium_info(m_built_in_premium_info[i].m_group_name, m_built_in_premium_info[i].m_description, m_built_in_premium_info[i].m_texture);
					}
				}
			}
		}
		return total_records;
	}
	
	public void unlock_all_premium_groups()
	{
		for (int i = 0; i < m_puzzle_pack_groups.Count; i++)
		{
			m_puzzle_pack_groups[i].set_special_puzzle_pack_is_purchased(true, PuzzleGroup.GroupUnlockMethod.UnlockSetlistsIAP, 0);
		}
	}

	/// <summary>
	/// An index past the array uses the last entry, so "0,30,-1" keeps every later group ungated;
	/// -1 marks no gate. Negative indices or no setup give true.
	/// </summary>
	public bool is_group_time_gate_enabled(int index)
	{
		if (m_required_minutes_per_group != null)
		{
			if (index >= m_required_minutes_per_group.Length)
			{
				return (m_required_minutes_per_group[m_required_minutes_per_group.Length - 1] != -1);
			}
			else if (index < m_required_minutes_per_group.Length && index > -1)
			{
				return (m_required_minutes_per_group[index] != -1);
			}
		}
		return true;
	}
	
	/// <summary>
	/// Picks the entry for the current completed count: with [0,0,30] and 5 completed groups this
	/// returns 30, the last entry; 0 when there is no setup.
	/// </summary>
	public float get_next_group_time_to_unlock()
	{
		if (m_required_minutes_per_group != null)
		{
			if (m_required_minutes_per_group.Length > PuzzleGroupsCompleted)
			{
				return m_required_minutes_per_group[PuzzleGroupsCompleted];
			}
			return m_required_minutes_per_group[m_required_minutes_per_group.Length - 1];
		}
		return 0;
	}
	
	/// <summary>
	/// Counts the leading zero entries and stops at the first nonzero one, so [0,0,30,0] gives 2;
	/// it iterates the array directly, so it needs NewTimeGateSystemEnabled to be true.
	/// </summary>
	public int get_total_no_timer_groups()
	{
		int num_no_timer_groups = 0;
		foreach (float required_minutes in m_required_minutes_per_group)
		{
			if (required_minutes == 0)
			{
				num_no_timer_groups++;
			}
			else
			{
				break;
			}
		}
		return num_no_timer_groups;
	}
	
	public void unlock_all_groups()
	{
		StartCoroutine(unlock_groups_coroutine());
	}
	
	/// <summary>
	/// Unlocks every locked regular and pack group, raises the all-unlocked event, then loads each
	/// group not yet in memory with a 0.2 second pause between loads; sounds stay suppressed until
	/// the end.
	/// </summary>
	private IEnumerator unlock_groups_coroutine()
	{
		SoundManager.SuppressSounds = true;
		
		//get rid of locks, free and with timers
		for (int group_index = 0; group_index < PuzzleGroupsTotal; group_index++)
		{
			PuzzleGroup puzzle_group = Instance.get_puzzle_group(group_index);
			if (puzzle_group != null)
			{
				//if the group is locked, unlock it
				if (puzzle_group.IsPuzzleGroupLocked)
				{		
					puzzle_group.set_puzzle_group_locked_state(false, PuzzleGroup.GroupUnlockMethod.RemoveTimersIAP, 0, false);
				}
			}
		}
		
		for (int group_index = 0; group_index < SpecialPuzzleGroupsTotal; group_index++)
		{
			PuzzleGroup puzzle_group = Instance.get_puzzle_pack_group(group_index);
			if (puzzle_group != null)
			{
				//if the group is locked, unlock it
				if (puzzle_group.IsPuzzleGroupLocked)
				{		
					puzzle_group.set_puzzle_group_locked_state(false, PuzzleGroup.GroupUnlockMethod.RemoveTimersIAP, 0, false);
				}
			}
		}

		if (s_all_puzzle_groups_unlocked != null)
		{
			s_all_puzzle_groups_unlocked();
		}
		
		for (int group_index = 0; group_index < PuzzleGroupsTotal; group_index++)
		{
			PuzzleGroup puzzle_group = Instance.get_puzzle_group(group_index);
			if (puzzle_group != null)
			{
				if (!puzzle_group.IsLoadedInMemory)
				{
					puzzle_group.load_puzzle_group();
					yield return new WaitForSeconds(0.2f);
				}
			}
		}
		
		for (int group_index = 0; group_index < SpecialPuzzleGroupsTotal; group_index++)
		{
			PuzzleGroup puzzle_group = Instance.get_puzzle_pack_group(group_index);
			if (puzzle_group != null)
			{
				if (!puzzle_group.IsLoadedInMemory)
				{
					puzzle_group.load_puzzle_group();
					yield return new WaitForSeconds(0.2f);
				}
			}
		}
		
		SoundManager.SuppressSounds = false;
	}
	
	[Serializable]
	public class PremiumPuzzlePackInfo
	{
		public string m_group_name = string.Empty;
		public string m_description = "Artist";
		public Texture m_texture;
	}
	
	[Serializable]
	class PuzzleGroupDescription
	{
		public AssetBundle m_group_asset_bundle;
		public int m_group_name;
		public PuzzleGroupDescription(AssetBundle asset_bundle, int name)
		{
			m_group_asset_bundle = asset_bundle;
			m_group_name = name;
		}
	}
	
	[Serializable]
	class MysteryBoxDefinitions
	{
		public int m_setlist_index;
		public int m_groups_to_complete;
	}
	
	/// <summary>
	/// Member order defines the saved ints read in patch_advancement_to_locked: Locked 0, Linear 1,
	/// Original 2.
	/// </summary>
	enum PuzzleAdvancementBehavior
	{
		Locked,
		Linear,
		Original
	}
}
