/*
 * Decides when to show one-off hint popups during puzzle play and remembers which ones have been
 * shown. A lazily created singleton loads a saved bit per hint type and pairs each serialized hint
 * with a condition function and an unsubscribe action. It also listens for puzzle loads, wrong
 * answers and returns to the main menu. Each call to update_manager checks some gates, then tests
 * the conditions of unshown hints in array order and shows at most one. A condition that passes
 * subscribes a dismiss handler to the game event for the hint's desired action, and that handler
 * later tells the hint its action was done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyleBex;

public class HintManager : MonoBehaviour
{
	/// <summary>
	/// Indexed by PopupHint.HintType: slot i must hold the hint whose Type is i, because every
	/// lookup casts the enum to an index and update_manager pairs slot i with status bit i.
	/// </summary>
	[SerializeField] private PopupHint[] m_popup_hints;
	/// <summary>
	/// A hint is considered only after more than this many puzzles have loaded since the last shown
	/// hint; with 3, the fourth load lets update_manager look.
	/// </summary>
	[SerializeField] private int m_num_puzzle_between_showing_hints = 3;

	// save hints status
	private const string HINT_STATUS_SAVE_STRING = "HintManager::m_hint_popup_shown_status";
	/// <summary>
	/// One bit per hint type, loaded in init and written back only by save_instance_data; a set bit
	/// stops update_manager from testing that hint again.
	/// </summary>
	private BitArray m_hint_popup_shown_status = null;
	/// <summary>
	/// Scratch buffer reused by get_int_from_bitarray so the conversion on each update does not
	/// allocate a new array.
	/// </summary>
	private int[] m_int_from_bitarray_storage = new int[1];
	
	// need a quick way to know when all the hints have been shown
	private int m_hints_all_shown_bitmask = 0x0;
	/// <summary>
	/// Once set, update_manager returns early for the rest of this instance's life; it is not
	/// saved, so it is recomputed after the next load.
	/// </summary>
	private bool m_have_hints_all_been_shown = false;

	// singleton
	private static HintManager s_instance = null;
	/// <summary>
	/// Created on first access: the prefab is instantiated, registered with GameUIManager,
	/// initialized and only then activated, so the hints and event hooks exist before the object
	/// runs.
	/// </summary>
	public static HintManager Instance
	{
		get
		{
			if(s_instance == null)
			{
				s_instance = UnityHelper.instantiate_singleton<HintManager>(UIPrefabReferences.HintManager);
				GameUIManager.Instance.register_display_object(s_instance.gameObject, GameUIManager.PanelScreenTypes.None, true);
				s_instance.init();
				s_instance.gameObject.SetActive(true);
			}

			return s_instance;
		}
	}

	/// <summary>
	/// Checked by update_manager so that no hint is evaluated before init has loaded the status and
	/// attached the conditions.
	/// </summary>
	bool m_is_hint_manager_initialized = false;
	/// <summary>
	/// Incremented on each puzzle load and reset to zero by show_hint, which spaces hints apart.
	/// </summary>
	private int m_num_puzzles_shown_without_hint = 0;
	/// <summary>
	/// Cleared on each puzzle load and set on a wrong answer, so the power and hint suggestions
	/// respond only to mistakes on the current puzzle.
	/// </summary>
	private bool m_incorrect_answer_has_been_entered_on_current_puzzle = false;

	private const float SWITCH_GROUP_IDLE_TIME = 20f;
	private const float USE_POWER_IDLE_TIME = 5f;
	private const float USE_POWER_SPECIAL_OFFER_IDLE_TIME = 5f;
	private const float USE_HINTS_SPECIAL_OFFER_IDLE_TIME = 15f;
	private const float USE_HINTS_NUM_PUZZLE_ATTEMPTS = 3f;
	private const int USE_POWER_SPECIAL_OFFER_NUM_PUZZLES = 5;
	private const float ASK_FRIEND_NOT_LOGGED_IN_IDLE_TIME = 5f;
	private const int ASK_FRIEND_NOT_LOGGED_IN_NUM_PUZZLES = 8;
	private const float ASK_FRIEND_IDLE_TIME = 5f;
	private const int ASK_FRIEND_NUM_PUZZLES = 6;
	private const int HINT_REWARD_AMOUNT = 50;

	private void init()
	{
		// Must run first: the all-shown mask below is sized from the loaded status array, and some
		// conditions read it.
		load_instance_data();
		
		for(int i = 0; i < m_popup_hints.Length; ++i)
		{
			// Each hint is given the manager's object before its condition is attached.
			m_popup_hints[i].init(gameObject);
		}
		
		for(int i = 0; i < m_hint_popup_shown_status.Length; ++i)
		{
			// The & 0x1F keeps the shift within 0..31, matching the 32-bit limit enforced in
			// get_int_from_bitarray.
			m_hints_all_shown_bitmask |= (1 << (i & 0x1F));
		}

		// switch group
		m_popup_hints[(int)PopupHint.HintType.SwitchGroup].set_conditions_and_unregister_action(
			switch_group_conditions,
			() =>
			{
				// Each hint gets a condition and an action that removes the dismiss handler its
				// condition subscribes when it passes.
				GameUIManager.s_switch_to_main_menu_event -= dismiss_switch_group;
			});

		// use power
		m_popup_hints[(int)PopupHint.HintType.UsePower].set_conditions_and_unregister_action(
			use_power_conditions,
			() =>
			{
				PowerBase.s_power_used -= dismiss_use_power;
			});

		// use power special offer
		m_popup_hints[(int)PopupHint.HintType.UsePowerSpecialOffer].set_conditions_and_unregister_action(
			use_power_special_offer_conditions,
			() =>
			{
				PowerBase.s_power_used -= dismiss_use_power_special_offer;
			});

		// use hints
		m_popup_hints[(int)PopupHint.HintType.UseHints].set_conditions_and_unregister_action(
			use_hints_conditions,
			() =>
			{
				PowerBase.s_power_used -= dismiss_use_hints;
			});

		// use hints special offer
		m_popup_hints[(int)PopupHint.HintType.UseHintsSpecialOffer].set_conditions_and_unregister_action(
			use_hints_special_offer_conditions,
			() =>
			{
				PowerBase.s_power_used -= dismiss_use_hints_special_offer;
			});

		// ask friend not logged in
		m_popup_hints[(int)PopupHint.HintType.AskFriendNotLoggedIn].set_conditions_and_unregister_action(
			ask_friend_not_logged_in_conditions,
			() =>
			{
				SocialNetworkingManager.s_facebook_button_pressed_event -= dismiss_ask_friend_not_logged_in;
			});

		// ask friend
		m_popup_hints[(int)PopupHint.HintType.AskFriend].set_conditions_and_unregister_action(
			ask_friend_conditions,
			() =>
			{
				SocialNetworkingManager.s_facebook_button_pressed_event -= dismiss_ask_friend;
			});

		// case study visit shop
		m_popup_hints[(int)PopupHint.HintType.VisitShop].set_conditions_and_unregister_action(
			visit_shop_case_study_condition_met,
			() =>
			{
				GameUIManager.s_sub_screen_activated_event -= dismiss_visit_shop;
			});

		// These subscriptions drive the puzzle counter, the wrong-answer flag and closing an open
		// hint on the main menu; the flag is set last so update_manager stays idle until all of
		// this is in place.
		PuzzleGroupManager.s_puzzle_incorrect_event += puzzle_incorrect;
		Puzzle.s_puzzle_loaded_event += new_puzzle_loaded;
		GameUIManager.s_switch_to_main_menu_event += on_switch_to_main_menu;

		m_is_hint_manager_initialized = true;
	}

	/// <summary>
	/// Editor-only check, its calls dropped elsewhere by the Conditional attribute: every child
	/// object must appear in the hint array, and each slot must be non-null and hold the type
	/// matching its index.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void verify_serialize_fields()
	{
        foreach(Transform child in transform)
        {
            bool in_hint_array = false;
            for(int i = 0; i < m_popup_hints.Length && !in_hint_array; ++i)
            {
                if(m_popup_hints[i].gameObject == child.gameObject)
                {
                    in_hint_array = true;
                }
            }
			
            if(!in_hint_array)
            {
                Debug.LogError("child object (" + child.gameObject + ") not hooked up in hint manager.", child.gameObject);
            }
        }
		
		for(int i = 0; i < m_popup_hints.Length; ++i)
		{
			var hint = m_popup_hints[i];
			if(hint != null)
			{
				var hint_type = (PopupHint.HintType)i;
				if(hint.Type != hint_type)
				{
					Debug.LogError("HintManager::m_popup_hints[" + i + "] should be of type " + hint_type.ToString() + "!", this);
				}
			}
			else
			{
				Debug.LogError("HintManager::m_popup_hints[" + i + "] is null!", this);
			}
		}
	}

	/// <summary>
	/// None and SIZE are rejected; any other value indexes the array directly. The hint is moved
	/// under its attach target before it is shown, and the puzzle counter restarts at zero
	/// whichever path called this.
	/// </summary>
	public void show_hint(PopupHint.HintType hint_type)
	{
		if((hint_type != PopupHint.HintType.None) && (hint_type != PopupHint.HintType.SIZE))
		{
			var hint = m_popup_hints[(int)hint_type];
			UnityHelper.add_child_to_parent(hint.gameObject, hint.ObjectToAttachToWhenShowing, true);
			hint.show();

			m_num_puzzles_shown_without_hint = 0;
		}
	}

	/// <summary>
	/// Forwards to the hint so it can react to the player doing what it suggested; the dismiss
	/// handlers at the end of the class call this.
	/// </summary>
	public void dismiss_hint_after_doing_desired_action(PopupHint.HintType hint_type)
	{
		if((hint_type != PopupHint.HintType.None) && (hint_type != PopupHint.HintType.SIZE))
		{
			var hint = m_popup_hints[(int)hint_type];
			hint.desired_action_was_performed();
		}
	}

	/// <summary>
	/// activeInHierarchy is true only when the hint and all of its parents are active.
	/// </summary>
	public bool is_hint_showing()
	{
		for(int i = 0; i < m_popup_hints.Length; ++i)
		{
			if(m_popup_hints[i].gameObject.activeInHierarchy)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Dismisses only the first active hint found and returns true, so a caller that wants every
	/// hint closed must call again.
	/// </summary>
	public bool try_close_misc_hint()
	{
		for(int i = 0; i < m_popup_hints.Length; ++i)
		{
			if(m_popup_hints[i].gameObject.activeInHierarchy)
			{
				m_popup_hints[i].dismiss();
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Works like try_close_misc_hint, but hints whose CanDismissOnHardwareButton is false are
	/// skipped and stay open while the search moves on.
	/// </summary>
	public bool try_close_misc_hint_from_hardware_back()
	{
		for(int i = 0; i < m_popup_hints.Length; ++i)
		{
			if(m_popup_hints[i].gameObject.activeInHierarchy && m_popup_hints[i].CanDismissOnHardwareButton)
			{
				m_popup_hints[i].dismiss();
				return true;
			}
		}
		
		return false;
	}

	// the order of the if statements is order of priority
	public void update_manager()
	{
        // only regular groups will use the hints system
		if(PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum)
		{
			// Platinum groups are checked before everything else, so hint state is not touched
			// while one is played.
			return;
		}

		// if we are at the stage of the game where all hints have been shown, no need to even 
		// look at popup hints, so exit out of this function
		if(m_have_hints_all_been_shown == true || m_is_hint_manager_initialized == false)
		{
			return;
		}

		// we should not show a hint if we haven't show a puzzle recently
		if(m_num_puzzles_shown_without_hint <= m_num_puzzle_between_showing_hints)
		{
			// Uses <=, so with the default of 3 a hint is possible only once the counter reaches
			// 4.
			return;
		}

		// iterate all the hints
		for(int i = 0; i < m_popup_hints.Length; ++i)
		{
			// if the hint has not been shown, then test the conditions
			if(m_hint_popup_shown_status[i] == false)
			{
				// Conditions can have side effects, such as halving the next power cost or
				// granting a hint, and they run only for hints whose bit is still clear.
				if(m_popup_hints[i].are_conditions_met())
				{
					show_hint((PopupHint.HintType)i);

					PopupHint hint = m_popup_hints[i];
					// Hints flagged ShowOncePerSession keep a clear bit, so they are not saved as
					// shown and may be chosen again on later updates when their conditions pass.
					if(hint != null && !hint.ShowOncePerSession)
					{
						m_hint_popup_shown_status.Set(i, true);
					}

					// we only want to show one hint per puzzle, so now break
					break;
				}
			}
		}
		
		// test if all the hints have been shown
		int? shown_status = get_int_from_bitarray(m_hint_popup_shown_status);
		// A null result, which comes from more than 32 bits, leaves the all-shown flag unset.
		if(shown_status != null)
		{
			// XOR against the mask is zero only when every status bit is set: 0xFF ^ 0xFF gives 0,
			// while 0xFB ^ 0xFF gives 0x04 and checking continues.
			int? n = shown_status ^ m_hints_all_shown_bitmask;
			if(n == 0 && n != null)
			{
				m_have_hints_all_been_shown = true;
			}
		}
	}

	/// <summary>
	/// Not called within this class, so shown bits persist only when its owner calls it.
	/// </summary>
	public void save_instance_data()
	{
		SaveSystem.set_bit_array(HINT_STATUS_SAVE_STRING, m_hint_popup_shown_status);
	}

	private void load_instance_data()
	{
		// Requests one bit per hint type, SIZE being the count of types.
		m_hint_popup_shown_status = SaveSystem.get_bit_array(HINT_STATUS_SAVE_STRING, (int)PopupHint.HintType.SIZE);
	}

	private void new_puzzle_loaded(Puzzle puzzle)
	{
		// The only place the counter rises; it gates update_manager.
		m_num_puzzles_shown_without_hint++;
		m_incorrect_answer_has_been_entered_on_current_puzzle = false;
	}
	
	/// <summary>
	/// The parameter is ignored and exists only to match the event's signature.
	/// </summary>
	private void puzzle_incorrect(PuzzleGroup unused = null)
	{
		m_incorrect_answer_has_been_entered_on_current_puzzle = true;
	}

	private void on_switch_to_main_menu()
	{
		// Closes at most one open hint per switch to the menu.
		try_close_misc_hint();
	}

	#region PopupConditions
	private bool enough_coins_for_power_usage()
	{
		// Affordability is judged by the price of the SolveLetter power.
		return PowerManager.Instance.can_purchase_power(PowerBase.PowerType.SolveLetter);
	}

	private bool switch_group_conditions()
	{
		// Marks its own bit and never passes, so this hint is never displayed by update_manager
		// but still counts toward the all-shown mask.
		m_hint_popup_shown_status.Set((int)PopupHint.HintType.SwitchGroup, true);
		return false;
	}

	private bool use_power_conditions()
	{
		// Active only when the new hint flow is off; use_hints_conditions covers the other case.
		if(ABVariables.NEW_HINT_FLOW_ENABLED.Value) return false;
        
		var puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		if(puzzle != null &&
		   puzzle.IdleTime >= USE_POWER_IDLE_TIME &&
           m_incorrect_answer_has_been_entered_on_current_puzzle &&
           enough_coins_for_power_usage())
		{
			// From now on, any power use dismisses this hint through dismiss_use_power.
			PowerBase.s_power_used += dismiss_use_power;
			return true;
		}
		
		return false;
	}

	private bool use_power_special_offer_conditions()
	{
        if(ABVariables.NEW_HINT_FLOW_ENABLED.Value) return false;

		var puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		if(puzzle != null &&
		   puzzle.IdleTime >= USE_POWER_SPECIAL_OFFER_IDLE_TIME &&
		   enough_coins_for_power_usage() &&
           !PowerManager.Instance.UsingFreePowers &&
           PuzzleGroupManager.Instance.NumPuzzlesWithoutUsingPower > USE_POWER_SPECIAL_OFFER_NUM_PUZZLES)
		{
			// The half-price offer is applied as soon as the condition passes, before the hint is
			// shown; the puzzle check needs more than five puzzles without a power, so it opens
			// from the sixth.
			PowerManager.Instance.set_next_power_use_cost_in_half();
			PowerBase.s_power_used += dismiss_use_power_special_offer;
			return true;
		}
		
		return false;
	}

    private bool use_hints_conditions()
    {
        // Counterpart of use_power_conditions for the new flow: the same 5-second idle time and
        // wrong-answer rule, but it needs at least one owned hint instead of enough coins.
        if(!ABVariables.NEW_HINT_FLOW_ENABLED.Value) return false;

        var puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
        if(puzzle != null &&
           puzzle.IdleTime >= USE_POWER_IDLE_TIME &&
           m_incorrect_answer_has_been_entered_on_current_puzzle &&
           PlayerResourceManager.Instance.CurrentHints > 0)
        {
            PowerBase.s_power_used += dismiss_use_hints;
            return true;
        }

        return false;
    }

    private bool use_hints_special_offer_conditions()
    {
        if(!ABVariables.NEW_HINT_FLOW_ENABLED.Value) return false;

        var puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
        if(puzzle != null &&
           puzzle.IdleTime >= USE_HINTS_SPECIAL_OFFER_IDLE_TIME &&
           PuzzleGroupManager.Instance.NumPuzzlesWithoutUsingPower > USE_POWER_SPECIAL_OFFER_NUM_PUZZLES)
        {
            // Both branches grant one hint and halve the next power cost. The first needs 15
            // seconds idle and more than five puzzles without a power; the second fires once the
            // current puzzle has had three or more tries.
            PlayerResourceManager.Instance.gain_hints(1, true, false, PlayerResourceManager.HintGainSource.HintReward);
            PowerManager.Instance.set_next_power_use_cost_in_half();
            PowerBase.s_power_used += dismiss_use_hints_special_offer;
            return true;
        }
        else if(PuzzleGroupManager.Instance.CurrentPuzzleTryAttempts >= USE_HINTS_NUM_PUZZLE_ATTEMPTS)
        {
            PlayerResourceManager.Instance.gain_hints(1, true, false, PlayerResourceManager.HintGainSource.HintReward);
            PowerManager.Instance.set_next_power_use_cost_in_half();
            PowerBase.s_power_used += dismiss_use_hints_special_offer;
            return true;
        }
        
        return false;
    }

	private bool ask_friend_not_logged_in_conditions()
	{
		var puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
        // PuzzleGroupsCompleted + 1 is compared against SOCIAL_HINT_LEVEL, so a level of 3 opens
        // once two groups are done; it also needs more than eight puzzles without logging in.
        if(puzzle != null &&
           puzzle.IdleTime >= ASK_FRIEND_NOT_LOGGED_IN_IDLE_TIME &&
           PuzzleGroupManager.PuzzleGroupsCompleted + 1 >= ABVariables.SOCIAL_HINT_LEVEL.Value &&
           SocialNetworkingManager.NumPuzzlesWithoutLoggingIntoFacebook > ASK_FRIEND_NOT_LOGGED_IN_NUM_PUZZLES)
        {
            // Pressing the Facebook button dismisses this hint.
            SocialNetworkingManager.s_facebook_button_pressed_event += dismiss_ask_friend_not_logged_in;
            return true;
        }
		
		return false;
	}

	private bool ask_friend_conditions()
	{
		var puzzle = PuzzleGroupManager.Instance.CurrentPuzzle;
		// Uses the same level gate as above, but only for players who have logged in before, after
		// more than six puzzles without asking a friend.
		if(puzzle != null &&
           puzzle.IdleTime >= ASK_FRIEND_IDLE_TIME &&
           PuzzleGroupManager.PuzzleGroupsCompleted + 1 >= ABVariables.SOCIAL_HINT_LEVEL.Value &&
           SocialNetworkingManager.HasEverLoggedIntoFacebook &&
           SocialNetworkingManager.NumPuzzlesWithoutAskingAFriend > ASK_FRIEND_NUM_PUZZLES)
        {
            SocialNetworkingManager.s_facebook_button_pressed_event += dismiss_ask_friend;
            return true;
        }
        
        return false;
    }

	private bool visit_shop_case_study_condition_met()
	{
        // Old flow only.
        if(ABVariables.NEW_HINT_FLOW_ENABLED.Value) return false;

		// to be an eligible user, you must have used the hint system and then have managed to miss the option to buy hints
		if(m_hint_popup_shown_status[Convert.ToInt32(PopupHint.HintType.UsePower)] &&
		   PlayerResourceManager.Instance.CurrentCurrency < 100)
		{
			// Opening any sub screen calls dismiss_visit_shop, which acts only on the shop.
			GameUIManager.s_sub_screen_activated_event += dismiss_visit_shop;
			return true;
		}
		
		return false;
	}
	#endregion

	private int? get_int_from_bitarray(BitArray bitarray)
	{
		// The bits fit one int only when there are 32 or fewer; longer arrays log an error and
		// return null.
		if(bitarray.Length > 32)
		{
			Debug.LogError("bitarray length must be 32 bits or less!");
			return null;
		}
		
		// fills the int with the contents of the bitarray
		bitarray.CopyTo(m_int_from_bitarray_storage, 0);
		
		// Bit 0 of the array becomes the lowest bit of the int.
		return m_int_from_bitarray_storage[0];
	}


	/// <summary>
	/// These handlers forward to dismiss_hint_after_doing_desired_action; their optional unused
	/// parameters only match the signatures of the events they are attached to.
	/// </summary>
	private void dismiss_switch_group()
	{
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.SwitchGroup);
	}
	
	private void dismiss_use_power(PowerBase unused = null)
	{
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.UsePower);
	}
	
	private void dismiss_use_power_special_offer(PowerBase unused = null)
	{
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.UsePowerSpecialOffer);
	}

    private void dismiss_use_hints(PowerBase unused = null)
    {
        dismiss_hint_after_doing_desired_action(PopupHint.HintType.UseHints);
    }

    private void dismiss_use_hints_special_offer(PowerBase unused = null)
    {
        dismiss_hint_after_doing_desired_action(PopupHint.HintType.UseHintsSpecialOffer);
    }
	
	private void dismiss_ask_friend_not_logged_in()
	{
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.AskFriendNotLoggedIn);
	}

	private void dismiss_ask_friend()
	{
		dismiss_hint_after_doing_desired_action(PopupHint.HintType.AskFriend);
	}
	
	/// <summary>
	/// Any other sub screen is ignored and the handler stays subscribed; opening the shop pays
	/// HINT_REWARD_AMOUNT (50) currency before the hint is told its action was done.
	/// </summary>
	private void dismiss_visit_shop(GameUIManager.PanelScreenTypes subscreen)
	{
		if(subscreen == GameUIManager.PanelScreenTypes.ShopSubScreen)
		{
			PlayerResourceManager.Instance.gain_currency(HINT_REWARD_AMOUNT, false, false, PlayerResourceManager.CurrencyGainSource.HintReward);
			dismiss_hint_after_doing_desired_action(PopupHint.HintType.VisitShop);
		}
	}
}
