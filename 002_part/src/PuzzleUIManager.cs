using System.Collections;
using UnityEngine;

/// <summary>
/// Controls the texture credit popup animation for a puzzle image.
/// </summary>
public class PuzzleUIManager : MonoBehaviour
{
	///<summary>Constants for particular values</summary> 
	private const int ENLARGED_PUZZLE_TEXTURE_DEPTH = 30;

	/// <summary>The reciprocal of how long it takes for the texture to scale</summary>
	private const float INVERSE_TIME_FOR_SCALE = 4f;

	/// <summary>
	/// The value for a default local scale.
	/// </summary>
	private readonly Vector3 SMALL_SCALE = MathHelper.VECTOR3_ONE;

	/// <summary>
	/// The number of power buttons to switch out if resizing is needed
	/// </summary>
	private const int NUMBER_OF_POWER_BUTTONS_TO_SWITCH = 2;
	
	/// <summary>Root display object for all of this UI element</summary>
	[SerializeField] private GameObject m_display_root;
	
	/// <summary>Array of puzzle textures</summary>
	[SerializeField] private UITexture[] m_texture_array = new UITexture[Puzzle.NUM_PICTURES_PER_PUZZLE];

	/// <summary>Array of game object pivots, which are the buttons that the user will interact with</summary>
	[SerializeField] private UIActionButton[] m_texture_pivots = new UIActionButton[Puzzle.NUM_PICTURES_PER_PUZZLE];
	
	/// <summary>The texture scale when the texture is "popped open"</summary>
	[SerializeField] private Vector3 m_large_texture_scale = new Vector3(2.1f, 2.1f, 1.0f);

	/// <summary>A mask, which is used to place an outline border around every puzzle</summary>
	[SerializeField] private Texture2D m_puzzle_texture_mask = null;

	/// <summary>
	/// A widget that will be switched in and out for set progression in platinum mode
	/// this will hold the platinum stars and will grow stars corresponding to boards complete
	/// </summary>
	[SerializeField] private UIStarDisplay m_platinum_star_progression_display = null;

	/// <summary>
	/// A widget that will be switched in and out for set progression in platinum mode
	/// this will display a progress bar and the timer representation of the player's
	/// best time completing a platinum puzzle group
	/// </summary>
	[SerializeField] private UIPlatinumRecordProgress m_platinum_record_progress_bar = null;

	/// <summary>A game object that holds labels.</summary>
	[SerializeField] private ForceDeactivate m_label_background = null;

	/// <summary>Label that will hold the copyright info.</summary>
	[SerializeField] private UILabel m_copyright_label = null;

	/// <summary>Callback to pass the data containing the particular platinum buy button pressed</summary>
	public static event System.Action<int> s_platinum_buy_button_pressed;
	
	/// <summary>
	/// Arrays containing power buttons to toggle based on if a promotion is active
	/// </summary>
	[SerializeField]
	private GameObject[] m_power_button_layouts = null;
	
	/// <summary>
	/// Shown while no placed letters are in the solution area; update_button_availability keeps
	/// exactly one of these and the reset buttons visible.
	/// </summary>
	[SerializeField]
	private GameObject[] m_shuffle_buttons = null;

	/// <summary>
	/// Shown only while the solution area holds non-permanent letters, the opposite of the shuffle
	/// buttons.
	/// </summary>
	[SerializeField]
	private GameObject[] m_reset_buttons = null;

	/// <summary>
	/// The hint buttons in this scene.
	/// </summary>
	[SerializeField]
	private GameObject[] m_hint_buttons = null;

	/// <summary>
	/// The widget parent that holds the platinum records
	/// </summary>
	[SerializeField]
	private GameObject m_platinum_records_parent = null;

	/// <summary>
	/// The widget parent that holds the platinum stars
	/// </summary>
	[SerializeField]
	private GameObject m_platinum_stars_parent = null;

	/// <summary>
	/// Credit strings indexed like the textures; after a platinum shuffle they stay aligned because
	/// both arrays are swapped together.
	/// </summary>
	private string[] m_credit_values;

