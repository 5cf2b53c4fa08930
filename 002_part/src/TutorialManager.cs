/*
 * Runs sequences of tutorial tips grouped by category and records finished categories in a bit
 * array saved under one key. Instance creates the manager from a prefab on first access. Its init
 * loads completion state, activates anchored tips, initialises each tip and starts the FTUE set if
 * unfinished. play_next_tutorial_tip_in_set shows tips one at a time, and each tip's dismiss event
 * calls it again for the next tip. Running past the last tip marks the category complete and
 * saves. The completion bits are static, so need_to_show_tutorial works before any instance
 * exists.
 */
using System;
using System.Collections;
using UnityEngine;


public class TutorialManager : MonoBehaviour 
{
	/// <summary>
	/// Values index the completion bits and SIZE is their count; inserting a value shifts later
	/// indexes, so stored bits would then belong to other categories.
	/// </summary>
	public enum TutorialTipCategories
	{
		None = -1,
		FTUE,
		Platinum,
		PlatinumRecords,
		PlatinumClearPower,
		PlatinumNotUnlocked,
		PlatinumFeaturePopup,
		PurchaseTheme,
		PuzzleMapStarFeature,
		PuzzleMapStarFeatureHelp,
		ClearPuzzle,
		BuyMoreHints,
		NewHintsLayoutPlatinum,
		SIZE
	}

	[Serializable]
	private class TutorialTipSet
	{
		public PopupTutorial[] m_tutorial_tips;
		public TutorialManager.TutorialTipCategories m_category = TutorialManager.TutorialTipCategories.None;
		public GameObject m_tutorial_collider;
		public BoxCollider m_tutorial_collider_center;
		/// <summary>
		/// When set, finishing the set leaves its bit unset, so the set can play again.
		/// </summary>
		public bool m_ignore_completion_status;
		public int m_tutorial_value;
	}

	[SerializeField] private TutorialTipSet[] m_tutorial_tip_sets;

	/// <summary>
	/// Static and loaded lazily, so it is shared by the static checks and every instance.
	/// </summary>
	private static BitArray s_tutorial_tips_completion_status;

	/// <summary>
	/// Index of the tip last shown in the current set; -1 means none, and the pre-increment in
	/// play_next_tutorial_tip_in_set makes the first tip index 0.
	/// </summary>
	private int m_current_tutorial_tip = -1;
	private TutorialManager.TutorialTipCategories m_current_category = TutorialManager.TutorialTipCategories.None;

	private static TutorialManager s_instance = null;
	public static TutorialManager Instance
	{
		get
		{
			if(s_instance == null)
			{
				// s_instance is assigned before init, so Instance reads made during init return
				// this object instead of creating another.
				s_instance = UnityHelper.instantiate_singleton<TutorialManager>(UIPrefabReferences.TutorialTips, string.Empty);
				GameUIManager.Instance.register_display_object(s_instance.gameObject, GameUIManager.PanelScreenTypes.None, true);
				s_instance.init();
			}

			return s_instance;
		}
	}

	private void init()
	{
		load_instance_data();

		this.gameObject.SetActive(true);

		// set all anchored tips to active. They get anchored to other game objects, so they need to be active in order to be properly anchored.
		UIAnchor[] anchors = this.gameObject.GetComponentsInChildren<UIAnchor>(true);
		foreach(var anchor in anchors)
		{
			anchor.gameObject.SetActive(true);
		}
		
		for(int j = 0; j < m_tutorial_tip_sets.Length; j++)
		{
			for(int i = 0; i < m_tutorial_tip_sets[j].m_tutorial_tips.Length; i++)
			{
				m_tutorial_tip_sets[j].m_tutorial_tips[i].init();
				// Tips are tagged with the enum name of their set's category.
				m_tutorial_tip_sets[j].m_tutorial_tips[i].TrackingCategory = m_tutorial_tip_sets[j].m_category.ToString();
			}

			if(m_tutorial_tip_sets[j].m_tutorial_collider != null)
			{
				// Colliders start hidden and are turned on only while their set is playing.
				m_tutorial_tip_sets[j].m_tutorial_collider.SetActive(false);
			}
		}

		if(need_to_show_tutorial(TutorialTipCategories.FTUE))
		{
			play_next_tutorial_tip_in_set(TutorialTipCategories.FTUE);
		}
	}

	public bool is_tutorial_showing()
	{
		for(int j = 0; j < m_tutorial_tip_sets.Length; j++)
		{
			for(int i = 0; i < m_tutorial_tip_sets[j].m_tutorial_tips.Length; i++)
			{
				if(m_tutorial_tip_sets[j].m_tutorial_tips[i].gameObject.activeInHierarchy)
				{
					return true;
				}
			}
		}
		return false;
	}

	public bool dismiss_tutorial()
	{
		for(int i = 0; i < m_tutorial_tip_sets.Length; i++)
		{
			for(int j = 0; j < m_tutorial_tip_sets[i].m_tutorial_tips.Length; j++)
			{
				if(m_tutorial_tip_sets[i].m_tutorial_tips[j].gameObject.activeInHierarchy && m_tutorial_tip_sets[i].m_tutorial_tips[j].CanDismissOnHardwareButton)
				{
					m_tutorial_tip_sets[i].m_tutorial_tips[j].dismiss();
					return true;
				}
			}
		}
		
		return false;
	}

