/*
 * Builds and runs the letter-placement UI of a word puzzle screen. A jumbled row of pooled letter
 * buttons sits above a solution area of pooled sockets laid out in centred rows. Sizing waits
 * until three anchors report ready plus a few frames. create_new_display then rebuilds the
 * solution data, sockets and buttons according to its flags. Tap and drag handlers move buttons
 * between grid and sockets, keeping a count of empty sockets. When that count reaches zero, the
 * socket labels are joined into an attempt string and raised through a static event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;

public class SolutionUIManager : MonoBehaviour
{
	/// <summary>
	/// Set by create_solution_area when the solution cannot be laid out; create_new_display then
	/// shows a fixed error word in the jumbled area instead of the puzzle.
	/// </summary>
	private enum CreateDisplayErrorTypes
	{
		None,
		WordIsTooLongForOneLine,
		RequiresMoreThanThreeLines
	}

	/// <summary>
	/// Bit flags combined by callers of create_new_display; each set bit switches on one rebuild
	/// step, and SolveLetterUsed is checked before RemoveLetterUsed.
	/// </summary>
	[Flags]
	public enum CreateDisplayFlags
	{
		None = 0,
		SetPuzzleSolutionData = 1,
		CreateSolutionArea = 2,
		SolveLetterUsed = 4,
		RemoveLetterUsed = 8
	}

	/// <summary>
	/// Upper limit on solution rows; break_into_lines_for_display rejects any layout with more
	/// lines than this.
	/// </summary>
	private const int MAX_SOLUTION_ROWS = 2;

	/// <summary>
	/// Sentinel returned by find_first_empty_spot_in_solution_area when every socket in use holds a
	/// button.
	/// </summary>
	private const int NO_EMPTY_SPOT_IN_SOLUTION_AREA = -1;

	/// <summary>
	/// Sentinel returned by find_index_of_letter_socket_that_button_is_on when the button sits in
	/// none of the sockets in use.
	/// </summary>
	private const int LETTER_BUTTON_NOT_IN_SOCKET = -1;

	/// <summary>
	/// Distance each new solution row is placed below the previous one, in the solution area's
	/// local units.
	/// </summary>
	private const float m_vertical_solution_letter_spacing = 95f;

	/// <summary>
	/// End-of-frame yields taken after the last anchor reports, before sizes are read from the
	/// anchored transforms.
	/// </summary>
	private const int NUM_FRAMES_TO_WAIT_FOR_ANCHOR_INITIALIZATION = 3;

	/// <summary>
	/// Starting size of the special-character button pool;
	/// create_additional_special_letter_buttons_if_needed grows it when a puzzle needs more.
	/// </summary>
	private const int NUM_SPARE_BUTTONS_FOR_SPECIAL_CHARS = 3;

	[SerializeField]
	private UILabel m_coin_counter;

	[SerializeField]
	private UILabel m_puzzle_counter;

	[SerializeField]
	private UIGrid m_scrambled_ui_grid;

	[SerializeField]
	private JumbledLetterArea m_jumbled_letter_area;

	[SerializeField]
	private GameObject m_unused_letter_pool_area;

	[SerializeField]
	private GameObject m_solution_letter_area;

	[SerializeField]
	private GameObject m_free_coins_button_parent;

	[SerializeField]
	private UILetterButton m_letter_button_prefab;

	[SerializeField]
	private UILetterSocket m_letter_socket_prefab;

	[SerializeField]
	private UIAnchor m_bottom_anchor;

	[SerializeField]
	private UIAnchor m_bottom_left_anchor;

	[SerializeField]
	private UIAnchor m_top_right_anchor;

	/// <summary>
	/// Together with m_solution_area_bottom_left, gives the usable solution width as the difference
	/// of their local x positions.
	/// </summary>
	[SerializeField]
	private Transform m_solution_area_top_right;

	[SerializeField]
	private Transform m_solution_area_bottom_left;

	[SerializeField]
	private float m_horizontal_solution_letter_padding;

	[SerializeField]
	private GameObject m_center_power_button_layouts;

	/// <summary>
	/// Collected from m_center_power_button_layouts in init; their idle timers are reset on socket
	/// placement and advanced in Update.
	/// </summary>
	private UIPulsatingObject[] m_power_buttons;

	private float m_solution_area_width;

	private float m_letter_button_width;

	private float m_horizontal_solution_letter_offset;

	private float m_horizontal_space_width;

	private List<UILetterButton> m_letter_button_pool = new List<UILetterButton>(PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL);

	private List<UILetterSocket> m_letter_socket_pool = new List<UILetterSocket>(PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL);

	private float m_puzzle_ui_y_offset_for_center_buttons = 41.25f;

	private float m_solution_letter_area_y_offset_for_center_buttons = -35f;

	/// <summary>
	/// Count of sockets in use that hold no button. It starts at the solution length without
	/// spaces, drops when a socket is filled and rises when one is emptied;
	/// construct_and_send_off_solution_attempt only runs when it is zero or less.
	/// </summary>
	private int m_num_blanks_in_solution_attempt;

	/// <summary>
	/// Stops init from building the button and socket pools a second time.
	/// </summary>
	private bool m_are_button_pools_created;

	/// <summary>
	/// Solution as given, spaces and case kept; construct_and_send_off_solution_attempt uses its
	/// spaces to rebuild word breaks in the attempt.
	/// </summary>
	private string m_solution_original = string.Empty;

	/// <summary>
	/// Upper-cased solution with spaces removed; its length is the number of sockets in use, and
	/// its indices match socket indices.
	/// </summary>
	private string m_solution_no_spaces = string.Empty;

	private string m_solution_attempt = string.Empty;

	private StringBuilder m_solution_attempt_sb = new StringBuilder(PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL);

	/// <summary>
	/// Written only by create_solution_area. If CreateSolutionArea is not among the flags,
	/// create_new_display reads the value left by the previous layout.
	/// </summary>
	private CreateDisplayErrorTypes m_error_creating_solution_area_type;

	private List<UILetterButton> m_special_letter_button_pool = new List<UILetterButton>(NUM_SPARE_BUTTONS_FOR_SPECIAL_CHARS);

	/// <summary>
	/// Counted up by the anchor coroutine and never reset, so frames waited on an earlier run count
	/// toward the limit.
	/// </summary>
	private int m_num_frames_waited_for_anchor_initialization;

	private int m_num_anchors_to_initialize;

	private int m_num_anchors_initialized;

	private bool m_are_all_anchors_initialized;

	/// <summary>
	/// Static so SolutionLetterAreaOffset can be read without an instance; init fills in its y
	/// value and adds it to the solution area's local position.
	/// </summary>
	private static Vector3 m_solution_letter_area_offset_for_center_buttons = Vector3.zero;

	/// <summary>
	/// Public counter of flashing letters; a tap that takes a button out of a socket restores
	/// button states and zeroes it when it is positive.
	/// </summary>
	public static int s_num_letters_flashing = 0;

	private static SolutionUIManager s_instance = null;

	public static event Action s_current_solution_changed_event = null;

	public static event Action<string> s_solution_inputted_event = null;

	public static event Action<UILetterButton, int> s_button_set_into_socket_event = null;

	public static event Action<UILetterButton> s_button_moved_into_jumbled_area_event = null;

	public static event Action s_puzzle_display_created_event = null;

	public static event Action s_all_anchors_initialized_event = null;

	/// <summary>
	/// Lazy singleton: the first access instantiates the puzzle screen prefab, registers it with
	/// GameUIManager as the puzzle screen, and only then runs init, so init runs once per created
	/// instance.
	/// </summary>
	public static SolutionUIManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = UnityHelper.instantiate_singleton<SolutionUIManager>(UIPrefabReferences.PuzzleScreen, string.Empty, 5);
				GameUIManager.Instance.register_display_object(s_instance.gameObject, GameUIManager.PanelScreenTypes.PuzzleScreen, true);
				s_instance.init();
			}
			return s_instance;
		}
	}

	public string SolutionNoSpaces
	{
		get
		{
			return m_solution_no_spaces;
		}
	}

	public bool AreAllAnchorsInitialized
	{
		get
		{
			return m_are_all_anchors_initialized;
		}
	}

	public List<UILetterButton> UILetterButtonPool
	{
		get
		{
			return m_letter_button_pool;
		}
	}

	public List<UILetterSocket> UILetterSocketPool
	{
		get
		{
			return m_letter_socket_pool;
		}
	}

	public static Vector3 SolutionLetterAreaOffset
	{
		get
		{
			return m_solution_letter_area_offset_for_center_buttons;
		}
	}

	public int NumSolutionBlanks
	{
		get
		{
			return m_num_blanks_in_solution_attempt;
		}
	}

	/// <summary>
	/// One-time setup run from Instance. It removes the free coins button on Amazon, prepares power
	/// buttons and the layout offsets, and subscribes to anchor readiness. It builds the button and
	/// socket pools once, wires the jumbled area's drop callback and registers HUD labels. Finally
	/// it starts the puzzle UI and the social and plugin singletons.
	/// </summary>
	private void init()
	{
		if (Platforms.IsAmazon && null != m_free_coins_button_parent)
		{
			UnityEngine.Object.Destroy(m_free_coins_button_parent);
		}
		Vector3 offset = Vector3.zero;
		if (null != m_center_power_button_layouts)
		{
			m_power_buttons = m_center_power_button_layouts.GetComponentsInChildren<UIPulsatingObject>();
		}
		// The puzzle UI offset is passed to PuzzleUIManager.init at the end of this method, while
		// the static solution area offset is applied just below.
		offset.y = m_puzzle_ui_y_offset_for_center_buttons;
		m_solution_letter_area_offset_for_center_buttons.y = m_solution_letter_area_y_offset_for_center_buttons;
		// reset_idle_timer's optional parameters give it the Action<UILetterButton, int> shape, so
		// every placement that raises this event also resets the power buttons' idle timers.
		SolutionUIManager.s_button_set_into_socket_event += reset_idle_timer;
		for (int i = 0; i < m_power_buttons.Length; i++)
		{
			if (null != m_power_buttons[i])
			{
				m_power_buttons[i].set_initial_values();
			}
		}
		// All three anchors must report before set_size_of_ui_elements runs; the expected count is
		// taken from this array.
		UIAnchor[] anchors = new UIAnchor[3] { m_bottom_anchor, m_bottom_left_anchor, m_top_right_anchor };
		m_num_anchors_to_initialize = anchors.Length;
		ensure_anchors_are_initialized(anchors);
		if (!m_are_button_pools_created)
		{
			// One button and one socket per allowed letter, so button i and socket i exist for any
			// index below MAX_LETTERS_ALLOWED_IN_POOL.
			for (int j = 0; j < PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL; j++)
			{
				create_and_add_to_pool(m_letter_button_prefab, m_letter_button_pool);
				create_and_add_to_pool(m_letter_socket_prefab, m_letter_socket_pool);
			}
			for (int k = 0; k < NUM_SPARE_BUTTONS_FOR_SPECIAL_CHARS; k++)
			{
				create_and_add_to_pool(m_letter_button_prefab, m_special_letter_button_pool);
			}
			UILetterButton.init_static_data(m_letter_button_prefab);
			m_are_button_pools_created = true;
		}
		m_jumbled_letter_area.m_letter_button_dropped_on_jumbled_area_event = letter_button_dropped_on_jumbled_area_event;
		m_solution_letter_area.transform.localPosition += SolutionLetterAreaOffset;
		HUDUIManager.Instance.register_hud_element(m_coin_counter, HUDUIManager.HudElements.Currency);
		HUDUIManager.Instance.register_hud_element(m_puzzle_counter, HUDUIManager.HudElements.PuzzleCompletion);
		// The free coins button stays hidden until its unlock level is at most completed groups
		// plus one. For example, with an unlock level of 5 and 3 groups done, 5 > 4 hides it; the
		// listener then waits for later group completions.
		if (null != m_free_coins_button_parent && ABVariables.FREE_COINS_BUTTON_UNLOCK_LEVEL.Value > PuzzleGroupManager.PuzzleGroupsCompleted + 1)
		{
			UnityHelper.set_active_and_tag(m_free_coins_button_parent, false, "Untagged", "Keep Off");
			PuzzleGroupManager.s_puzzle_group_completed_event += on_puzzle_group_completed_listener;
		}
		PuzzleUIManager.Instance.init(offset);
		GCFacebookManager.Instance.initialize(false);
		UnityHelper.instantiate_singleton<GCTwitter>(PluginPrefabReferences.GCTwitter, string.Empty, 5);
		UnityHelper.instantiate_singleton<SongPluginHookups>(PluginPrefabReferences.SongPluginHookups, string.Empty, 5);
	}

	/// <summary>
	/// Derives layout sizes from the anchored corner transforms and the prefab. For example,
	/// corners at x 360 and -360 give width 720. A button width of 80 with padding 10 gives a step
	/// of 90 between letters, and a word gap of 40.
	/// </summary>
	private void set_size_of_ui_elements()
	{
		m_solution_area_width = m_solution_area_top_right.localPosition.x - m_solution_area_bottom_left.localPosition.x;
		m_letter_button_width = m_letter_button_prefab.SolutionLetterWidth;
		m_horizontal_solution_letter_offset = m_letter_button_width + m_horizontal_solution_letter_padding;
		m_horizontal_space_width = m_letter_button_width * 0.5f;
	}

	/// <summary>
	/// Conditional on UNITY_EDITOR, so calls to this check are compiled away in player builds; it
	/// only logs missing or mis-sided references.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	private void verify_serialize_fields()
	{
		if (m_scrambled_ui_grid == null)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::ScrambledUIGrid is null!", this);
		}
		if (m_jumbled_letter_area == null)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::JumbledLetterArea is null!", this);
		}
		if (m_unused_letter_pool_area == null)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::UnusedLetterPoolArea is null!", this);
		}
		if (m_solution_letter_area == null)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::SolutionLetterArea is null!", this);
		}
		if (m_letter_button_prefab == null)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::LetterButton prefab is null!", this);
		}
		if (m_letter_socket_prefab == null)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::LetterSocket prefab is null!", this);
		}
		if (m_bottom_anchor == null)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::BottomAnchor is null!", this);
		}
		else if (m_bottom_anchor.side != UIAnchor.Side.Bottom)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::BottomAnchor has wrong anchor (" + m_bottom_anchor.side.ToString() + ") hooked up!", m_bottom_anchor.gameObject);
		}
		if (m_bottom_left_anchor == null)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::BottomLeftAnchor is null!", this);
		}
		else if (m_bottom_left_anchor.side != UIAnchor.Side.BottomLeft)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::BottomLeftAnchor has wrong anchor (" + m_bottom_left_anchor.side.ToString() + ") hooked up!", m_bottom_left_anchor.gameObject);
		}
		if (m_top_right_anchor == null)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::TopRightAnchor is null!", this);
		}
		else if (m_top_right_anchor.side != UIAnchor.Side.TopRight)
		{
			UnityEngine.Debug.LogError("SolutionUIManager::TopRightAnchor has wrong anchor (" + m_top_right_anchor.side.ToString() + ") hooked up!", m_top_right_anchor.gameObject);
		}
	}

	/// <summary>
	/// An anchor that is already initialised counts at once; the others subscribe and count when
	/// their event fires.
	/// </summary>
	private void ensure_anchors_are_initialized(UIAnchor[] anchors)
	{
		for (int i = 0; i < anchors.Length; i++)
		{
			if (!anchors[i].IsAnchorInitialized)
			{
				anchors[i].on_anchor_initialized_event += anchor_initialized;
			}
			else
			{
				anchor_initialized();
			}
		}
	}

	/// <summary>
	/// The wait-and-size coroutine starts when the count of ready anchors reaches the number
	/// expected.
	/// </summary>
	private void anchor_initialized()
	{
		if (++m_num_anchors_initialized >= m_num_anchors_to_initialize)
		{
			StartCoroutine(wait_a_few_frames_for_proper_anchor_values());
		}
	}

	/// <summary>
	/// Yields while the post-incremented counter is below three. Starting from zero it yields at 0,
	/// 1 and 2, then sizes the UI, sets the ready flag and raises s_all_anchors_initialized_event.
	/// </summary>
	private IEnumerator wait_a_few_frames_for_proper_anchor_values()
	{
		while (m_num_frames_waited_for_anchor_initialization++ < NUM_FRAMES_TO_WAIT_FOR_ANCHOR_INITIALIZATION)
		{
			yield return new WaitForEndOfFrame();
		}
		set_size_of_ui_elements();
		m_are_all_anchors_initialized = true;
		if (null != s_all_anchors_initialized_event)
		{
			s_all_anchors_initialized_event();
		}
	}

	/// <summary>
	/// Instantiates the prefab and casts it to T. A null prefab adds nothing, and a failed cast is
	/// logged and not added. Each new instance is parked under the unused pool area.
	/// </summary>
	private void create_and_add_to_pool<T>(Component prefab, List<T> pool) where T : Component
	{
		if (null != prefab)
		{
			T instance = UnityEngine.Object.Instantiate(prefab) as T;
			if (null != instance)
			{
				UnityHelper.add_child_to_parent(instance.gameObject, m_unused_letter_pool_area, false);
				pool.Add(instance);
			}
			else
			{
				UnityEngine.Debug.LogError("SolutionUIManager::create_and_add_to_pool() failed to instantiate " + prefab.name, this);
			}
		}
	}

	/// <summary>
	/// Only grows the special pool, never shrinks it. For example, with 3 buttons and 5 special
	/// characters needed, 2 are created.
	/// </summary>
	private void create_additional_special_letter_buttons_if_needed(int num_special_chars_needed)
	{
		if (num_special_chars_needed <= m_special_letter_button_pool.Count)
		{
			return;
		}
		int num_to_create = num_special_chars_needed - m_special_letter_button_pool.Count;
		for (int i = 0; i < num_to_create; i++)
		{
			create_and_add_to_pool(m_letter_button_prefab, m_special_letter_button_pool);
		}
	}

	/// <summary>
	/// Rebuilds the puzzle display according to flags. Solution data is set before
	/// reset_solution_attempt, because the reset takes its blank count from the new solution
	/// length. Layout errors show a fixed error word and return early. Otherwise solved and special
	/// letters are seated permanently, an attempt is sent if every socket is filled, and both
	/// change events fire.
	/// </summary>
	public void create_new_display(string orig_solution, string jumbled_solution, List<int> special_char_indices, UILetterSocket socket_used_for_power, CreateDisplayFlags flags)
	{
		if (does_display_flag_combo_contain_flag(flags, CreateDisplayFlags.SetPuzzleSolutionData))
		{
			set_puzzle_solution_data(orig_solution);
		}
		reset_solution_attempt();
		if (does_display_flag_combo_contain_flag(flags, CreateDisplayFlags.CreateSolutionArea))
		{
			// When the solution has more letters than the socket pool holds, an empty string is
			// laid out instead, so no sockets are placed.
			if (m_solution_no_spaces.Length <= PuzzleGroupManager.MAX_LETTERS_ALLOWED_IN_POOL)
			{
				create_solution_area(orig_solution);
			}
			else
			{
				create_solution_area(string.Empty);
			}
		}
		switch (m_error_creating_solution_area_type)
		{
		case CreateDisplayErrorTypes.None:
			// After a solve power, sockets are re-counted because the reset marked all blanks. The
			// socket chosen by the power drops any button it held back to the grid and gains a
			// blank, before assign_permanent_letters_and_special_chars_to_solution_area seats the
			// solved letter.
			if (does_display_flag_combo_contain_flag(flags, CreateDisplayFlags.SolveLetterUsed))
			{
				count_filled_blanks_in_solution_attempt();
				if (null != socket_used_for_power)
				{
					UILetterButton button_in_socket = socket_used_for_power.ButtonInSocket;
					if (null != button_in_socket)
					{
						button_in_socket.snap_back_to_original_grid_position();
						socket_used_for_power.ButtonInSocket = null;
						m_num_blanks_in_solution_attempt++;
					}
				}
				hide_removed_letter_buttons(jumbled_solution);
			}
			else if (does_display_flag_combo_contain_flag(flags, CreateDisplayFlags.RemoveLetterUsed))
			{
				count_filled_blanks_in_solution_attempt();
				for (int i = 0; i < jumbled_solution.Length && i < m_letter_button_pool.Count; i++)
				{
					if (is_letter_removed(jumbled_solution[i]))
					{
						UILetterSocket socket = find_socket_that_button_is_on(m_letter_button_pool[i]);
						if (null != socket)
						{
							socket.ButtonInSocket = null;
							m_num_blanks_in_solution_attempt++;
						}
						m_letter_button_pool[i].hide();
					}
				}
			}
			else
			{
				create_jumbled_area(jumbled_solution);
			}
			break;
		case CreateDisplayErrorTypes.WordIsTooLongForOneLine:
			create_jumbled_area("TOOLONGONELINE");
			return;
		case CreateDisplayErrorTypes.RequiresMoreThanThreeLines:
			create_jumbled_area("OVER3LINES");
			return;
		}
		create_additional_special_letter_buttons_if_needed(special_char_indices.Count);
		assign_permanent_letters_and_special_chars_to_solution_area(jumbled_solution, special_char_indices);
		if (!does_display_flag_combo_contain_flag(flags, CreateDisplayFlags.RemoveLetterUsed))
		{
			construct_and_send_off_solution_attempt();
		}
		if (null != s_current_solution_changed_event)
		{
			s_current_solution_changed_event();
		}
		if (null != s_puzzle_display_created_event)
		{
			s_puzzle_display_created_event();
		}
	}

	/// <summary>
	/// True only when every bit of flag is set in flag_combo, so a check for None always succeeds.
	/// </summary>
	private bool does_display_flag_combo_contain_flag(CreateDisplayFlags flag_combo, CreateDisplayFlags flag)
	{
		return (flag_combo & flag) == flag;
	}

	/// <summary>
	/// Upper-cases the solution and drops spaces; for example "Big Top" becomes "BIGTOP", while
	/// m_solution_original keeps "Big Top".
	/// </summary>
	private void set_puzzle_solution_data(string orig_solution)
	{
		StringBuilder sb = new StringBuilder(orig_solution.Length);
		for (int i = 0; i < orig_solution.Length; i++)
		{
			char c = char.ToUpper(orig_solution[i]);
			if (c != ' ')
			{
				sb.Append(c);
			}
		}
		m_solution_no_spaces = sb.ToString();
		m_solution_original = orig_solution;
	}

	/// <summary>
	/// Every letter of the solution starts as a blank; callers subtract filled sockets afterwards.
	/// </summary>
	private void reset_solution_attempt()
	{
		m_solution_attempt = string.Empty;
		m_num_blanks_in_solution_attempt = m_solution_no_spaces.Length;
	}

	/// <summary>
	/// Jumbled character i goes to pool button i, so the string's indices identify buttons
	/// throughout this class. Pool buttons past the string length are parked as unused.
	/// </summary>
	private void create_jumbled_area(string jumbled_solution)
	{
		for (int i = 0; i < jumbled_solution.Length && i < m_letter_button_pool.Count; i++)
		{
			create_letter_display(m_letter_button_pool[i], jumbled_solution[i], letter_button_clicked_event, letter_button_dropped_on_letter_button_event, letter_button_dropped_somewhere_event);
			m_letter_button_pool[i].set_state(UILetterButton.State.Jumbled);
			UnityHelper.add_child_to_parent(m_letter_button_pool[i].gameObject, m_scrambled_ui_grid.gameObject, false);
		}
		for (int j = jumbled_solution.Length; j < m_letter_button_pool.Count; j++)
		{
			put_into_unused_pool(m_letter_button_pool[j].gameObject);
		}
		// The grid is switched on before Reposition and turned back off if this screen is not
		// active in the hierarchy.
		m_scrambled_ui_grid.gameObject.SetActive(true);
		m_scrambled_ui_grid.Reposition();
		if (!base.gameObject.activeInHierarchy)
		{
			m_scrambled_ui_grid.gameObject.SetActive(false);
		}
		// Runs after Reposition, so the position each button passes to init is its laid-out grid
		// position.
		initialize_letter_buttons();
		hide_removed_letter_buttons(jumbled_solution);
	}

	private void initialize_letter_buttons()
	{
		for (int i = 0; i < m_letter_button_pool.Count; i++)
		{
			m_letter_button_pool[i].init(m_letter_button_pool[i].transform.position, UILetterButton.State.Jumbled);
		}
	}

	private void hide_removed_letter_buttons(string jumbled_solution)
	{
		for (int i = 0; i < jumbled_solution.Length && i < m_letter_button_pool.Count; i++)
		{
			if (is_letter_removed(jumbled_solution[i]))
			{
				m_letter_button_pool[i].hide();
			}
		}
	}

	/// <summary>
	/// Subtracts one blank for each socket holding a non-permanent button. Permanent letters are
	/// left counted as blanks because assign_permanent_letters_and_special_chars_to_solution_area
	/// subtracts them again when it seats them.
	/// </summary>
	private void count_filled_blanks_in_solution_attempt()
	{
		for (int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++)
		{
			UILetterButton button_in_socket = m_letter_socket_pool[i].ButtonInSocket;
			if (null != button_in_socket && !button_in_socket.is_letter_on_button_permanently_solved())
			{
				m_num_blanks_in_solution_attempt--;
			}
		}
		if (null != s_current_solution_changed_event)
		{
			s_current_solution_changed_event();
		}
	}

	/// <summary>
	/// Lays out one socket per non-space character, row by row, using the lines from
	/// break_into_lines_for_display. A null result means the error type was set, and nothing is
	/// placed. Sockets past the solution length are parked as unused.
	/// </summary>
	private void create_solution_area(string orig_solution)
	{
		m_error_creating_solution_area_type = CreateDisplayErrorTypes.None;
		List<string> lines = break_into_lines_for_display(orig_solution);
		if (lines == null)
		{
			return;
		}
		Vector3 position = Vector3.zero;
		int socket_index = 0;
		for (int i = 0; i < lines.Count; i++)
		{
			string line = lines[i];
			int num_letters = 0;
			int num_spaces = 0;
			for (int j = 0; j < line.Length; j++)
			{
				if (line[j] == ' ')
				{
					num_spaces++;
				}
				else
				{
					num_letters++;
				}
			}
			// Centres the row about x = 0. For "HI YOU" with width 80, padding 10 and a 40 space,
			// the total is 80*5 + 10*4 + 40 = 480. The first centre is -240 + 40 = -200, and
			// sockets land at -200, -110, 20, 110 and 200.
			float start_x = (0f - (m_letter_button_width * (float)num_letters + m_horizontal_solution_letter_padding * (float)(num_letters - 1) + m_horizontal_space_width * (float)num_spaces)) * 0.5f + m_letter_button_width * 0.5f;
			position.x = start_x;
			for (int k = 0; k < line.Length && socket_index < m_letter_socket_pool.Count; k++)
			{
				if (line[k] != ' ')
				{
					create_socket_display(m_letter_socket_pool[socket_index], letter_button_dropped_on_socket_event);
					UnityHelper.add_child_to_parent(m_letter_socket_pool[socket_index].gameObject, m_solution_letter_area, false);
					m_letter_socket_pool[socket_index].transform.localPosition = position;
					position.x += m_horizontal_solution_letter_offset;
					socket_index++;
				}
				else
				{
					position.x += m_horizontal_space_width;
				}
			}
			// Each following line starts one row spacing lower; position.x is recomputed for it at
			// the top of the loop.
			position.y -= m_vertical_solution_letter_spacing;
		}
		for (int l = m_solution_no_spaces.Length; l < m_letter_socket_pool.Count; l++)
		{
			put_into_unused_pool(m_letter_socket_pool[l].gameObject);
		}
		TutorialManager.Instance.refresh_tutorial();
	}

	/// <summary>
	/// Greedy word wrap against the area width minus one button. With max 640, "HELLO" (5*80 + 4*10
	/// = 440) fits and takes a 40 space, giving 480. "WORLD" then pushes the width to 920, so the
	/// row is flushed and i-- retries WORLD on a new line. A word wider than the maximum, or more
	/// lines than MAX_SOLUTION_ROWS, sets the error type and returns null.
	/// </summary>
	private List<string> break_into_lines_for_display(string orig_solution)
	{
		float max_line_width = m_solution_area_width - m_letter_button_width;
		string[] words = orig_solution.Split(new char[1] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		List<string> lines = new List<string>();
		StringBuilder row = new StringBuilder();
		float line_width = 0f;
		for (int i = 0; i < words.Length; i++)
		{
			string word = words[i];
			float word_width = m_letter_button_width * (float)word.Length + m_horizontal_solution_letter_padding * (float)(word.Length - 1);
			if (word_width > max_line_width)
			{
				UnityEngine.Debug.LogError(word + " is too long to fit on one line!");
				m_error_creating_solution_area_type = CreateDisplayErrorTypes.WordIsTooLongForOneLine;
				return null;
			}
			line_width += word_width;
			if (line_width <= max_line_width)
			{
				row.Append(word);
				line_width += m_horizontal_space_width;
				// If the space after the word would overflow, the row ends here instead of
				// carrying a trailing space into the next word's width.
				if (line_width <= max_line_width)
				{
					row.Append(' ');
				}
				else
				{
					add_row_to_lines_of_solution_and_reset_width(row, lines, ref line_width);
				}
				continue;
			}
			add_row_to_lines_of_solution_and_reset_width(row, lines, ref line_width);
			i--;
		}
		if (row.Length > 0)
		{
			add_row_to_lines_of_solution_and_reset_width(row, lines, ref line_width);
		}
		if (lines.Count > MAX_SOLUTION_ROWS)
		{
			UnityEngine.Debug.LogError(orig_solution + " requires more than " + MAX_SOLUTION_ROWS + " rows to display!");
			m_error_creating_solution_area_type = CreateDisplayErrorTypes.RequiresMoreThanThreeLines;
			return null;
		}
		return lines;
	}

	/// <summary>
	/// Trims a trailing space, stores the row, then zeroes the running width and clears the builder
	/// for the next line.
	/// </summary>
	private void add_row_to_lines_of_solution_and_reset_width(StringBuilder row, List<string> lines_of_solution, ref float line_width)
	{
		remove_trailing_space_from_stringbuilder(row);
		lines_of_solution.Add(row.ToString());
		line_width = 0f;
		UnityHelper.clear_stringbuilder(row);
	}

	private void remove_trailing_space_from_stringbuilder(StringBuilder sb)
	{
		if (sb.Length > 0 && sb[sb.Length - 1] == ' ')
		{
			sb.Length--;
		}
	}

	/// <summary>
	/// Removed ('*'), already-solved (control character) and special characters get an empty label
	/// and no handlers, so they cannot be tapped or dragged. Other characters show their letter and
	/// receive the three drag and tap callbacks.
	/// </summary>
	private void create_letter_display(UILetterButton letter_button, char label_value, Action<UILetterButton> button_clicked_event, Action<UILetterButton, UILetterButton> button_dropped_on_button_event, Action<UILetterButton> button_dropped_somewhere_event)
	{
		bool is_removed = is_letter_removed(label_value);
		bool is_solved = is_letter_solved(label_value);
		bool is_special = Puzzle.is_char_special(label_value);
		letter_button.gameObject.SetActive(true);
		if (is_removed || is_solved || is_special)
		{
			letter_button.LabelText = string.Empty;
			letter_button.set_all_events_to_null();
		}
		else
		{
			letter_button.LabelText = label_value.ToString();
			letter_button.m_letter_button_clicked_event = button_clicked_event;
			letter_button.m_letter_button_dropped_on_letter_button_event = button_dropped_on_button_event;
			letter_button.m_letter_button_dropped_somewhere_event = button_dropped_somewhere_event;
		}
	}

	/// <summary>
	/// Empties the socket and wires its drop handler; the socket is hidden when this screen is
	/// inactive.
	/// </summary>
	private void create_socket_display(UILetterSocket letter_socket, Action<UILetterButton, UILetterSocket> button_dropped_on_socket_event)
	{
		letter_socket.init();
		letter_socket.ButtonInSocket = null;
		letter_socket.m_letter_button_dropped_on_socket_event = button_dropped_on_socket_event;
		if (!base.gameObject.activeInHierarchy)
		{
			letter_socket.gameObject.SetActive(false);
		}
	}

	private void assign_permanent_letters_and_special_chars_to_solution_area(string jumbled_solution, List<int> special_char_indices)
	{
		for (int i = 0; i < jumbled_solution.Length; i++)
		{
			if (is_letter_solved_and_not_permanently_removed(jumbled_solution[i]))
			{
				int socket_index = jumbled_solution[i];
				char letter = m_solution_no_spaces[socket_index];
				UILetterButton button = m_letter_button_pool[i];
				UILetterSocket current_socket = find_socket_that_button_is_on(button);
				// If the button currently sits in a socket as a normal letter, it is freed first
				// and a blank is added back, since make_a_permanent_solution_letter_button
				// subtracts one.
				if (null != current_socket && !button.is_letter_on_button_permanently_solved())
				{
					current_socket.ButtonInSocket = null;
					m_num_blanks_in_solution_attempt++;
				}
				UILetterSocket dest_socket = m_letter_socket_pool[socket_index];
				make_a_permanent_solution_letter_button(button, dest_socket, letter, UILetterButton.State.Solved);
			}
		}
		for (int j = 0; j < special_char_indices.Count && j < m_special_letter_button_pool.Count; j++)
		{
			// The '&' label is a placeholder; the loop below overwrites it with the real character
			// when the button is made permanent.
			create_letter_display(m_special_letter_button_pool[j], '&', null, null, null);
			m_special_letter_button_pool[j].set_state(UILetterButton.State.Special);
			UnityHelper.add_child_to_parent(m_special_letter_button_pool[j].gameObject, m_solution_letter_area.gameObject, false);
			m_special_letter_button_pool[j].init(Vector3.zero, UILetterButton.State.Hidden);
		}
		for (int k = special_char_indices.Count; k < m_special_letter_button_pool.Count; k++)
		{
			put_into_unused_pool(m_special_letter_button_pool[k].gameObject);
		}
		for (int l = 0; l < special_char_indices.Count; l++)
		{
			int index = special_char_indices[l];
			char special_letter = m_solution_no_spaces[index];
			UILetterButton special_button = m_special_letter_button_pool[l];
			UILetterSocket special_socket = m_letter_socket_pool[index];
			make_a_permanent_solution_letter_button(special_button, special_socket, special_letter, UILetterButton.State.Special);
		}
	}

	/// <summary>
	/// Shows the letter, seats the button without sound or placement event, strips its handlers and
	/// counts the socket as filled. The decrement is skipped when either the button or the socket
	/// is null.
	/// </summary>
	private void make_a_permanent_solution_letter_button(UILetterButton button, UILetterSocket socket, char label_value, UILetterButton.State state)
	{
		if (null != button && null != socket)
		{
			button.LabelText = label_value.ToString();
			set_button_into_socket(button, socket, state, false);
			button.set_all_events_to_null();
			m_num_blanks_in_solution_attempt--;
		}
		if (null != s_current_solution_changed_event)
		{
			s_current_solution_changed_event();
		}
	}

	/// <summary>
	/// '*' in the jumbled string marks a letter removed by a power.
	/// </summary>
	private bool is_letter_removed(char letter)
	{
		return letter == '*';
	}

	/// <summary>
	/// Characters 0 to 31 mark solved letters; their code doubles as a socket index.
	/// </summary>
	private bool is_letter_solved(char letter)
	{
		return letter >= '\0' && letter < ' ';
	}

	private bool is_letter_solved_and_not_permanently_removed(char letter)
	{
		return is_letter_solved(letter) && !is_letter_removed(letter);
	}

	/// <summary>
	/// String form checks only the first character; null or empty returns false.
	/// </summary>
	private bool is_letter_solved_and_not_permanently_removed(string label_text)
	{
		if (!string.IsNullOrEmpty(label_text))
		{
			return is_letter_solved_and_not_permanently_removed(label_text[0]);
		}
		return false;
	}

	private void put_into_unused_pool(GameObject letter_button)
	{
		letter_button.SetActive(false);
		UnityHelper.add_child_to_parent(letter_button, m_unused_letter_pool_area, false);
	}

	/// <summary>
	/// Seats the button in a socket and repositions it, but leaves the blank count and events to
	/// the caller.
	/// </summary>
	private void set_button_into_socket(UILetterButton button, UILetterSocket socket, UILetterButton.State state, bool play_sound)
	{
		socket.ButtonInSocket = button;
		button.transform.position = socket.PositionOnTopOfSocket;
		button.show_as_solution_letter(state);
		if (play_sound)
		{
			SoundManager.play_sound_static(SoundItem.SoundEnum.LETTER_SELECT, 0f);
		}
	}

	/// <summary>
	/// The socket index is looked up after seating, so listeners receive the socket the button now
	/// occupies.
	/// </summary>
	private void set_button_into_socket_and_fire_event(UILetterButton button, UILetterSocket socket, UILetterButton.State state, bool play_sound)
	{
		set_button_into_socket(button, socket, state, play_sound);
		if (null != SolutionUIManager.s_button_set_into_socket_event)
		{
			SolutionUIManager.s_button_set_into_socket_event(button, find_index_of_letter_socket_that_button_is_on(button));
		}
	}

	private void drop_button_in_jumbled_area(UILetterButton button, bool play_sound)
	{
		button.snap_back_to_original_grid_position();
		if (null != SolutionUIManager.s_button_moved_into_jumbled_area_event)
		{
			SolutionUIManager.s_button_moved_into_jumbled_area_event(button);
		}
		if (play_sound)
		{
			SoundManager.play_sound_static(SoundItem.SoundEnum.LETTER_DESELECT, 0f);
		}
	}

	private void snap_button_back_to_original_position_and_play_sound(UILetterButton button)
	{
		button.snap_back_to_original_grid_position();
		SoundManager.play_sound_static(SoundItem.SoundEnum.LETTER_DESELECT, 0f);
	}

	/// <summary>
	/// Tapping a grid button moves it into the first empty socket, if there is one, and may
	/// complete the attempt. Tapping a seated button sends it back to the grid and adds a blank. If
	/// letters were flashing, all seated buttons return to their normal states.
	/// </summary>
	private void letter_button_clicked_event(UILetterButton letter_button)
	{
		int socket_index = find_index_of_letter_socket_that_button_is_on(letter_button);
		if (socket_index == LETTER_BUTTON_NOT_IN_SOCKET)
		{
			int empty_index = find_first_empty_spot_in_solution_area();
			if (empty_index != NO_EMPTY_SPOT_IN_SOLUTION_AREA)
			{
				UILetterSocket socket = m_letter_socket_pool[empty_index];
				set_button_into_socket_and_fire_event(letter_button, socket, UILetterButton.State.Solution, true);
				m_num_blanks_in_solution_attempt--;
				construct_and_send_off_solution_attempt();
			}
		}
		else
		{
			m_letter_socket_pool[socket_index].ButtonInSocket = null;
			m_num_blanks_in_solution_attempt++;
			drop_button_in_jumbled_area(letter_button, true);
			if (s_num_letters_flashing > 0)
			{
				update_button_states(false);
				s_num_letters_flashing = 0;
			}
		}
		if (null != s_current_solution_changed_event)
		{
			s_current_solution_changed_event();
		}
	}

	/// <summary>
	/// A button moved from another socket frees that socket and fills this one, so the blank count
	/// only drops for a button that came from the grid.
	/// </summary>
	private void letter_button_dropped_on_socket_event(UILetterButton dropped_button, UILetterSocket socket)
	{
		bool was_in_socket = false;
		UILetterSocket previous_socket = find_socket_that_button_is_on(dropped_button);
		if (null != previous_socket)
		{
			was_in_socket = true;
			previous_socket.ButtonInSocket = null;
		}
		set_button_into_socket_and_fire_event(dropped_button, socket, UILetterButton.State.Solution, true);
		if (!was_in_socket)
		{
			m_num_blanks_in_solution_attempt--;
		}
		construct_and_send_off_solution_attempt();
		if (null != s_current_solution_changed_event)
		{
			s_current_solution_changed_event();
		}
	}

	/// <summary>
	/// Dropped on a seated button: two seated buttons swap sockets. A grid button takes the socket
	/// and the displaced button returns to the grid. In both cases the blank count is unchanged. A
	/// seated button dropped on a grid button returns to the grid and adds a blank; two grid
	/// buttons just snap back.
	/// </summary>
	private void letter_button_dropped_on_letter_button_event(UILetterButton dropped_button, UILetterButton button_dropped_onto)
	{
		UILetterSocket target_socket = find_socket_that_button_is_on(button_dropped_onto);
		UILetterSocket dropped_socket = find_socket_that_button_is_on(dropped_button);
		if (null != target_socket)
		{
			if (null != dropped_socket)
			{
				dropped_button.transform.position = target_socket.PositionOnTopOfSocket;
				button_dropped_onto.transform.position = dropped_socket.PositionOnTopOfSocket;
				dropped_socket.ButtonInSocket = button_dropped_onto;
				target_socket.ButtonInSocket = dropped_button;
				dropped_button.show_as_solution_letter(UILetterButton.State.Solution);
				SoundManager.play_sound_static(SoundItem.SoundEnum.LETTER_SELECT, 0f);
			}
			else
			{
				set_button_into_socket(dropped_button, target_socket, UILetterButton.State.Solution, true);
				button_dropped_onto.snap_back_to_original_grid_position();
			}
			construct_and_send_off_solution_attempt();
		}
		else if (null != dropped_socket)
		{
			dropped_socket.ButtonInSocket = null;
			m_num_blanks_in_solution_attempt++;
			drop_button_in_jumbled_area(dropped_button, true);
		}
		else
		{
			snap_button_back_to_original_position_and_play_sound(dropped_button);
		}
		if (null != s_current_solution_changed_event)
		{
			s_current_solution_changed_event();
		}
	}

	/// <summary>
	/// Wired to JumbledLetterArea in init; a button dragged out of a socket onto the grid frees
	/// that socket and adds a blank.
	/// </summary>
	private void letter_button_dropped_on_jumbled_area_event(UILetterButton dropped_button)
	{
		UILetterSocket socket = find_socket_that_button_is_on(dropped_button);
		if (null != socket)
		{
			socket.ButtonInSocket = null;
			m_num_blanks_in_solution_attempt++;
		}
		drop_button_in_jumbled_area(dropped_button, true);
		if (null != s_current_solution_changed_event)
		{
			s_current_solution_changed_event();
		}
	}

	/// <summary>
	/// A drop that hit no target re-seats a socketed button in its own socket, or snaps a grid
	/// button home; blanks are unchanged.
	/// </summary>
	private void letter_button_dropped_somewhere_event(UILetterButton dropped_button)
	{
		UILetterSocket socket = find_socket_that_button_is_on(dropped_button);
		if (null != socket)
		{
			set_button_into_socket(dropped_button, socket, UILetterButton.State.Solution, true);
		}
		else
		{
			snap_button_back_to_original_position_and_play_sound(dropped_button);
		}
	}

	/// <summary>
	/// Runs only when no blanks remain. It walks the original solution, copying each space and
	/// taking the next socket's label for every other character. For example, "AB C" reads sockets
	/// 0 and 1, adds a space, then reads socket 2. The builder is cleared after the event.
	/// </summary>
	private void construct_and_send_off_solution_attempt()
	{
		if (m_num_blanks_in_solution_attempt > 0)
		{
			return;
		}
		int socket_index = 0;
		for (int i = 0; i < m_solution_original.Length; i++)
		{
			if (m_solution_original[i] == ' ')
			{
				m_solution_attempt_sb.Append(' ');
				continue;
			}
			if (null != m_letter_socket_pool[socket_index].ButtonInSocket)
			{
				m_solution_attempt_sb.Append(m_letter_socket_pool[socket_index].ButtonInSocket.LabelText);
			}
			else
			{
				UnityEngine.Debug.LogError("SolutionUIManager::button_in_socket[" + socket_index + "] is null while constructing solution attempt!", this);
			}
			socket_index++;
		}
		m_solution_attempt = m_solution_attempt_sb.ToString();
		SolutionUIManager.s_solution_inputted_event(m_solution_attempt);
		UnityHelper.clear_stringbuilder(m_solution_attempt_sb);
	}

	/// <summary>
	/// Returns every non-permanent seated button to the grid and restores its blank; permanently
	/// solved letters stay.
	/// </summary>
	public void clear_solution_letters()
	{
		for (int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++)
		{
			UILetterButton button_in_socket = m_letter_socket_pool[i].ButtonInSocket;
			if (null != button_in_socket && !button_in_socket.is_letter_on_button_permanently_solved())
			{
				m_letter_socket_pool[i].ButtonInSocket = null;
				button_in_socket.snap_back_to_original_grid_position();
				m_num_blanks_in_solution_attempt++;
			}
		}
		if (null != s_current_solution_changed_event)
		{
			s_current_solution_changed_event();
		}
	}

	/// <summary>
	/// Like clear_solution_letters, but permanent letters are returned to the grid too.
	/// </summary>
	public void complete_clear_solution_letters()
	{
		for (int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++)
		{
			UILetterButton button_in_socket = m_letter_socket_pool[i].ButtonInSocket;
			if (null != button_in_socket)
			{
				m_letter_socket_pool[i].ButtonInSocket = null;
				button_in_socket.snap_back_to_original_grid_position();
				m_num_blanks_in_solution_attempt++;
			}
		}
		if (null != s_current_solution_changed_event)
		{
			s_current_solution_changed_event();
		}
	}

	/// <summary>
	/// Drops socket references to non-permanent buttons without moving them or changing the blank
	/// count.
	/// </summary>
	private void clear_buttons_from_all_sockets()
	{
		for (int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++)
		{
			UILetterButton button_in_socket = m_letter_socket_pool[i].ButtonInSocket;
			if (null != button_in_socket && !button_in_socket.is_letter_on_button_permanently_solved())
			{
				m_letter_socket_pool[i].ButtonInSocket = null;
			}
		}
	}

	/// <summary>
	/// With true, every seated button is marked Solved. With false, normal letters return to
	/// Solution and permanent ones to Solved.
	/// </summary>
	private void update_button_states(bool set_permanently_solved)
	{
		for (int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++)
		{
			if (set_permanently_solved)
			{
				if (null != m_letter_socket_pool[i].ButtonInSocket)
				{
					m_letter_socket_pool[i].ButtonInSocket.set_state(UILetterButton.State.Solved);
				}
				continue;
			}
			UILetterButton button_in_socket = m_letter_socket_pool[i].ButtonInSocket;
			if (null != button_in_socket)
			{
				if (!button_in_socket.is_letter_on_button_permanently_solved())
				{
					button_in_socket.set_state(UILetterButton.State.Solution);
				}
				else if (Puzzle.is_char_special(button_in_socket.LabelText))
				{
					button_in_socket.set_state(UILetterButton.State.Solved);
				}
				else
				{
					button_in_socket.set_state(UILetterButton.State.Solved);
				}
			}
		}
	}

	public void incorrect_answer_display()
	{
		for (int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++)
		{
			UILetterButton button_in_socket = m_letter_socket_pool[i].ButtonInSocket;
			if (null != button_in_socket)
			{
				button_in_socket.set_state(UILetterButton.State.Incorrect);
			}
		}
	}

	/// <summary>
	/// Checks only the first m_solution_no_spaces.Length sockets, the ones laid out for this
	/// puzzle.
	/// </summary>
	private int find_first_empty_spot_in_solution_area()
	{
		for (int i = 0; i < m_solution_no_spaces.Length; i++)
		{
			if (null == m_letter_socket_pool[i].ButtonInSocket)
			{
				return i;
			}
		}
		return NO_EMPTY_SPOT_IN_SOLUTION_AREA;
	}

	/// <summary>
	/// Matches by reference against the sockets in use; a button seated nowhere gives
	/// LETTER_BUTTON_NOT_IN_SOCKET.
	/// </summary>
	private int find_index_of_letter_socket_that_button_is_on(UILetterButton letter_button)
	{
		for (int i = 0; i < m_solution_no_spaces.Length; i++)
		{
			if (m_letter_socket_pool[i].ButtonInSocket == letter_button)
			{
				return i;
			}
		}
		return LETTER_BUTTON_NOT_IN_SOCKET;
	}

	private UILetterSocket find_socket_that_button_is_on(UILetterButton letter_button)
	{
		int index = find_index_of_letter_socket_that_button_is_on(letter_button);
		if (index != LETTER_BUTTON_NOT_IN_SOCKET)
		{
			return m_letter_socket_pool[index];
		}
		return null;
	}

	/// <summary>
	/// Derived from the blank counter, so permanently placed letters count as letters here.
	/// </summary>
	public bool are_there_letters_in_solution_area()
	{
		return m_num_blanks_in_solution_attempt < m_solution_no_spaces.Length;
	}

	/// <summary>
	/// Unlike are_there_letters_in_solution_area, ignores permanently solved letters.
	/// </summary>
	public bool are_there_non_permanent_letters_in_solution_area()
	{
		for (int i = 0; i < m_solution_no_spaces.Length && i < m_letter_socket_pool.Count; i++)
		{
			UILetterButton button_in_socket = m_letter_socket_pool[i].ButtonInSocket;
			if (null != button_in_socket && !button_in_socket.is_letter_on_button_permanently_solved())
			{
				return true;
			}
		}
		return false;
	}

	public void reset_idle_timer(UILetterButton unused_button = null, int unused_int = 0)
	{
		for (int i = 0; i < m_power_buttons.Length; i++)
		{
			m_power_buttons[i].reset();
		}
	}

	/// <summary>
	/// Power button idle times advance only while no sub-screen is showing and the tutorial check
	/// passes; HintManager is updated every frame when present.
	/// </summary>
	private void Update()
	{
		if (!GameUIManager.Instance.is_a_sub_screen_showing() && TutorialManager.Instance.is_tutorial_showing())
		{
			for (int i = 0; i < m_power_buttons.Length; i++)
			{
				m_power_buttons[i].update_idle_time();
			}
		}
		if (HintManager.Instance != null)
		{
			HintManager.Instance.update_manager();
		}
	}

	private void open_coin_shop()
	{
		ShopScreen.ShopEntrySource = ShopScreen.EntrySource.PuzzleScreen;
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
	}

	private void open_shop_button()
	{
		ShopScreen.ShopEntrySource = ShopScreen.EntrySource.PuzzleScreen;
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
	}

	private void fetch_ads()
	{
		SongAdLogic.on_free_coins_button_click("OfferWallPuzzleScreen");
	}

	/// <summary>
	/// Uses the opposite of init's comparison; once the button is shown, the listener unsubscribes
	/// so it acts only once.
	/// </summary>
	private void on_puzzle_group_completed_listener(PuzzleGroup puzzle_group)
	{
		if (ABVariables.FREE_COINS_BUTTON_UNLOCK_LEVEL.Value <= PuzzleGroupManager.PuzzleGroupsCompleted + 1)
		{
			UnityHelper.set_active_and_tag(m_free_coins_button_parent, true, "Untagged", "Keep Off");
			PuzzleGroupManager.s_puzzle_group_completed_event -= on_puzzle_group_completed_listener;
		}
	}
}