	/// <summary>Default depth that the UITextures are set to. This is set when the game first starts.</summary>
	private int m_default_texture_depth;

	/// <summary>Flag used to mark when the scaling coroutine is active.</summary>
	private bool m_scaling_coroutine_active;

	/// <summary>The UIActionButton that is currently enlarged.</summary>
	private UIActionButton m_current_enlarged_texture_button;
	
	/// <summary>
	/// Set at the start of every puzzle screen, we need to keep track of the "platinum status"
	/// that is set at the very beginning so a platinum puzzle doesn't flip to a normal puzzle mid puzzle if IAP completes
	/// </summary>
	private bool m_platinum_display_mode = false;
	
	/// <summary>
	/// Specifically for AB Testing: this is the y position of that all the power buttons will be offseted to in a platinum puzzle
	/// </summary>
	private int m_power_buttons_promo_offset = 0;
	
	/// <summary>
	/// Stored for other code to read; nothing in this class applies it.
	/// </summary>
	public int PowerButtonsPromoOffset { get { return m_power_buttons_promo_offset; } set { m_power_buttons_promo_offset = value; } }

	/// <summary>
	/// Container to hold whether or not the buy button is enabled.
	/// </summary>
	private bool[] m_display_platinum_buy_button = new bool[3];

	/// <summary>
	/// Cleared at the start of every platinum puzzle in set_texture_data.
	/// </summary>
	private bool[] m_platinum_stars_blinked = new bool[2];

	/// <summary>
	/// Platinum buttons to trigger screen dim and last powerup for free
	/// </summary>
	[SerializeField]
	private UIPlatinumButton[] m_platinum_buy_buttons = new UIPlatinumButton[3];
	
	/// <summary>
	/// Anchor for the timer-based regen button
	/// </summary>
	[SerializeField]
	private GameObject m_regen_button_anchor = null;
	/// <summary>
	/// Prefab for the timer-based regen button
	/// </summary>
	[SerializeField]
	private GameObject m_regen_button_prefab = null;
	
    /// <summary>
    /// Filled in Awake; the getter falls back to the component on the SolutionUIManager object, so
    /// both must share a GameObject if this is read before Awake.
    /// </summary>
    private static PuzzleUIManager s_instance = null;
    public static PuzzleUIManager Instance
    {
		get
		{
			if(null == s_instance)
			{
				s_instance = SolutionUIManager.Instance.gameObject.GetComponent<PuzzleUIManager>();
			}
			return s_instance;
		}
    }

	private void Awake()
	{
		// Later instances replace earlier ones, so the most recently awoken manager wins.
		s_instance = this;
	}

	private void OnDestroy()
	{
		SolutionUIManager.s_current_solution_changed_event -= update_button_availability;
		PuzzleGroupManager.s_puzzle_group_loaded_event -= set_platinum_best_time;
		InternalCrossPromoPopUp.on_cross_promotion_popup_completion -= on_cross_promotion_completed;
		CrossPromo.on_cross_promo_is_available -= on_cross_promo_button_state_change;
		Puzzle.s_platinum_puzzle_image_revealed -= platinum_puzzle_revealed_listener;
	}