	public void refresh_tutorial()
	{
		for(int i = 0; i < m_tutorial_tip_sets.Length; i++)
		{
			for(int j = 0; j < m_tutorial_tip_sets[i].m_tutorial_tips.Length; j++)
			{
				if(m_tutorial_tip_sets[i].m_tutorial_tips[j].gameObject.activeInHierarchy)
				{
					m_tutorial_tip_sets[i].m_tutorial_tips[j].refresh();
				}
			}
		}
	}

	public void toggle_tutorial_fx(bool toggle_state)
	{
		for(int i = 0; i < m_tutorial_tip_sets.Length; i++)
		{
			for(int j = 0; j < m_tutorial_tip_sets[i].m_tutorial_tips.Length; j++)
			{
				if(m_tutorial_tip_sets[i].m_tutorial_tips[j].gameObject.activeInHierarchy)
				{
					m_tutorial_tip_sets[i].m_tutorial_tips[j].toggle_tutorial_fx_active(toggle_state);
				}
			}
		}
	}
	
	/// <summary>
	/// Wait for previous tooltip to close then recursively call this function to play the next tooltip in the chain
	/// </summary>
	/// <param name="pop_up"></param>
	private void tutorial_pop_up_dismissed(PopupBase pop_up)
	{
		// After a set finishes, m_current_category is None, so a later dismissal of its last tip
		// does nothing.
		play_next_tutorial_tip_in_set(m_current_category);
	}

	/// <summary>
	/// Chain and run next tooltip in the tutorial set
	/// </summary>
	public bool play_next_tutorial_tip_in_set(TutorialManager.TutorialTipCategories category)
	{
		if(category != TutorialManager.TutorialTipCategories.None)
		{
			if(s_tutorial_tips_completion_status[(int)category] == false)
			{
				m_current_category = category;
				TutorialManager.TutorialTipSet tip_set = get_tutorial_tip_set(m_current_category);

				if(tip_set != null)
				{
					// e.g. a set of 3 tips shows indexes 0, 1 and 2; the fourth call raises the
					// index to 3 and takes the completion branch.
					if(++m_current_tutorial_tip < tip_set.m_tutorial_tips.Length)
					{
						if(tip_set.m_tutorial_collider != null && tip_set.m_tutorial_collider.activeInHierarchy == false)
						{
							tip_set.m_tutorial_collider.SetActive(true);
						}
						tip_set.m_tutorial_tips[m_current_tutorial_tip].show();
						// The handler is removed before being added, so a tip shown more than
						// once still fires it only once per dismissal.
						tip_set.m_tutorial_tips[m_current_tutorial_tip].m_popup_dismiss_event -= tutorial_pop_up_dismissed;
						// The handler is dropped before it is added, so a tip shown more than once
						// fires it only once per dismissal.
						tip_set.m_tutorial_tips[m_current_tutorial_tip].m_popup_dismiss_event += tutorial_pop_up_dismissed;
					}
					else
					{
						if(tip_set.m_ignore_completion_status == false)
						{
							s_tutorial_tips_completion_status[(int)m_current_category] = true;
						}
						m_current_category = TutorialManager.TutorialTipCategories.None;

						if(tip_set.m_tutorial_collider != null && tip_set.m_tutorial_collider.activeInHierarchy)
						{
							tip_set.m_tutorial_collider.SetActive(false);
						}

						m_current_tutorial_tip = -1;
						save_instance_data();
						// Completion bits are stored and the whole game state is saved at once.
						SaveSystem.save_game_state();
					}
					
					// True both for showing a tip and for finishing the set.
					return true;
				}
			}
		}

		return false;
	}

	private TutorialTipSet get_tutorial_tip_set(TutorialManager.TutorialTipCategories category)
	{
		for(int i = 0; i < m_tutorial_tip_sets.Length; i++)
		{
			if(m_tutorial_tip_sets[i].m_category == category)
			{
				return m_tutorial_tip_sets[i];
			}
		}
		
		return null;
	}

	/// <summary>
	/// Saves the instance data.
	/// </summary>
	public void save_instance_data()
	{
		// Same key and bit layout that load_instance_data reads back.
		SaveSystem.set_bit_array("Tutorial::CS", s_tutorial_tips_completion_status); 
	}

	/// <summary>
	/// Loads the instance data.
	/// </summary>
	private static void load_instance_data()
	{
		// 12 "bools" to determine which tutorial tips have been seen by the player.
		s_tutorial_tips_completion_status = SaveSystem.get_bit_array("Tutorial::CS", (int)TutorialTipCategories.SIZE, false); 
	}

	/// <summary>
	/// The lazy load lets static callers such as PopupTapjoySale.can_show query before the manager
	/// exists.
	/// </summary>
	public static bool need_to_show_tutorial(TutorialManager.TutorialTipCategories category)
	{
		if(s_tutorial_tips_completion_status == null)
			load_instance_data();

		// not completed then show tutorial
		return (s_tutorial_tips_completion_status[(int)category] == false);
	}
	
	private void start_platinum_timer()
	{
		PuzzleGroupManager.Instance.start_platinum_timer();
	}

	private void stop_platinum_timer()
	{
		PuzzleGroupManager.Instance.stop_platinum_timer();
	}

	private void switch_to_home_selection_screen()
	{
		PuzzleGroupStyleSelector.go_to_first_page();
	}


	private void switch_to_shop_special_screen()
	{
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.SpecialsShopScreen);
	}
}
