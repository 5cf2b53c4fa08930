/*
 * Manages one group of sixteen puzzles as a Unity component: where its prefab comes from, which
 * puzzles are solved, when the group unlocks, and the platinum replay mode with its timer and
 * record count. The group's prefab comes from one of three sources. It is instantiated from
 * Resources, from a replacement asset bundle, or taken from a bundle that the download manager
 * loads from cache or server. The group is only initialized after
 * s_finished_loading_asset_bundle_event reports success for it. State is persisted through
 * SaveSystem keys of the form "PG_<id>::<field>", with a "_special" suffix for special packs. init
 * must run first, then load_instance_data, which creates m_puzzles_status;
 * initialize_puzzles_in_group indexes that array, so loading puzzles before it exists fails.
 * Groups coordinate through static events: one group's completion, unlock or timer start drives
 * timers and downloads in the others.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

public class PuzzleGroup : MonoBehaviour
{
	/// <summary>
	/// Passed to s_puzzle_group_unlocked listeners and to update_groups_unlock_state. In
	/// update_groups_unlock_state, the RemoveTimersIAP, NewBuyerIAP, UnlockSetlistsIAP and
	/// UnlockAllGroupsIAP values stop the next group in the vertical list from starting its timer.
	/// </summary>
	public enum GroupUnlockMethod
	{
		None = 0,
		Time = 1,
		Coins = 2,
		Video = 3,
		Debug = 4,
		RemoveTimersIAP = 5,
		NewBuyerIAP = 6,
		UnlockSetlistsIAP = 7,
		Other = 8,
		NotSure = 9,
		UnlockAllGroupsIAP = 10
	}

	/// <summary>
	/// The prefab must hold exactly this many Puzzle components. The status bit array is forced to
	/// this length, and IsPuzzleGroupComplete compares the solved count against it.
	/// </summary>
	public const int NUM_PUZZLES_IN_GROUP = 16;
	public const int MAX_PLATINUM_RECORDS_PER_GROUP = 3;
	/// <summary>
	/// Used by the older time gate: 60 minutes plus 60 for each completed group after the first,
	/// then clamped to between 60 minutes and the s_max_hours_for_group_unlock_timer cap. For
	/// example, 3 completed groups give 60 + 60 × 2 = 180 minutes.
	/// </summary>
	private const float BASE_MINUTES_FOR_GROUP_UNLOCK = 60f;
	private const float ADDITIONAL_MINUTES_FOR_GROUPS_COMPLETED = 60f;
	private const float COST_TO_UNLOCK_PER_HOUR = 30f;
	/// <summary>
	/// Multiplier applied to the latest unlocking group's total time when that group still has more
	/// than half of its wait left, so the new timer runs at least twice as long.
	/// </summary>
	private const float UNLOCK_TIME_ADJUSTMENT = 2f;
	/// <summary>
	/// wait_to_initialize_group tests a post-incremented counter against this value, so counts 0, 1
	/// and 2 pass and at most three re-requests follow failed loads.
	/// </summary>
	private const int MAX_DOWNLOAD_RETRIES = 3;
	/// <summary>
	/// Stays -1 until init runs; save_instance_data and load_instance_data do nothing while it is
	/// negative.
	/// </summary>
	private int m_puzzle_group_identifier = -1;
	private string m_puzzle_group_name = string.Empty;
	private GameObject m_puzzle_group_instantiated_prefab;
	private Puzzle[] m_puzzles;
	/// <summary>
	/// -1 means no override. debug_set_platinum_records sets it to 1–3, and
	/// calculate_platinum_record_amount uses it once and then puts it back to -1.
	/// </summary>
	private int m_debug_platinum_count = -1;
	private int m_puzzle_groups_to_complete_before_unlocking;
	/// <summary>
	/// One bit per puzzle slot in m_puzzles order; true means solved. It is null until
	/// load_instance_data fills it.
	/// </summary>
	private BitArray m_puzzles_status;
	private int m_current_puzzle_index;
	private int m_completed_puzzles;
	private int m_bundle_version_number;
	private bool m_is_special_pack;
	private bool m_special_pack_is_purchased;
	/// <summary>
	/// True pauses the platinum clock. It is set by ad interstitials and stop_platinum_timer, and
	/// cleared by start_platinum_timer, application resume and entering platinum mode.
	/// </summary>
	private bool m_platinum_timer_stopped;
	/// <summary>
	/// Seconds spent on the current platinum run, accumulated from Time.deltaTime in
	/// update_total_time.
	/// </summary>
	private float m_platinum_group_timer;
	private float m_best_platinum_group_timer;
	/// <summary>
	/// DateTime.MinValue means no retry wait is pending. puzzle_group_completed moves it into the
	/// future after a platinum run that earned records.
	/// </summary>
	private DateTime m_retry_delay_timer = DateTime.MinValue;
	private bool m_is_locked;
	private bool m_skip_unlock_timer;
	/// <summary>
	/// Set when an unlock timer starts and cleared on unlock. Together with m_timer_disabled it
	/// lets CanUnlock hold when no timer date exists.
	/// </summary>
	private bool m_puzzle_unlockable;
	/// <summary>
	/// DateTime.MaxValue is the sentinel for "no unlock timer running"; IsLockedTimerActive,
	/// CanUnlock and PuzzleGroupUnlockCost all test for it.
	/// </summary>
	private DateTime m_time_to_unlock = DateTime.MaxValue;
	/// <summary>
	/// Set when the new time-gate system returns -1 minutes, meaning the group waits without a
	/// countdown.
	/// </summary>
	private bool m_timer_disabled;
	private float m_total_minutes_to_unlock;
	/// <summary>
	/// Upper bound of the unlock timer in hours; 12 hours gives a cap of 720 minutes.
	/// </summary>
	private static float s_max_hours_for_group_unlock_timer = 12f;
	public static readonly int[] PLATINUM_IMAGE_REVEAL_TIMES = new int[3] { 10, 10, 10 };
	/// <summary>
	/// Thresholds in seconds for platinum records. Each threshold the run time stays under adds one
	/// record on top of a base of 1.
	/// </summary>
	public static readonly int[] PLATINUM_TIME_RANGES = new int[2] { 300, 150 };
	public static readonly int[] PLATINUM_BLINK_STAR_RANGES = new int[2] { 10, 30 };
	public static readonly int[] PLATINUM_COST_TO_UNLOCK_IMAGE = new int[3] { 10, 10, 10 };
	/// <summary>
	/// Maps a record count of 0–3 to the word used in PlatinumFacebookImageURL; any other count has
	/// no entry.
	/// </summary>
	public static readonly Dictionary<int, string> PLATINUM_RECORDS_TO_STRING_MAPPING = new Dictionary<int, string>
	{
		{ 0, "No" },
		{ 1, "Single" },
		{ 2, "Double" },
		{ 3, "Triple" }
	};
	private string m_song_artist_description = "Artist";
	private string m_special_group_name = string.Empty;
	/// <summary>
	/// When set, load_puzzle_group instantiates this bundle's mainAsset instead of the Resources
	/// prefab or a downloaded bundle.
	/// </summary>
	private AssetBundle m_replacement_group;
	private int m_retry_download_count;
	private string m_download_texture_path = string.Empty;
	private string m_local_texture_path = string.Empty;
	private Texture2D m_premium_group_select_button_texture;

	public static event Action<PuzzleGroup, PuzzleGroup.GroupUnlockMethod, int> s_puzzle_group_unlocked;

	public static event Action<PuzzleGroup> s_puzzle_group_timer_started;

	public static event Action<PuzzleGroup> s_puzzle_group_made_platinum;

	public static event Action<PuzzleGroup> s_puzzle_group_platinum_records_reset;

	/// <summary>
	/// Per-instance progress callback for server downloads. load_asset_bundle passes its current
	/// delegate value when a download starts.
	/// </summary>
	public event Action<float> m_update_download_progress_event;

	public static event Action<PuzzleGroup> s_puzzle_group_progress_reset;

	public static event Action<PuzzleGroup> s_started_loading_asset_bundle_event;

	public static event Action<PuzzleGroup, bool> s_finished_loading_asset_bundle_event;

	public event Action m_texture_downloaded_event;

	public static event Action<PuzzleGroup> s_finished_initializing_event;

	public static event Action<float, PuzzleGroup> s_update_retry_timer;

	public static event Action<PuzzleGroup> s_retry_timer_finish;

	/// <summary>
	/// Must run before load_instance_data. The group name is the 1-based index padded to two
	/// digits, so index 4 becomes "05" and load_group then looks for "Puzzles05". Subscribing to
	/// the group-completed event lets each completion elsewhere re-check whether this group's
	/// unlock timer should start.
	/// </summary>
	public void init(int puzzle_group_index, int num_groups_to_complete_before_unlocking, bool skip_unlock_timer, bool is_included_in_game_package, string unsigned_url, int bundle_version, bool is_special_pack)
	{
		m_puzzle_group_identifier = puzzle_group_index;
		m_puzzle_group_name = (puzzle_group_index + 1).ToString("D2");
		m_puzzle_groups_to_complete_before_unlocking = num_groups_to_complete_before_unlocking;
		m_skip_unlock_timer = skip_unlock_timer;
		CurrentlyLoadingAssetBundle = false;
		IsIncludedInGamePackage = is_included_in_game_package;
		DownloadURL = unsigned_url;
		m_bundle_version_number = bundle_version;
		m_is_special_pack = is_special_pack;
		PuzzleGroupManager.s_puzzle_group_completed_event += puzzle_group_completed;
	}

	public void set_replacement_asset_bundle(AssetBundle asset_bundle)
	{
		m_replacement_group = asset_bundle;
	}

	/// <summary>
	/// group_texture is cast to Texture2D, so it must be a Texture2D or null; any other Texture
	/// type throws.
	/// </summary>
	public void set_premium_info(string group_name, string description, Texture group_texture)
	{
		m_special_group_name = group_name;
		m_song_artist_description = description;
		m_premium_group_select_button_texture = (Texture2D)group_texture;
	}

	/// <summary>
	/// Shows the manager's default texture until a download arrives. A cached PNG is looked for
	/// under a name built from the group name, lowercased with spaces turned into underscores, so
	/// "My Pack" becomes "my_pack.png". If that file was written less than two days ago, no
	/// download is requested. This method does not load the cached file itself.
	/// </summary>
	public void set_premium_info(string group_name, string description, string group_texture_path)
	{
		m_special_group_name = group_name;
		m_song_artist_description = description;
		m_download_texture_path = group_texture_path;
		if (m_premium_group_select_button_texture == null)
		{
			m_premium_group_select_button_texture = (Texture2D)PuzzleGroupManager.Instance.DefaultPremiumTexture;
		}
		try
		{
			string cached_texture_path = SaveStateExporter.get_save_file_directory() + "/" + m_special_group_name.ToLowerInvariant().Replace(" ", "_") + ".png";
			if (File.Exists(cached_texture_path) && (DateTime.Now - File.GetLastWriteTime(cached_texture_path)).TotalDays < 2.0)
			{
				return;
			}
		}
		catch (Exception ex)
		{
			// Any file-system error is only logged, and control falls through to requesting a
			// fresh download.
			Debug.Log("PuzzleGroup::set_premium_info exception: " + ex.Message);
		}
		refresh_premium_texture();
	}

	/// <summary>
	/// Does nothing when no remote path has been set through set_premium_info.
	/// </summary>
	public void refresh_premium_texture()
	{
		if (!string.IsNullOrEmpty(m_download_texture_path))
		{
			DownloadManager4Pics.Instance.ask_server_for_texture(m_download_texture_path, texture_downloaded);
		}
	}

	/// <summary>
	/// Ignores responses for other URLs, since the callback is matched only by remote_url. On
	/// success it keeps the texture and writes it as a PNG under the save directory. It also stores
	/// that path under "PG_&lt;id&gt;::texture_path_special" for load_instance_data and raises
	/// m_texture_downloaded_event. On a null texture it waits for the next application resume to
	/// try again.
	/// </summary>
	private void texture_downloaded(string remote_url, Texture2D texture)
	{
		if (!(remote_url == m_download_texture_path))
		{
			return;
		}
		if (texture != null)
		{
			m_premium_group_select_button_texture = texture;
			m_local_texture_path = SaveStateExporter.get_save_file_directory() + "/" + m_special_group_name.ToLowerInvariant().Replace(" ", "_") + ".png";
			SaveSystem.set_string("PG_" + m_puzzle_group_identifier + "::texture_path_special", m_local_texture_path);
			UnityHelper.save_file(m_local_texture_path, m_premium_group_select_button_texture.EncodeToPNG());
			if (this.m_texture_downloaded_event != null)
			{
				this.m_texture_downloaded_event();
			}
		}
		else
		{
			SessionManager.OnApplicationResumeEvent += retry_texture_download;
		}
	}

	private void retry_texture_download(bool new_session)
	{
		// Unsubscribes before asking again, so each resume sends at most one request;
		// texture_downloaded subscribes again if this attempt also fails.
		SessionManager.OnApplicationResumeEvent -= retry_texture_download;
		DownloadManager4Pics.Instance.ask_server_for_texture(m_download_texture_path, texture_downloaded);
	}

	/// <summary>
	/// With no instance loaded, sources are tried in order: replacement bundle, then game package,
	/// then disk cache. If none applies, nothing loads here. The cache path initializes later, once
	/// the bundle arrives. With an instance already loaded, it only resets the puzzles for platinum
	/// mode and raises the finished event again, without reshuffling.
	/// </summary>
	public void load_puzzle_group()
	{
		if (m_puzzle_group_instantiated_prefab == null)
		{
			if (IsReplacementGroup)
			{
				load_replacement_group();
			}
			else if (IsIncludedInGamePackage)
			{
				load_group();
			}
			else if (IsCachedOnDisk)
			{
				load_asset_bundle(true);
			}
			return;
		}
		if (IsPlatinumMode)
		{
			for (int i = 0; i < m_puzzles.Length; i++)
			{
				if (m_puzzles[i] != null)
				{
					m_puzzles[i].reset_puzzle_to_platinum();
				}
			}
		}
		if (PuzzleGroup.s_finished_initializing_event != null)
		{
			PuzzleGroup.s_finished_initializing_event(this);
		}
	}

	private void load_group()
	{
		// Builds the Resources path. For example, identifier 2 gives PuzzlePrefabsFolder +
		// "/Puzzles03", or SpecialPuzzlePackPrefabsFolder + "/Premium03" for a special pack.
		string prefab_path = ((!m_is_special_pack) ? PuzzleGroupManager.PuzzlePrefabsFolder : PuzzleGroupManager.SpecialPuzzlePackPrefabsFolder) + "/";
		prefab_path = ((!m_is_special_pack) ? (prefab_path + "Puzzles" + GroupName) : (prefab_path + "Premium" + GroupName));
		UnityEngine.Object prefab = Resources.Load(prefab_path);
		if (prefab != null)
		{
			m_puzzle_group_instantiated_prefab = UnityEngine.Object.Instantiate(prefab) as GameObject;
		}
		else
		{
			Debug.LogError("Failed to load " + prefab_path + "!", this);
		}
		// Runs even when loading failed; initialize_puzzles_in_group then logs that the prefab is
		// null and raises no finished event.
		initialize_puzzles_in_group();
	}

	private void load_replacement_group()
	{
		// The bundle's mainAsset must be a GameObject, or the cast throws.
		m_puzzle_group_instantiated_prefab = (GameObject)UnityEngine.Object.Instantiate(m_replacement_group.mainAsset);
		initialize_puzzles_in_group();
	}

	/// <summary>
	/// Handles the static load-finished event, which fires for every group, so it acts only when
	/// the event is about this group. On failure it asks for a new signed URL while the retry count
	/// allows. It unsubscribes after the first result for this group, whether or not the load
	/// succeeded.
	/// </summary>
	private void wait_to_initialize_group(PuzzleGroup puzzle_group, bool did_load_succeed)
	{
		if (!(puzzle_group != this))
		{
			if (did_load_succeed)
			{
				initialize_puzzles_in_group();
			}
			else
			{
				Debug.LogError("failed to load Group" + GroupName + " after waiting to load!", this);
				if (m_retry_download_count++ < MAX_DOWNLOAD_RETRIES)
				{
					DownloadManager4Pics.Instance.generate_key_for_signed_url_request(m_puzzle_group_identifier + 1, IsSpecialPack);
				}
			}
			PuzzleGroup.s_finished_loading_asset_bundle_event -= wait_to_initialize_group;
		}
	}

	/// <summary>
	/// m_puzzles is gathered and ordered only when it is null. That happens on the first load and
	/// after unload_puzzle_group clears it. Only unsolved puzzles are initialized and load their
	/// saved data. Solved ones keep their bit and are skipped.
	/// </summary>
	private void initialize_puzzles_in_group()
	{
		if (m_puzzle_group_instantiated_prefab != null)
		{
			if (m_puzzles == null)
			{
				m_puzzles = m_puzzle_group_instantiated_prefab.GetComponentsInChildren<Puzzle>();
				// A wrong count returns before any puzzle is initialized and before
				// s_finished_initializing_event is raised.
				if (m_puzzles.Length != NUM_PUZZLES_IN_GROUP)
				{
					Debug.LogError("number of puzzles in m_puzzles[] != " + NUM_PUZZLES_IN_GROUP + "!", this);
					return;
				}
				sort_puzzles();
			}
			for (int i = 0; i < m_puzzles.Length; i++)
			{
				if (!m_puzzles_status[i] && m_puzzles[i] != null)
				{
					m_puzzles[i].init();
					if (IsPlatinumMode)
					{
						m_puzzles[i].reset_puzzle_to_platinum();
					}
					m_puzzles[i].load_instance_data();
				}
			}
			// If the current puzzle is already solved and the group is not complete, the index
			// moves forward one step with wraparound. For example, index 15 solved with 10 of 16
			// done becomes 16 and wraps to 0. The increment only runs when both earlier conditions
			// hold.
			if (m_puzzles_status[m_current_puzzle_index] && m_completed_puzzles < m_puzzles.Length && ++m_current_puzzle_index >= m_puzzles.Length)
			{
				m_current_puzzle_index = 0;
			}
			if (PuzzleGroup.s_finished_initializing_event != null)
			{
				PuzzleGroup.s_finished_initializing_event(this);
			}
		}
		else
		{
			Debug.LogError("m_puzzle_group_instantiated_prefab is null!", this);
		}
	}

	/// <summary>
	/// In platinum mode the puzzles are shuffled, with no fixed order. Otherwise they are sorted by
	/// GameObject name, then optionally reordered by an A/B int array keyed
	/// "GroupPuzzleOrder.Group&lt;id&gt;" or "GroupPuzzleOrder.Setlist&lt;id&gt;". Entry j names
	/// which name-sorted puzzle goes to slot j, so an order starting [3, 0, …] puts the fourth
	/// puzzle first. An invalid array leaves the name order in place.
	/// </summary>
	private void sort_puzzles()
	{
		if (IsPlatinumMode)
		{
			int remaining = m_puzzles.Length;
			System.Random random = new System.Random();
			while (remaining > 1)
			{
				// random.Next(remaining--) picks from 0 to remaining-1 and then decrements
				// remaining. Each pass swaps a random earlier-or-same slot into the last unfixed
				// slot, a Fisher–Yates shuffle.
				int swap_index = random.Next(remaining--);
				Puzzle puzzle = m_puzzles[remaining];
				m_puzzles[remaining] = m_puzzles[swap_index];
				m_puzzles[swap_index] = puzzle;
			}
			return;
		}
		Array.Sort(m_puzzles, (Puzzle x, Puzzle y) => x.name.CompareTo(y.name));
		string key = "GroupPuzzleOrder." + (IsSpecialPack ? "Setlist" : "Group") + PuzzleGroupIdentifier;
		int[] puzzle_order = ABVariables.get_int_array(key);
		if (puzzle_order.Length != 0)
		{
			if (!is_variable_order_valid(puzzle_order))
			{
				return;
			}
			Puzzle[] ordered_puzzles = new Puzzle[m_puzzles.Length];
			for (int j = 0; j < ordered_puzzles.Length; j++)
			{
				ordered_puzzles[j] = m_puzzles[puzzle_order[j]];
			}
			m_puzzles = ordered_puzzles;
		}
	}

	/// <summary>
	/// Requires exactly NUM_PUZZLES_IN_GROUP entries with no duplicates. Each value is also checked
	/// by MathHelper.within against 0 and the array length.
	/// </summary>
	private bool is_variable_order_valid(int[] variable_puzzle_order)
	{
		if (variable_puzzle_order.Length != NUM_PUZZLES_IN_GROUP)
		{
			return false;
		}
		if (variable_puzzle_order.ToList().Distinct().ToList().Count != variable_puzzle_order.Length)
		{
			return false;
		}
		foreach (int value in variable_puzzle_order)
		{
			if (!MathHelper.within(value, 0, variable_puzzle_order.Length))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Reports a failed load through the static event, which lets a subscribed
	/// wait_to_initialize_group log the failure and request the bundle again.
	/// </summary>
	public void download_failed()
	{
		if (PuzzleGroup.s_finished_loading_asset_bundle_event != null)
		{
			PuzzleGroup.s_finished_loading_asset_bundle_event(this, false);
		}
	}

	/// <summary>
	/// CurrentlyLoadingAssetBundle blocks a second concurrent request. With only_load_if_cached
	/// true, the bundle is read from Unity's cache only, and s_started_loading_asset_bundle_event
	/// is not raised. Otherwise it is fetched from the server with progress reporting. Both paths
	/// subscribe wait_to_initialize_group to finish initialization.
	/// </summary>
	public void load_asset_bundle(bool only_load_if_cached)
	{
		if (!CurrentlyLoadingAssetBundle)
		{
			if (only_load_if_cached)
			{
				if (IsCachedOnDisk)
				{
					CurrentlyLoadingAssetBundle = true;
					DownloadManager4Pics.Instance.ask_cache_for_asset_bundle(DownloadURL, m_bundle_version_number, load_asset_bundle_attempt_finished_handler);
					PuzzleGroup.s_finished_loading_asset_bundle_event += wait_to_initialize_group;
				}
				else
				{
					Debug.LogWarning("Group" + GroupName + " isn't cached!");
				}
				return;
			}
			if (PuzzleGroup.s_started_loading_asset_bundle_event != null)
			{
				PuzzleGroup.s_started_loading_asset_bundle_event(this);
			}
			CurrentlyLoadingAssetBundle = true;
			DownloadManager4Pics.Instance.ask_server_for_asset_bundle(DownloadURL, m_bundle_version_number, this.m_update_download_progress_event, load_asset_bundle_attempt_finished_handler);
			PuzzleGroup.s_finished_loading_asset_bundle_event += wait_to_initialize_group;
		}
		else
		{
			Debug.LogWarning("currently loading Group" + GroupName + " already!");
		}
	}

	/// <summary>
	/// Stores the loaded object directly as the group instance, then raises the static finished
	/// event, which runs initialization through wait_to_initialize_group. The loading flag is
	/// cleared only after the event, so listeners still see CurrentlyLoadingAssetBundle as true
	/// while it runs.
	/// </summary>
	private void load_asset_bundle_attempt_finished_handler(GameObject loaded_puzzle_group_prefab)
	{
		if (loaded_puzzle_group_prefab != null)
		{
			m_puzzle_group_instantiated_prefab = loaded_puzzle_group_prefab;
			if (PuzzleGroup.s_finished_loading_asset_bundle_event != null)
			{
				PuzzleGroup.s_finished_loading_asset_bundle_event(this, true);
			}
		}
		else if (PuzzleGroup.s_finished_loading_asset_bundle_event != null)
		{
			PuzzleGroup.s_finished_loading_asset_bundle_event(this, false);
		}
		CurrentlyLoadingAssetBundle = false;
	}

	public void unload_puzzle_group()
	{
		StartCoroutine(unload_puzzle_group_coroutine());
	}

	/// <summary>
	/// Clearing m_puzzles forces the next load to gather and order the puzzles again. The
	/// end-of-frame wait lets Unity's deferred Destroy finish before Resources.UnloadUnusedAssets
	/// frees the released assets.
	/// </summary>
	private IEnumerator unload_puzzle_group_coroutine()
	{
		if (m_puzzle_group_instantiated_prefab != null)
		{
			UnityEngine.Object.Destroy(m_puzzle_group_instantiated_prefab);
			m_puzzle_group_instantiated_prefab = null;
			m_puzzles = null;
			yield return new WaitForEndOfFrame();
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// The count is incremented without checking the bit, so each puzzle must be reported only once
	/// or IsPuzzleGroupComplete will trigger early.
	/// </summary>
	public void puzzle_complete()
	{
		m_completed_puzzles++;
		m_puzzles_status[m_current_puzzle_index] = true;
		CurrentPuzzle.puzzle_complete();
	}

	/// <summary>
	/// Returns false once all sixteen are solved. Otherwise it moves exactly one slot forward,
	/// wrapping to 0, and loads that puzzle; it does not skip solved slots itself.
	/// </summary>
	public bool go_to_next_puzzle(bool completed)
	{
		if (IsPuzzleGroupComplete)
		{
			return false;
		}
		set_next_puzzle();
		load_puzzle();
		return true;
	}

	private void set_next_puzzle()
	{
		if (++m_current_puzzle_index >= m_puzzles.Length)
		{
			m_current_puzzle_index = 0;
		}
	}

	/// <summary>
	/// Loads the group first so a locally available pack is ready. A pack that needs downloading
	/// starts the download when it is purchased. The purchase flag is saved whether value is true
	/// or false, but the unlock event and chain step run only on purchase.
	/// </summary>
	public void set_special_puzzle_pack_is_purchased(bool value, PuzzleGroup.GroupUnlockMethod unlock_method, int coins = 0)
	{
		m_special_pack_is_purchased = value;
		load_puzzle_group();
		if (m_special_pack_is_purchased)
		{
			if (!IsAvailableWithoutDownload)
			{
				try_start_file_download();
			}
			update_groups_unlock_state(this, unlock_method);
			if (PuzzleGroup.s_puzzle_group_unlocked != null)
			{
				PuzzleGroup.s_puzzle_group_unlocked(this, unlock_method, coins);
			}
		}
		save_instance_data();
	}

	public bool SpecialPackIsPurchased
	{
		get
		{
			return m_special_pack_is_purchased;
		}
	}

	public bool IsSpecialPack
	{
		get
		{
			return m_is_special_pack;
		}
	}

	/// <summary>
	/// Reads true while the retry time is in the future. Assigning false clears the wait; assigning
	/// true has no effect.
	/// </summary>
	public bool RetryTimerActive
	{
		get
		{
			return m_retry_delay_timer >= DateTime.Now;
		}
		set
		{
			if (!value)
			{
				m_retry_delay_timer = DateTime.MinValue;
			}
		}
	}

	public bool RetryTimerFinishedTriggered { get; set; }

	public int NumberOfPuzzlesCompleted
	{
		get
		{
			return m_completed_puzzles;
		}
	}

	public int TotalNumberOfPuzzles
	{
		get
		{
			return NUM_PUZZLES_IN_GROUP;
		}
	}

	public int PuzzleGroupIdentifier
	{
		get
		{
			return m_puzzle_group_identifier;
		}
	}

	public string GroupName
	{
		get
		{
			return m_puzzle_group_name;
		}
	}

	public bool IsPuzzleGroupComplete
	{
		get
		{
			return m_completed_puzzles >= NUM_PUZZLES_IN_GROUP;
		}
	}

	public bool IsIncludedInGamePackage { get; private set; }

	public bool IsReplacementGroup
	{
		get
		{
			return m_replacement_group != null;
		}
	}

	/// <summary>
	/// Asks Unity's Caching for this URL at m_bundle_version_number, so a different version number
	/// counts as not cached.
	/// </summary>
	public bool IsCachedOnDisk
	{
		get
		{
			return Caching.IsVersionCached(DownloadURL, m_bundle_version_number);
		}
	}

	public bool IsLoadedInMemory
	{
		get
		{
			return m_puzzle_group_instantiated_prefab != null;
		}
	}

	public bool IsCachedOnDiskOrMemory
	{
		get
		{
			return IsCachedOnDisk || IsLoadedInMemory;
		}
	}

	public bool IsAvailableWithoutDownload
	{
		get
		{
			return IsIncludedInGamePackage || IsCachedOnDiskOrMemory;
		}
	}

	public bool IsPuzzleGroupLocked
	{
		get
		{
			return m_is_locked || (IsSpecialPack && !SpecialPackIsPurchased);
		}
	}

	/// <summary>
	/// A value of zero makes the group open without a timer; load_instance_data then skips reading
	/// the lock, unlockable and timer-disabled keys.
	/// </summary>
	public bool DoesGroupUnlockAutomatically
	{
		get
		{
			return m_puzzle_groups_to_complete_before_unlocking == 0;
		}
	}

	public bool IsLockedTimerActive
	{
		get
		{
			return !DoesGroupUnlockAutomatically && m_time_to_unlock != DateTime.MaxValue && DateTime.Now < m_time_to_unlock;
		}
	}

	public bool CanUnlock
	{
		get
		{
			// True for auto-unlock groups, when any timer date exists (even an expired one), or
			// when the new time gate disabled the countdown after the group became unlockable.
			return DoesGroupUnlockAutomatically || m_time_to_unlock != DateTime.MaxValue || (m_timer_disabled && m_puzzle_unlockable);
		}
	}

	public TimeSpan TimeLeftToUnlock
	{
		get
		{
			return m_time_to_unlock - DateTime.Now;
		}
	}

	public DateTime TimeToUnlock
	{
		get
		{
			return m_time_to_unlock;
		}
	}

	public float TotalTimeToUnlockMinutes
	{
		get
		{
			return m_total_minutes_to_unlock;
		}
	}

	public float TotalTimeToUnlockSeconds
	{
		get
		{
			return m_total_minutes_to_unlock * TimeHelper.SECONDS_IN_A_MINUTE;
		}
	}

	/// <summary>
	/// An A/B constant of 0 or more overrides everything. With no timer the cost is 30. Otherwise
	/// it is half the remaining minutes rounded up, never below 0. For example, 95 minutes left
	/// gives ceil(47.5) = 48.
	/// </summary>
	public int PuzzleGroupUnlockCost
	{
		get
		{
			int value = ABVariables.CONSTANT_GROUP_UNLOCK_COST.Value;
			if (value > -1)
			{
				return value;
			}
			if (TimeToUnlock == DateTime.MaxValue)
			{
				return 30;
			}
			return Mathf.Max(Mathf.CeilToInt((float)TimeLeftToUnlock.TotalMinutes * 0.5f), 0);
		}
	}

	/// <summary>
	/// Null before the puzzles are gathered and after unload_puzzle_group.
	/// </summary>
	public Puzzle CurrentPuzzle
	{
		get
		{
			if (m_puzzles == null)
			{
				return null;
			}
			return m_puzzles[m_current_puzzle_index];
		}
	}

	public string CurrentPuzzleSolution
	{
		get
		{
			// The bool conversion is Unity's object test, so a destroyed Puzzle also yields an
			// empty string.
			if ((bool)CurrentPuzzle)
			{
				return CurrentPuzzle.PuzzleSolution;
			}
			return string.Empty;
		}
	}

	public string CurrentPuzzleJumbledSolution
	{
		get
		{
			if ((bool)CurrentPuzzle)
			{
				return CurrentPuzzle.PuzzleJumbledSolution;
			}
			return string.Empty;
		}
	}

	public int CurrentPuzzleIndex
	{
		get
		{
			return m_current_puzzle_index;
		}
	}

	public bool IsPlatinumMode { get; private set; }

	public float CurrentPlatinumTime
	{
		get
		{
			return m_platinum_group_timer;
		}
	}

	public float BestPlatinumTime
	{
		get
		{
			return m_best_platinum_group_timer;
		}
	}

	public int CurrentPlatinumRecords { get; private set; }

	public int PreviousPlatinumRecords { get; private set; }

	public string PlatinumFacebookImageURL
	{
		get
		{
			// CurrentPlatinumRecords must be 0–3, since other values have no mapping entry and the
			// dictionary lookup throws.
			return "http://images.example/" + PLATINUM_RECORDS_TO_STRING_MAPPING[CurrentPlatinumRecords] + ".png";
		}
	}

	public string DownloadURL { get; set; }

	public bool CurrentlyLoadingAssetBundle { get; private set; }

	public Texture PuzzlePackButtonTexture
	{
		get
		{
			return m_premium_group_select_button_texture;
		}
	}

	public string PuzzlePackGroupName
	{
		get
		{
			return m_special_group_name;
		}
	}

	public string ArtistDescription
	{
		get
		{
			return m_song_artist_description;
		}
	}

	/// <summary>
	/// Acts only on a finished group. It clears every solved bit and takes the group's current
	/// records off the player's platinum total, keeping them as PreviousPlatinumRecords. It then
	/// zeros the timer, saves the new state and picks a random starting slot. An already loaded
	/// group is reset to platinum in place, while a fresh load shuffles the puzzles.
	/// </summary>
	public void set_platinum_mode_active()
	{
		if (IsPuzzleGroupComplete)
		{
			IsPlatinumMode = true;
			m_completed_puzzles = 0;
			m_puzzles_status.SetAll(false);
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.change_platinum_record_amount(-CurrentPlatinumRecords, false, true);
			PreviousPlatinumRecords = CurrentPlatinumRecords;
			m_platinum_timer_stopped = false;
			m_platinum_group_timer = 0f;
			CurrentPlatinumRecords = 0;
			m_current_puzzle_index = UnityEngine.Random.Range(0, TotalNumberOfPuzzles);
			string save_key_suffix = ((!m_is_special_pack) ? string.Empty : "_special");
			SaveSystem.set_bool("PG_" + m_puzzle_group_identifier + "::platinum_mode" + save_key_suffix, IsPlatinumMode);
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + save_key_suffix, CurrentPlatinumRecords);
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::previous_platinum_records" + save_key_suffix, PreviousPlatinumRecords);
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::current_index" + save_key_suffix, m_current_puzzle_index);
			GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen, true);
			load_puzzle_group();
			if (PuzzleGroup.s_puzzle_group_made_platinum != null)
			{
				PuzzleGroup.s_puzzle_group_made_platinum(this);
			}
		}
	}

	/// <summary>
	/// Restores the finished state after a platinum run: all bits solved, the count back to
	/// sixteen, and records reloaded from the saved previous value. IsPlatinumMode is left true and
	/// the platinum_mode key is not rewritten.
	/// </summary>
	public void reset_platinum_status()
	{
		if (IsPlatinumMode)
		{
			string save_key_suffix = ((!m_is_special_pack) ? string.Empty : "_special");
			m_puzzles_status.SetAll(true);
			CurrentPlatinumRecords = SaveSystem.get_int("PG_" + m_puzzle_group_identifier + "::previous_platinum_records" + save_key_suffix, 0);
			m_completed_puzzles = TotalNumberOfPuzzles;
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + save_key_suffix, CurrentPlatinumRecords);
			if (PuzzleGroup.s_puzzle_group_platinum_records_reset != null)
			{
				PuzzleGroup.s_puzzle_group_platinum_records_reset(this);
			}
		}
	}

	/// <summary>
	/// The debug override picks a run time that lands in the wanted band: 1 second gives 3 records,
	/// 151 gives 2 and 301 gives 1. The base of 1 gains one for each threshold the time is under.
	/// For example, 200 seconds is under 300 only and gives 2, 120 gives 3 and 400 gives 1. The
	/// result never drops below PreviousPlatinumRecords.
	/// </summary>
	public void calculate_platinum_record_amount()
	{
		if (Debug.isDebugBuild && m_debug_platinum_count > 0)
		{
			if (m_debug_platinum_count == MAX_PLATINUM_RECORDS_PER_GROUP)
			{
				m_best_platinum_group_timer = (m_platinum_group_timer = 1f);
			}
			else if (m_debug_platinum_count == 2)
			{
				m_best_platinum_group_timer = (m_platinum_group_timer = PLATINUM_TIME_RANGES[1] + 1);
			}
			else if (m_debug_platinum_count == 1)
			{
				m_best_platinum_group_timer = (m_platinum_group_timer = PLATINUM_TIME_RANGES[0] + 1);
			}
			m_debug_platinum_count = -1;
		}
		int records = 1;
		for (int i = 0; i < PLATINUM_TIME_RANGES.Length; i++)
		{
			if (m_platinum_group_timer < (float)PLATINUM_TIME_RANGES[i])
			{
				records++;
			}
		}
		CurrentPlatinumRecords = Mathf.Max(records, PreviousPlatinumRecords);
		// Zero means no best time has been recorded yet, so the first run is taken as is; later
		// runs keep the smaller time.
		if (m_best_platinum_group_timer > 0f)
		{
			m_best_platinum_group_timer = Mathf.Min(m_best_platinum_group_timer, m_platinum_group_timer);
		}
		else
		{
			m_best_platinum_group_timer = m_platinum_group_timer;
		}
		string save_key_suffix = ((!m_is_special_pack) ? string.Empty : "_special");
		SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + save_key_suffix, CurrentPlatinumRecords);
		SaveSystem.set_float("PG_" + m_puzzle_group_identifier + "::best_time" + save_key_suffix, m_best_platinum_group_timer);
	}

	/// <summary>
	/// Acts only on a change of state, so repeating the current state does nothing. Locking just
	/// saves the flag. Unlocking clears the unlockable flag and the saved timer keys, resets the
	/// timer to its sentinel, optionally loads the group, advances the vertical chain and raises
	/// s_puzzle_group_unlocked.
	/// </summary>
	public void set_puzzle_group_locked_state(bool is_locked, PuzzleGroup.GroupUnlockMethod unlock_method, int coins_spent = 0, bool load_immediate = true)
	{
		if (!m_is_locked && is_locked)
		{
			m_is_locked = true;
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::is_locked" + ((!m_is_special_pack) ? string.Empty : "_special"), 1);
		}
		else if (m_is_locked && !is_locked)
		{
			m_is_locked = false;
			m_puzzle_unlockable = false;
			if (IsSpecialPack && PuzzleMain.IsWaitDisablerPurchased && ABVariables.ALTERNATE_MAP_SCREEN.Value)
			{
				// set_special_puzzle_pack_is_purchased raises s_puzzle_group_unlocked on its own,
				// so on this path listeners receive the event before this method raises it again
				// below.
				set_special_puzzle_pack_is_purchased(true, GroupUnlockMethod.RemoveTimersIAP);
			}
			string save_key_suffix = ((!m_is_special_pack) ? string.Empty : "_special");
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::is_locked" + save_key_suffix, 0);
			SaveSystem.set_bool("PG_" + m_puzzle_group_identifier + "::is_unlockable" + save_key_suffix, m_puzzle_unlockable);
			TimeUtility.delete_date_with_key("PG_" + m_puzzle_group_identifier + "::time_to_unlock" + save_key_suffix);
			SaveSystem.delete_key("PG_" + m_puzzle_group_identifier + "::total_unlock_time" + save_key_suffix);
			m_time_to_unlock = DateTime.MaxValue;
			m_total_minutes_to_unlock = 0f;
			if (load_immediate)
			{
				load_puzzle_group();
			}
			update_groups_unlock_state(this, unlock_method);
			if (PuzzleGroup.s_puzzle_group_unlocked != null)
			{
				PuzzleGroup.s_puzzle_group_unlocked(this, unlock_method, coins_spent);
			}
		}
	}

	/// <summary>
	/// Runs for every group's completion, including the group's own check from load_instance_data.
	/// With the vertical menu on and more groups completed than the no-timer count, it does
	/// nothing. A locked group starts its timer once enough non-special groups are done, no
	/// countdown is running and the completing group is not special. A special pack also needs a
	/// time gate. A platinum run that earned records starts this group's retry delay.
	/// </summary>
	public void puzzle_group_completed(PuzzleGroup puzzle_group)
	{
		if (ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value && PuzzleGroupManager.PuzzleGroupsCompleted > PuzzleGroupManager.Instance.get_total_no_timer_groups())
		{
			return;
		}
		if (IsPuzzleGroupLocked && PuzzleGroupManager.PuzzleGroupsCompleted - PuzzleGroupManager.SpecialPuzzleGroupsCompleted >= m_puzzle_groups_to_complete_before_unlocking && !IsLockedTimerActive && !puzzle_group.IsSpecialPack && (!IsSpecialPack || (IsSpecialPack && !DoesGroupUnlockAutomatically)))
		{
			start_time_to_unlock_timer();
		}
		if (puzzle_group == this && IsPlatinumMode && CurrentPlatinumRecords > 0)
		{
			m_retry_delay_timer = DateTime.Now.AddSeconds(GameUIManager.Instance.PlatinumRetryTime);
		}
	}

	/// <summary>
	/// Applies only when the vertical menu is on, the completed count has reached the no-timer
	/// group count, and the unlock did not come from one of the four IAP methods. It then starts
	/// the timer of the group after puzzle_group in the vertical list. This only happens while the
	/// unlocked count plus one is still below the list length.
	/// </summary>
	public static void update_groups_unlock_state(PuzzleGroup puzzle_group, PuzzleGroup.GroupUnlockMethod unlock_method)
	{
		if (!ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value || PuzzleGroupManager.PuzzleGroupsCompleted < PuzzleGroupManager.Instance.get_total_no_timer_groups() || unlock_method == PuzzleGroup.GroupUnlockMethod.RemoveTimersIAP || unlock_method == PuzzleGroup.GroupUnlockMethod.NewBuyerIAP || unlock_method == PuzzleGroup.GroupUnlockMethod.UnlockAllGroupsIAP || unlock_method == PuzzleGroup.GroupUnlockMethod.UnlockSetlistsIAP)
		{
			return;
		}
		for (int i = 0; i < PuzzleGroupManager.Instance.m_vertical_list_of_groups.Count; i++)
		{
			if (PuzzleGroupManager.PuzzleGroupsUnlocked + 1 < PuzzleGroupManager.Instance.m_vertical_list_of_groups.Count && PuzzleGroupManager.Instance.m_vertical_list_of_groups[i] == puzzle_group)
			{
				int next_index = i + 1;
				if (next_index >= PuzzleGroupManager.Instance.m_vertical_list_of_groups.Count)
				{
					break;
				}
				PuzzleGroupManager.Instance.m_vertical_list_of_groups[next_index].start_time_to_unlock_timer();
				break;
			}
		}
	}

	/// <summary>
	/// Under the older time gate, the wait grows with the number of completed groups. If the most
	/// recently unlocking group is still past half of its own wait, this one is stretched to at
	/// least double that group's capped total. For example, a latest total of 240 with 200 minutes
	/// left gives max(480, own). Under the newer gate the manager supplies the minutes, and -1
	/// leaves the group unlockable with no countdown. Buying the wait disabler shortens the wait to
	/// half a second.
	/// </summary>
	private void start_time_to_unlock_timer()
	{
		m_puzzle_unlockable = true;
		if (!PuzzleGroupManager.Instance.NewTimeGateSystemEnabled)
		{
			if (!m_skip_unlock_timer && !PuzzleMain.IsWaitDisablerPurchased)
			{
				m_total_minutes_to_unlock = BASE_MINUTES_FOR_GROUP_UNLOCK + ADDITIONAL_MINUTES_FOR_GROUPS_COMPLETED * (float)(PuzzleGroupManager.PuzzleGroupsCompleted - 1);
				m_total_minutes_to_unlock = Mathf.Clamp(m_total_minutes_to_unlock, BASE_MINUTES_FOR_GROUP_UNLOCK, s_max_hours_for_group_unlock_timer * TimeHelper.MINUTES_IN_AN_HOUR);
				if (PuzzleGroupManager.Instance != null)
				{
					PuzzleGroup latestUnlockingPuzzleGroup = PuzzleGroupManager.Instance.LatestUnlockingPuzzleGroup;
					// The bool conversion is Unity's object test, so a missing or destroyed latest
					// group skips the stagger.
					if ((bool)latestUnlockingPuzzleGroup && latestUnlockingPuzzleGroup.TimeLeftToUnlock.TotalMinutes > (double)(latestUnlockingPuzzleGroup.TotalTimeToUnlockMinutes * 0.5f))
					{
						m_total_minutes_to_unlock = Mathf.Max(Mathf.Min(latestUnlockingPuzzleGroup.TotalTimeToUnlockMinutes, s_max_hours_for_group_unlock_timer * TimeHelper.MINUTES_IN_AN_HOUR) * UNLOCK_TIME_ADJUSTMENT, m_total_minutes_to_unlock);
					}
				}
				m_time_to_unlock = DateTime.Now.AddMinutes(m_total_minutes_to_unlock);
			}
			else
			{
				m_total_minutes_to_unlock = 0f;
				m_time_to_unlock = DateTime.Now.AddSeconds(1.0);
			}
			hook_up_timer_events();
			StartCoroutine("wait_to_unlock");
		}
		else
		{
			if (!PuzzleMain.IsWaitDisablerPurchased)
			{
				m_total_minutes_to_unlock = PuzzleGroupManager.Instance.get_next_group_time_to_unlock();
				if (m_total_minutes_to_unlock == -1f)
				{
					m_timer_disabled = true;
					m_time_to_unlock = DateTime.MaxValue;
				}
				else
				{
					m_time_to_unlock = DateTime.Now.AddMinutes(m_total_minutes_to_unlock);
					hook_up_timer_events();
					StartCoroutine("wait_to_unlock");
				}
			}
			else
			{
				m_total_minutes_to_unlock = 0f;
				m_time_to_unlock = DateTime.Now.AddSeconds(0.5);
				hook_up_timer_events();
				StartCoroutine("wait_to_unlock");
			}
			PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked;
		}
		string save_key_suffix = ((!m_is_special_pack) ? string.Empty : "_special");
		// Every timer field is saved so that load_instance_data can resume, or immediately finish,
		// the countdown after a restart.
		TimeUtility.save_date_with_key("PG_" + m_puzzle_group_identifier + "::time_to_unlock" + save_key_suffix, m_time_to_unlock);
		SaveSystem.set_float("PG_" + m_puzzle_group_identifier + "::total_unlock_time" + save_key_suffix, m_total_minutes_to_unlock);
		SaveSystem.set_bool("PG_" + m_puzzle_group_identifier + "::is_unlockable" + save_key_suffix, m_puzzle_unlockable);
		SaveSystem.set_bool("PG_" + m_puzzle_group_identifier + "::timer_disabled" + save_key_suffix, m_timer_disabled);
		if (PuzzleGroup.s_puzzle_group_timer_started != null)
		{
			PuzzleGroup.s_puzzle_group_timer_started(this);
		}
	}

	/// <summary>
	/// When this group's timer starts and it still needs downloading, a download is attempted at
	/// once. If that fails, it retries on each application resume and whenever auto-download is
	/// switched on, until one request succeeds.
	/// </summary>
	private void puzzle_group_timer_started_listener(PuzzleGroup puzzle_group)
	{
		if (puzzle_group == this && !IsAvailableWithoutDownload && !try_start_file_download())
		{
			SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
			PuzzleGroupManager.s_auto_download_toggled += auto_download_toggled_listener;
		}
	}

	private void auto_download_toggled_listener(bool auto_download_enabled)
	{
		if (auto_download_enabled)
		{
			on_application_resume_listener();
		}
	}

	/// <summary>
	/// The default argument lets the auto-download listener call it without a session flag. Every
	/// resume also restarts a paused platinum clock.
	/// </summary>
	private void on_application_resume_listener(bool new_session = true)
	{
		if (try_start_file_download())
		{
			SessionManager.OnApplicationResumeEvent -= on_application_resume_listener;
			PuzzleGroupManager.s_auto_download_toggled -= auto_download_toggled_listener;
		}
		m_platinum_timer_stopped = false;
	}

	/// <summary>
	/// Returns false when auto-download is off or there is no internet. Otherwise it returns
	/// whether the signed-URL request was issued, using the 1-based group number as in GroupName.
	/// </summary>
	public bool try_start_file_download()
	{
		if (!PuzzleGroupManager.IsGroupAutoDLEnabled)
		{
			return false;
		}
		return GameUIManager.Instance.is_internet_available() && DownloadManager4Pics.Instance.generate_key_for_signed_url_request(PuzzleGroupIdentifier + 1, IsSpecialPack);
	}

	public void puzzle_group_unlocked(PuzzleGroup puzzle_group, PuzzleGroup.GroupUnlockMethod unlock_method, int coins_spent)
	{
		if (puzzle_group == this)
		{
			StartCoroutine("wait_to_unlock");
			unhook_timer_events();
		}
	}

	/// <summary>
	/// After a resume, an expired timer unlocks the group right away; otherwise the polling
	/// coroutine restarts against the wall-clock target.
	/// </summary>
	private void application_resume_check_timer(bool new_session)
	{
		StopCoroutine("wait_to_unlock");
		if (!IsLockedTimerActive)
		{
			unhook_timer_events();
			set_puzzle_group_locked_state(false, GroupUnlockMethod.Time);
		}
		else
		{
			StartCoroutine("wait_to_unlock");
		}
	}

	/// <summary>
	/// Polls the wall-clock target at most every 60 seconds, shortening the last wait to what
	/// remains. For example, 150 seconds left gives waits of 60, 60 and 30 before unlocking with
	/// the Time method.
	/// </summary>
	private IEnumerator wait_to_unlock()
	{
		while (TimeLeftToUnlock.TotalSeconds > 0.0)
		{
			yield return new WaitForSeconds(Mathf.Min((float)TimeLeftToUnlock.TotalSeconds, 60f));
		}
		unhook_timer_events();
		set_puzzle_group_locked_state(false, GroupUnlockMethod.Time);
	}

	/// <summary>
	/// Only grows the platinum clock while it is not paused, but refreshes the progress bar on
	/// every call; the current puzzle's own timers are advanced with the same pause flag.
	/// </summary>
	public void update_total_time()
	{
		if (IsPlatinumMode)
		{
			if (!m_platinum_timer_stopped)
			{
				m_platinum_group_timer += Time.deltaTime;
			}
			PuzzleUIManager.Instance.update_platinum_progress_bar(m_platinum_group_timer);
		}
		if (CurrentPuzzle != null)
		{
			CurrentPuzzle.update_total_time(IsPlatinumMode, m_platinum_timer_stopped);
			CurrentPuzzle.update_idle_timer();
		}
	}

	/// <summary>
	/// While a retry wait runs, each frame clears the triggered flag and reports the seconds left.
	/// After it ends, the finish event fires once until the next wait. With no wait ever set, it
	/// fires on the first frame.
	/// </summary>
	private void Update()
	{
		if (RetryTimerActive)
		{
			RetryTimerFinishedTriggered = false;
			if (PuzzleGroup.s_update_retry_timer != null)
			{
				PuzzleGroup.s_update_retry_timer((float)(m_retry_delay_timer - DateTime.Now).TotalSeconds, this);
			}
		}
		else if (!RetryTimerFinishedTriggered)
		{
			RetryTimerFinishedTriggered = true;
			if (PuzzleGroup.s_retry_timer_finish != null)
			{
				PuzzleGroup.s_retry_timer_finish(this);
			}
		}
	}

	public void start_platinum_timer()
	{
		m_platinum_timer_stopped = false;
	}

	public void stop_platinum_timer()
	{
		m_platinum_timer_stopped = true;
	}

	/// <summary>
	/// Only takes effect in debug builds during platinum mode, with count between 1 and
	/// MAX_PLATINUM_RECORDS_PER_GROUP.
	/// </summary>
	public void debug_set_platinum_records(int count)
	{
		if (Debug.isDebugBuild && IsPlatinumMode && count > 0 && count <= MAX_PLATINUM_RECORDS_PER_GROUP)
		{
			m_debug_platinum_count = count;
		}
	}

	/// <summary>
	/// Must be paired with unhook_timer_events so that resume checks stop once the group unlocks.
	/// </summary>
	private void hook_up_timer_events()
	{
		SessionManager.OnApplicationResumeEvent += application_resume_check_timer;
		PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked;
	}

	private void unhook_timer_events()
	{
		SessionManager.OnApplicationResumeEvent -= application_resume_check_timer;
		PuzzleGroup.s_puzzle_group_unlocked -= puzzle_group_unlocked;
	}

	public void load_puzzle()
	{
		if (CurrentPuzzle != null)
		{
			// In platinum mode the puzzle receives the image unlock costs; otherwise it receives
			// null.
			CurrentPuzzle.load_puzzle((!IsPlatinumMode) ? null : PLATINUM_COST_TO_UNLOCK_IMAGE);
		}
	}

	public bool is_solution(string puzzle_solution)
	{
		return CurrentPuzzle != null && CurrentPuzzle.is_solution(puzzle_solution);
	}

	/// <summary>
	/// Does nothing before init assigns an identifier. Platinum mode and best time are not written
	/// here; set_platinum_mode_active and calculate_platinum_record_amount save them. The current
	/// puzzle saves its own data only when it is loaded and still unsolved.
	/// </summary>
	public void save_instance_data()
	{
		string save_key_suffix = ((!m_is_special_pack) ? string.Empty : "_special");
		if (m_puzzle_group_identifier >= 0)
		{
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + save_key_suffix, CurrentPlatinumRecords);
			SaveSystem.set_int("PG_" + m_puzzle_group_identifier + "::current_index" + save_key_suffix, m_current_puzzle_index);
			SaveSystem.set_bit_array("PG_" + m_puzzle_group_identifier + "::puzzle_status" + save_key_suffix, m_puzzles_status);
			TimeUtility.save_date_with_key("PG_" + m_puzzle_group_identifier + "::retry_time" + save_key_suffix, m_retry_delay_timer);
			SaveSystem.set_bool("PG_" + m_puzzle_group_identifier + "::special_is_purchased" + save_key_suffix, m_special_pack_is_purchased);
			if (m_puzzles != null && UnityHelper.ValidIndex(m_puzzles, m_current_puzzle_index) && !m_puzzles_status[m_current_puzzle_index])
			{
				m_puzzles[m_current_puzzle_index].save_instance_data();
			}
		}
	}

	/// <summary>
	/// Restores state in dependency order. First it reads flags and records, then lock data
	/// (timer-gated groups only), then the solved bits and count. Next it settles unlocking,
	/// platinum recovery and download hooks, and for special packs, the button texture and setlist
	/// purchase.
	/// </summary>
	public void load_instance_data()
	{
		string save_key_suffix = ((!m_is_special_pack) ? string.Empty : "_special");
		if (m_puzzle_group_identifier >= 0)
		{
			IsPlatinumMode = SaveSystem.get_bool("PG_" + m_puzzle_group_identifier + "::platinum_mode" + save_key_suffix);
			CurrentPlatinumRecords = SaveSystem.get_int("PG_" + m_puzzle_group_identifier + "::platinum_records" + save_key_suffix);
			// Falls back to the index already in memory when the key is missing.
			m_current_puzzle_index = SaveSystem.get_int("PG_" + m_puzzle_group_identifier + "::current_index" + save_key_suffix, m_current_puzzle_index);
			m_best_platinum_group_timer = SaveSystem.get_float("PG_" + m_puzzle_group_identifier + "::best_time" + save_key_suffix, m_best_platinum_group_timer);
			m_retry_delay_timer = TimeUtility.get_date_from_key("PG_" + m_puzzle_group_identifier + "::retry_time" + save_key_suffix, DateTime.MinValue);
			m_special_pack_is_purchased = SaveSystem.get_bool("PG_" + m_puzzle_group_identifier + "::special_is_purchased" + save_key_suffix);
			if (!DoesGroupUnlockAutomatically)
			{
				// A missing key counts as locked, since the default is 1.
				m_is_locked = SaveSystem.get_int("PG_" + m_puzzle_group_identifier + "::is_locked" + save_key_suffix, 1) == 1;
				m_puzzle_unlockable = SaveSystem.get_bool("PG_" + m_puzzle_group_identifier + "::is_unlockable" + save_key_suffix);
				m_timer_disabled = SaveSystem.get_bool("PG_" + m_puzzle_group_identifier + "::timer_disabled" + save_key_suffix);
			}
			m_puzzles_status = SaveSystem.get_bit_array("PG_" + m_puzzle_group_identifier + "::puzzle_status" + save_key_suffix, NUM_PUZZLES_IN_GROUP);
			if (m_puzzles_status.Length != NUM_PUZZLES_IN_GROUP)
			{
				// Forces the saved array to sixteen bits so per-slot indexing stays in range.
				m_puzzles_status.Length = NUM_PUZZLES_IN_GROUP;
			}
			for (int i = 0; i < m_puzzles_status.Length; i++)
			{
				if (m_puzzles_status[i])
				{
					// Adds to the existing count rather than resetting it, so it assumes
					// m_completed_puzzles starts at 0.
					m_completed_puzzles++;
				}
			}
			if (IsPuzzleGroupComplete)
			{
				set_puzzle_group_locked_state(false, GroupUnlockMethod.Other);
			}
			else if (!DoesGroupUnlockAutomatically)
			{
				m_time_to_unlock = TimeUtility.get_date_from_key("PG_" + m_puzzle_group_identifier + "::time_to_unlock" + save_key_suffix, DateTime.MaxValue);
				m_total_minutes_to_unlock = SaveSystem.get_float("PG_" + m_puzzle_group_identifier + "::total_unlock_time" + save_key_suffix, m_total_minutes_to_unlock);
				if (m_time_to_unlock != DateTime.MaxValue)
				{
					if (DateTime.Now >= m_time_to_unlock)
					{
						set_puzzle_group_locked_state(false, GroupUnlockMethod.Time);
					}
					else
					{
						hook_up_timer_events();
						StartCoroutine("wait_to_unlock");
					}
				}
				// Lets the group start its unlock timer at load if the other groups' progress
				// already qualifies it.
				puzzle_group_completed(this);
			}
			// A platinum run interrupted before earning any record is rolled back to the finished
			// state with its previous records.
			if (IsPlatinumMode && !IsPuzzleGroupComplete && CurrentPlatinumRecords < 1)
			{
				reset_platinum_status();
			}
			if (!IsAvailableWithoutDownload)
			{
				// A group that is counting down or already open tries to download now; a group
				// still locked waits for its timer-started event.
				if (IsLockedTimerActive || !IsPuzzleGroupLocked)
				{
					Debug.Log("puzzle group timer started listener: " + this, this);
					puzzle_group_timer_started_listener(this);
				}
				else
				{
					PuzzleGroup.s_puzzle_group_timer_started += puzzle_group_timer_started_listener;
				}
			}
			if (!IsSpecialPack)
			{
				return;
			}
			if (!IsIncludedInGamePackage)
			{
				m_local_texture_path = SaveSystem.get_string("PG_" + m_puzzle_group_identifier + "::texture_path_special");
				// An empty saved path means no texture was ever downloaded, so the default texture
				// stays.
				if (m_local_texture_path.Length > 0)
				{
					byte[] png_bytes = UnityHelper.load_file(m_local_texture_path);
					if (png_bytes != null)
					{
						m_premium_group_select_button_texture = new Texture2D(PuzzleGroupManager.Instance.DefaultPremiumTexture.width, PuzzleGroupManager.Instance.DefaultPremiumTexture.height);
						m_premium_group_select_button_texture.LoadImage(png_bytes);
					}
					else
					{
						try
						{
							string cached_texture_path = SaveStateExporter.get_save_file_directory() + "/" + m_special_group_name.ToLowerInvariant().Replace(" ", "_") + ".png";
							// A retry on resume is scheduled only when the named PNG was written
							// less than two days ago; any file error also schedules one. In both
							// cases the stale path and key are removed.
							if ((DateTime.Now - File.GetLastWriteTime(cached_texture_path)).TotalDays < 2.0)
							{
								SessionManager.OnApplicationResumeEvent += retry_texture_download;
							}
						}
						catch (Exception ex)
						{
							Debug.Log("PuzzleGroup::load_instance_data exception: " + ex.Message);
							SessionManager.OnApplicationResumeEvent += retry_texture_download;
						}
						UnityHelper.delete_file(m_local_texture_path);
						SaveSystem.delete_key("PG_" + m_puzzle_group_identifier + "::texture_path_special");
					}
				}
			}
			// Buying all premium setlists marks every special pack purchased on each load.
			if (IAPOfferUnlockPremiumSetlists.HasPurchased)
			{
				set_special_puzzle_pack_is_purchased(true, GroupUnlockMethod.UnlockSetlistsIAP);
			}
		}
	}

	/// <summary>
	/// Clears every solved bit and the count, reloads the group and lowers the manager's completed
	/// total. The current index is left as it was.
	/// </summary>
	public void reset_group_complete_status()
	{
		m_completed_puzzles = 0;
		for (int i = 0; i < m_puzzles_status.Length; i++)
		{
			m_puzzles_status[i] = false;
		}
		load_puzzle_group();
		PuzzleGroupManager.Instance.decrement_groups_completed_count();
		if (PuzzleGroup.s_puzzle_group_progress_reset != null)
		{
			PuzzleGroup.s_puzzle_group_progress_reset(this);
		}
	}

	/// <summary>
	/// An interstitial pauses the platinum clock until the matching close listener resumes it.
	/// </summary>
	public void on_insterstitial_opened_listener(string provider, string placement)
	{
		m_platinum_timer_stopped = true;
	}

	public void on_interstitial_closed_listener(string provider, string placement)
	{
		m_platinum_timer_stopped = false;
	}
}