	/// <summary>
	/// Called when the scene loads. Setup the listeners and store off the depth.
	/// </summary>
    public void init(Vector3 AB_test_offset)
    {
		// AB test for alternate map screen
		m_display_root.transform.localPosition += AB_test_offset;
		
		// Null slots are skipped so a layout may use fewer than four pivots.
		for(int i = 0; i < this.m_texture_pivots.Length; ++ i)
		{
			if(m_texture_pivots[i])
			{
				m_texture_pivots[i].m_button_clicked_event = texture_clicked_enlarge;
			}
		}

		for(int i = 0; i < m_platinum_buy_buttons.Length; i++)
		{
			if(m_platinum_buy_buttons[i])
			{
				m_platinum_buy_buttons[i].m_button_clicked_event = platinum_button_pressed;
			}
		}

		//disable the label and the background pic.
		this.show_copyright_label(false, string.Empty);

        //store off the depth of every texture. The "deepest" texture will be the one we have selected.
        this.m_default_texture_depth = this.m_texture_array[0].depth;

        // These static subscriptions are never removed here, so calling init twice would fire each
        // handler twice.
        SolutionUIManager.s_current_solution_changed_event += update_button_availability;
		
		PuzzleGroupManager.s_puzzle_group_loaded_event += set_platinum_best_time;
		
		// The regen button only exists in timer regen mode; otherwise the anchor stays empty.
		if(MonoBehaviourSingleton<CoinRegenManager>.Instance.RegenType == CoinRegenManager.RegenTypes.Timer)
		{
			GameObject timer_based_regen_button_game_object = (GameObject)GameObject.Instantiate(m_regen_button_prefab);
			UnityHelper.add_child_to_parent(timer_based_regen_button_game_object, m_regen_button_anchor, false);
		}
		
		InternalCrossPromoPopUp.on_cross_promotion_popup_completion += on_cross_promotion_completed;
    }

	/// <summary>
	/// Enable the buttons, set up the credits popup, set the texture art
	/// </summary>
	public void set_texture_data(Texture[] texture_array,
									string[] string_array,
									int[] platinum_mode_prices)
	{
		// Both A/B values pick which platinum progress widget is shown below.
		bool use_alternate_map_screen = ABVariables.ALTERNATE_MAP_SCREEN.Value;
		bool use_vertical_main_menu = ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value;

		// Only logged; the display loop below stops at the shorter array, and the shuffle assumes
		// both have at least as many entries as m_texture_array.
		if(texture_array.Length != string_array.Length)
		{
			Debug.LogError("PuzzleUIManager::set_texture_data - Texture array and String Array are not the same size");
		}

		//we also will take this opportunity to setup whether this is a platinum board or not
		//this is established at this time as we don't want other as yet to be determined parameters to change this sort of data
		//mid puzzle so, assign it once and keep it constant then
		m_platinum_display_mode = !(platinum_mode_prices == null);
		
		//reset all the blinking for the stars.
		if(m_platinum_display_mode)
		{
			for(int blink_index = 0; blink_index < m_platinum_stars_blinked.Length; blink_index++)
			{
				m_platinum_stars_blinked[blink_index] = false;			
			}

			// This simulates a fisher-yates shuffle
			// We start from the end of the list and work our way back,
			// swapping each object out with another random object
			for(int image_index = m_texture_array.Length - 1; image_index > 0; image_index--)
			{
				// Randomly select an element with an index less than or equal to image_index
				int random_num = Random.Range(0, image_index + 1);

				//swap the texture
				Texture temp_texture = texture_array[image_index];
				// The caller's arrays are shuffled in place, so the order the caller sees changes
				// too.
				texture_array[image_index] = texture_array[random_num];
				texture_array[random_num] = temp_texture;

				//swap the credit
				string temp_credit = string_array[image_index];
				// Credits get the same swap as textures so each image keeps its own credit.
				string_array[image_index] = string_array[random_num];
				string_array[random_num] = temp_credit;
			}
		}

		//set up each of the four images we will display
		for(int image_index = 0; image_index < m_texture_array.Length && image_index < texture_array.Length; image_index++)
		{
			set_texture(texture_array[image_index], image_index);
		}

		if(!m_platinum_display_mode)
		{
			if(m_platinum_star_progression_display != null)
			{
				// The "Keep Off" tag marks widgets that other show/hide code must leave off.
				m_platinum_star_progression_display.tag = "Keep Off";
				NGUITools.SetActive(m_platinum_star_progression_display.gameObject, false);
			}

			if(m_platinum_record_progress_bar != null)
			{
				m_platinum_record_progress_bar.tag = "Keep Off";
				NGUITools.SetActive(m_platinum_record_progress_bar.gameObject, false);
			}
		}
		else
		{
			// Exactly one of stars or records is shown: stars only for the alternate map without
			// the vertical menu, records in every other case.
			UnityHelper.set_active_and_tag(m_platinum_stars_parent, use_alternate_map_screen && !use_vertical_main_menu, "Untagged", "Keep Off");
			UnityHelper.set_active_and_tag(m_platinum_records_parent, !use_alternate_map_screen || use_vertical_main_menu, "Untagged", "Keep Off");

			if(m_platinum_star_progression_display != null)
			{
				m_platinum_star_progression_display.tag = "Untagged";
				m_platinum_star_progression_display.reset_star_display();
			}

			if(m_platinum_record_progress_bar != null)
			{
				m_platinum_record_progress_bar.tag = "Untagged";
			}
		}
		
		// Passes the mode fixed above so power buttons do not follow a purchase made mid-puzzle.
		set_power_buttons_state(m_platinum_display_mode);
		
		if(m_platinum_display_mode)
		{
			// Added on every platinum setup and never removed here, so repeated platinum puzzles
			// stack this listener.
			Puzzle.s_platinum_puzzle_image_revealed += platinum_puzzle_revealed_listener;
			
			// platinum_mode_prices must hold at least as many entries as there are buy buttons, or
			// this throws.
			for(int i = 0 ; i < m_platinum_buy_buttons.Length; ++ i)
			{
				m_platinum_buy_buttons[i].LabelText = platinum_mode_prices[i].ToString();
			}
			
			//enable the platinum button timers
			m_platinum_buy_buttons[0].set_timer_enabled(true);
			// Only the first picture's timer runs at the start; the others start when
			// platinum_puzzle_revealed_listener reveals their image.
			for(int index = 1; index < m_display_platinum_buy_button.Length; ++ index)
			{
				m_platinum_buy_buttons[index].set_timer_enabled(false);
			}
		}
		
		//set the tags on widgets that do change if this is a platinum board or not
		for(int i = 0; i < m_display_platinum_buy_button.Length; i++)
		{
			m_display_platinum_buy_button[i] = !m_platinum_display_mode;
			// Pivot 0 is never hidden; pivots 1..3 pair with buy buttons 0..2, so platinum mode
			// starts with three buy buttons showing in place of images.
			this.set_texture_pivot_active(i + 1, !m_platinum_display_mode);
		}
		
		//set the credit values
		this.m_credit_values = string_array;

		//reset the ui to its defaults
		reset_puzzle_ui();

	}

	private void on_cross_promotion_completed()
	{
		// Removing first keeps a single subscription however many times the cross-promo popup
		// completes.
		CrossPromo.on_cross_promo_is_available -= on_cross_promo_button_state_change;
		CrossPromo.on_cross_promo_is_available += on_cross_promo_button_state_change;
	}
	
	private void on_cross_promo_button_state_change(bool is_cross_promo_ready)
	{
		// Runs once per subscription, then unsubscribes.
		CrossPromo.on_cross_promo_is_available -= on_cross_promo_button_state_change;
		set_power_buttons_state(PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum);
	}

	private void set_power_buttons_state(bool platinum_mode)
	{
		if (!gameObject.activeInHierarchy)
		{
			// Layouts can't be updated while inactive, so this retries at end of frame; Time.time
			// in the key keeps separate retries from colliding.
			CoroutineManager.Instance.start_coroutine(this, Time.time + "::wait_one_frame_before_set_power_buttons_state",
				wait_one_frame_before_set_power_buttons_state(m_platinum_display_mode));
			return;
		}
		
		bool is_cross_promotion_ready = CrossPromo.IsCrossPromotionReady;
		
		for(int i = 0; i < m_power_button_layouts.Length; i++)
		{
			if (m_power_button_layouts[i] != null)
			{
				UIButtonLayoutRequirements layout_requirements = m_power_button_layouts[i].GetComponent<UIButtonLayoutRequirements>();
				if (layout_requirements != null)
				{
					// A layout without UIButtonLayoutRequirements keeps its current tag and
					// activity.
					m_power_button_layouts[i].tag =
						layout_requirements.are_layout_requirements_met(PuzzleGroupManager.PuzzleGroupsCompleted + 1 >= ABVariables.SOCIAL_HINT_LEVEL.Value,
							is_cross_promotion_ready,
							ABVariables.NEW_HINT_FLOW_ENABLED.Value)
							? "Untagged"
							: "Keep Off";

					m_power_button_layouts[i].SetActive(m_power_button_layouts[i].tag == "Untagged");
				}
			}
		}
	}

	private IEnumerator wait_one_frame_before_set_power_buttons_state(bool platinum_mode)
	{
		yield return new WaitForEndOfFrame();
		set_power_buttons_state(platinum_mode);
	}

	private void update_button_availability()
	{
		bool non_perm_letters_in_solution_area = SolutionUIManager.Instance.are_there_non_permanent_letters_in_solution_area();
		for(int i = 0; i < m_shuffle_buttons.Length; i ++)
		{
			m_shuffle_buttons[i].tag = non_perm_letters_in_solution_area ? "Keep Off" : "Untagged";
			m_shuffle_buttons[i].SetActive(m_shuffle_buttons[i].tag == "Untagged");
		}

		for(int i = 0; i < m_reset_buttons.Length; i ++)
		{
			// Reset and shuffle buttons always get opposite tags, so only one kind is visible.
			m_reset_buttons[i].tag = non_perm_letters_in_solution_area ? "Untagged" : "Keep Off";
			m_reset_buttons[i].SetActive(m_reset_buttons[i].tag == "Untagged");
		}
	}
	
	public UIActionButton current_enlarged_texture_button { get { return m_current_enlarged_texture_button; } }
	
	private void platinum_puzzle_revealed_listener(int index)
	{
		// Index 0 is valid here, and set_texture_pivot_active then reads buy button -1 and throws,
		// so revealed indices must start at 1.
		if(ListExtensions.is_index_valid<UIActionButton>(m_texture_pivots, index))
		{
			this.set_texture_pivot_active(index, true);
			// Starts the next picture's timer at the same index, since buy button i is timed while
			// picture i is played.
			if(index < m_platinum_buy_buttons.Length)
			{
				m_platinum_buy_buttons[index].set_timer_enabled(true);
			}
		}
	}
	
	private void platinum_button_pressed(UIActionButton button)
	{
		for(int i = 0; i < m_platinum_buy_buttons.Length; i++)
		{
			if(button == m_platinum_buy_buttons[i])
			{
				// The index sent is the buy button's slot, 0..2, not the pivot index.
				if(null != s_platinum_buy_button_pressed)
				{
					s_platinum_buy_button_pressed(i);
				}
				break;
			}
		}
	}
	
	public void set_platinum_best_time(PuzzleGroup puzzle_group)
	{
		if(puzzle_group != null && puzzle_group.IsPlatinumMode && m_platinum_record_progress_bar != null)
		{
			m_platinum_record_progress_bar.set_platinum_record_best_time(puzzle_group.BestPlatinumTime);
		}
	}

	public void update_platinum_progress_bar(float platinum_time)
	{
		if(m_platinum_record_progress_bar != null)
		{			
			m_platinum_record_progress_bar.update_platinum_record_progress(platinum_time);
		}
	}

	public void update_platinum_button_timer(float time_left_on_picture, float total_time, int current_picture_index)
	{
		// Indices outside the buy buttons, or empty slots, are ignored.
		if(ListExtensions.is_index_valid<UIPlatinumButton>(m_platinum_buy_buttons, current_picture_index) &&
		   m_platinum_buy_buttons[current_picture_index])
		{
			m_platinum_buy_buttons[current_picture_index].set_timer_value(time_left_on_picture, total_time);
		}
	}
	
	private void OnEnable()
	{
		// Restores the pivot/buy-button pairing that the tags may have lost while the screen was
		// inactive.
		if(this.m_platinum_display_mode)
		{
			for(int i = 0; i < m_display_platinum_buy_button.Length; i++)
			{
				this.set_texture_pivot_active(i + 1, !m_display_platinum_buy_button[i]);
			}
		}
	}

	/// <summary>
	/// Disabling stops any running scale coroutine, so the UI is reset and the scaling flag cleared
	/// here to avoid a stuck state.
	/// </summary>
	private void OnDisable()
	{		
		//set the state of the button back to this.
		this.reset_puzzle_ui();
	}

	private void reset_puzzle_ui()
	{		
		for(int i = 0; i < m_texture_pivots.Length; ++ i)
		{
			UIActionButton button = m_texture_pivots[i];
			if(button != null)
			{
				button.m_button_clicked_event = texture_clicked_enlarge;

				button.transform.localScale = SMALL_SCALE;

				// Z is zeroed; the enlarged button's A/B offset is removed just below.
				button.transform.localPosition = MathHelper.comp_mult(m_texture_pivots[i].transform.localPosition, new Vector3(1f, 1f, 0f));
				
				// Remove any position offset. This was added for the AB Test, so need to remove it
				// before sending the pivots back to their original position.
				if(this.m_current_enlarged_texture_button == button)
				{
					Vector3 position_offset = MathHelper.VECTOR3_ZERO;
					
					UIActionButtonWithOffsetPosition enlargeable_button_with_offset = button as UIActionButtonWithOffsetPosition;
					if(enlargeable_button_with_offset != null)
					{
						position_offset = enlargeable_button_with_offset.PositionOffset;
					}
					
					button.transform.localPosition -= position_offset;
				}
			}
		}

		this.show_copyright_label(false, string.Empty);
		// Clears the flag because a coroutine stopped by disabling never reaches its own reset.
		this.m_scaling_coroutine_active = false;
		this.m_current_enlarged_texture_button = null;
	}

	/// <summary>
	/// Enable/Disable the credit text.
	/// </summary>
	/// <param name="show">If true the label/background will be turned on.</param>
	/// <param name="text">The text to set the label to.</param>
	private void show_copyright_label(bool show, string text)
	{
		if (m_copyright_label)
		{
			m_copyright_label.text = text;
		}

		// Keeping the background disabled is done through ForceDeactivate, not SetActive, so other
		// activations don't turn it back on.
		if ((bool)m_label_background)
		{
			m_label_background.stay_disabled = !show;
		}
	}

	/// <summary>
	/// Take the texture that was passed in and set it to the appropriate image on the associated UITexture
	/// </summary>
	/// <param name="texture">The image to be made into a puzzle image.</param>
	/// <param name="index">The puzzle number.</param>
	private void set_texture(Texture texture, int index)
	{
		this.m_texture_array[index].mainTexture = texture;

        // Set a mask. This will allow images that are split into multiple different ones to get
        // the grey outline around their edges.
		if (m_puzzle_texture_mask != null)
		{
			if (this.m_texture_array[index].material == null)
			{
				// A material is created only when one is missing, so a shared material would get
				// the mask for every texture using it.
				this.m_texture_array[index].material = new Material(m_texture_array[index].shader);
			}

			// The mask is read through the "_AlphaTex" slot, so the shader used must have that
			// property.
			this.m_texture_array[index].material.SetTexture("_AlphaTex", this.m_puzzle_texture_mask);
		}

		// Resets depth so an image that was enlarged before the new set is no longer drawn above
		// the others.
		this.m_texture_array[index].depth = this.m_default_texture_depth;
	}

	/// <summary>
	/// Sets the tagging of a given pivot based on its state in platinum mode.
	/// if there is a tim on the pivot a buy button will be present instead
	/// </summary>
	/// <param name="index">An int value _index.</param>
	/// <param name="active">A bool.</param>
	private void set_texture_pivot_tags(int index, bool active)
	{
        m_texture_pivots[index].tag = active ? "Untagged" : "Keep Off";
		// index must be 1 or more; buy button index-1 sits in place of pivot index.
		m_platinum_buy_buttons[index - 1].tag = active ? "Keep Off" : "Untagged";
		m_display_platinum_buy_button[index - 1] = !active;
	}

	/// <summary>
	/// Shows/hides a given pivot when needed for the purposes of platinum mode
	/// toggles both the associated platinum buy button and the packguy
	/// </summary>
	private void set_texture_pivot_active(int index, bool active)
	{
		set_texture_pivot_tags(index,active);

		NGUITools.SetActive(m_texture_pivots[index].gameObject, active);
		if(!active)
		{
			// A hidden pivot shows its buy button, unless that button is tagged "Keep Off".
			UnityHelper.set_active_ignoring_tag(m_platinum_buy_buttons[index - 1].gameObject, "Keep Off");		
		}
		else
		{
			NGUITools.SetActive(m_platinum_buy_buttons[index - 1].gameObject, false);
		}
	}

	/// <summary>
	/// Function to be called when the texture is clicked on, so that it will scale up
	/// </summary>
	/// <param name="button">Button that was pressed in order to enlarge this puzzle piece.</param>
	private void texture_clicked_enlarge(UIActionButton button)
	{
        // Only one image can be enlarged at a time, and taps during an animation are ignored.
        if (!m_scaling_coroutine_active && m_current_enlarged_texture_button == null)
        {
			Vector3 position_offset = MathHelper.VECTOR3_ZERO;
			
			UIActionButtonWithOffsetPosition enlargeable_button_with_offset = button as UIActionButtonWithOffsetPosition;
			if(enlargeable_button_with_offset != null)
			{
				position_offset = enlargeable_button_with_offset.PositionOffset;
			}
			
			// The button's click action becomes shrink, so the next tap on it closes it.
			texture_clicked(button, m_large_texture_scale, button.transform.localPosition + position_offset, texture_clicked_shrink, true);

			this.m_current_enlarged_texture_button = button;
		}
	}

	public void texture_clicked_shrink(UIActionButton button)
	{
		if (!m_scaling_coroutine_active)
		{
			Vector3 position_offset = MathHelper.VECTOR3_ZERO;
			
			UIActionButtonWithOffsetPosition enlargeable_button_with_offset = button as UIActionButtonWithOffsetPosition;
			if(enlargeable_button_with_offset != null)
			{
				position_offset = enlargeable_button_with_offset.PositionOffset;
			}
			
			texture_clicked(button, SMALL_SCALE, button.transform.localPosition - position_offset, texture_clicked_enlarge, false);
			// Cleared at once, so another image can be enlarged as soon as this shrink animation
			// ends.
			this.m_current_enlarged_texture_button = null;
			
			this.show_copyright_label(false, string.Empty);
		}
	}

	/// <summary>
	/// Method used to get the credit value for a given number contained in the popup credit prefab as well as a
	/// a safety check to ensure we don't index out of bounds if this no longer matches
	/// </summary>
	/// <param name="index">The puzzle number we are trying to get the texture string value for.</param>
	/// <returns>The cooresponding string value.</returns>
	private string get_texture_string(int index)
	{
		if(null != m_credit_values)
		{
			return (ListExtensions.is_index_valid(m_credit_values, index)) ? m_credit_values[index] : string.Empty;
		}
		else
		{
			return string.Empty;
		}
	}

	/// <summary>
	/// Function called when the player clicks on the image to make it expand or shrink.
	/// </summary>
	/// <param name="button">Button that was pressed.</param>
	/// <param name="end_scale">The new scale for the image.</param>
	/// <param name="new_action">The new action to be added to the image (shrink it).</param>
	/// <param name="fetch_string">If true the string credits should be found. If false no text will be found.</param>
	private void texture_clicked(UIActionButton button, Vector3 end_scale, Vector3 end_position, System.Action<UIActionButton> new_action, bool fetch_string)
	{
		for (int i = 0; i < this.m_texture_pivots.Length; ++i)
		{
			if (button == this.m_texture_pivots[i])
			{
				button.m_button_clicked_event = new_action;
				
				// fetch_string also drives depth: a non-empty credit raises depth, so an enlarged
				// image with an empty credit stays at normal depth.
				StartCoroutine(this.scale_texture(button, end_scale, end_position, fetch_string ? this.get_texture_string(i) : string.Empty, i));
				SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_OPEN, 0.0f);

				break;
			}
		}
	}

	/// <summary>
	/// Actual animation to scale the texture. Used when being clicked.
	/// </summary>
	/// <param name="end_scale">The scale at the end of the animation.</param>
	/// <param name="string_value_after_coroutine">String that will be placed on the label at the end of the coroutine.</param>
	/// <param name="index">The puzzle number we want to scale.</param>
	/// <returns>IEnumerator so that the function can be used as a coroutine.</returns>
	IEnumerator scale_texture(UIActionButton button, Vector3 end_scale, Vector3 end_position, string string_value_after_coroutine, int index)
	{
		this.m_scaling_coroutine_active = true;

		//set the depth of the selected texture to the enlarged depth.
		//This will ensure this puzzle is drawn in front of the other puzzle.
		if (string_value_after_coroutine.Length > 0)
		{
			// Depth 30 draws the enlarged image above the others, which use the default depth.
			this.m_texture_array[index].depth = ENLARGED_PUZZLE_TEXTURE_DEPTH;
		}

		Vector3 start_scale = button.transform.localScale;
		Vector3 start_position = button.transform.localPosition;
		float t = 0f;
		
		//linearly interpolate to the wanted scale.
		while (t < 1f)
		{
			button.transform.localScale = Vector3.Lerp(start_scale, end_scale, t);
			button.transform.localPosition = Vector3.Lerp(start_position, end_position, t);
			yield return new WaitForEndOfFrame();
			// Advances by 4 × deltaTime, so the animation takes about 0.25 s; the loop ends with t
			// of 1 or more, then snaps to the end values.
			t += (INVERSE_TIME_FOR_SCALE * Time.deltaTime);
		}

		//verify we are at the end.
		button.transform.localScale = end_scale;
		button.transform.localPosition = end_position;

		// A non-empty credit string means this was an enlarge, so the credit is shown; otherwise
		// it was a shrink and depth drops back.
		if (string_value_after_coroutine.Length > 0)
		{
			this.show_copyright_label(true, string_value_after_coroutine);
		}
		else
		{
			this.m_texture_array[index].depth = this.m_default_texture_depth;
		}
		
		this.m_scaling_coroutine_active = false;
	}

    private void post_to_facebook()
    {
        SocialNetworkingManager.Instance.post_to_facebook(true, null);
    }

    private void post_to_twitter()
    {
        SocialNetworkingManager.Instance.post_to_twitter(true, null);
    }

    /// <summary>
    /// Opens the panel for buying hints
    /// </summary>
    public void open_hint_panel()
    {
		PopupHintPanel hint_panel;
		
		if(PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode)
		{
			hint_panel = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumHintPanel) as PopupHintPanel;
		}
		else
		{
			hint_panel = PopupUIManager.Instance.get_popup(PopupBase.PopupType.HintPanel) as PopupHintPanel;
		}

        if (hint_panel != null)
        {
			hint_panel.show();
        }
    }

    public enum PuzzleScreenButtonTypes
    {
        HintButton,
        ResetButton,
    }

    public Vector3 get_button_location(PuzzleScreenButtonTypes button_type)
    {
        switch (button_type)
        {
            case PuzzleScreenButtonTypes.HintButton:
                return this.get_hint_button_location();
			case PuzzleScreenButtonTypes.ResetButton:
				return this.get_reset_button_location();
        }

        // Button types with no case here return the zero vector.
        return MathHelper.VECTOR3_ZERO;
    }

	private Vector3 get_hint_button_location()
	{
		for(int i = 0; i < m_hint_buttons.Length; i++)
		{
			// Returns the first active hint button, or zero if none is active.
			if (this.m_hint_buttons[i] != null && this.m_hint_buttons[i].activeInHierarchy)
			{
				return this.m_hint_buttons[i].transform.position;
			}
		}

		return MathHelper.VECTOR3_ZERO;
	}

	private Vector3 get_reset_button_location()
	{
		for (int i = 0; i < m_reset_buttons.Length; i++)
		{
			if (this.m_reset_buttons[i] != null && this.m_reset_buttons[i].activeInHierarchy)
			{
				return this.m_reset_buttons[i].transform.position;
			}
		}

		return MathHelper.VECTOR3_ZERO;
	}
}
