using UnityEngine;
using System;

/**
 * widget handling a group of songs in the list
 */
public class WidgetScrollableSongGroup : WidgetScrollable
{
	[SerializeField]
	private GameObject m_locked_placard;
	[SerializeField]
	private UILabel m_locked_group_label;
	
	[SerializeField]
	private GameObject m_unlock_button;
	
	[SerializeField]
	private UISprite m_unavailable_lock;
	
	[SerializeField]
	private GameObject m_progress_placard;

	[SerializeField]
	private UILabel m_progress_group_label;

	[SerializeField]
	private UILabel m_progress_puzzle_number;

	[SerializeField]
	private UISprite m_record_fill_sprite; // sprite for the pies behind the platinum (like 0.5 out of preiods of 6)
	[SerializeField]
	private UISprite m_platinum_record_sprite;
	[SerializeField]
	private UISprite m_platinum_record_darkened_sprite;
	[SerializeField]
	private UISprite[] m_platinum_record_counter_sprites;
	[SerializeField]
	private UISprite[] m_platinum_record_darkened_counter_sprites;



	[SerializeField]
	private GameObject m_download_placard;
	
	[SerializeField]
	private UILabel m_download_group_label;

	[SerializeField]
	private GameObject m_download_banner;

	private WidgetScrollableSongGroup.WidgetData m_data;
	

	/**
	 * class that holds the composite state of the widget
	 * and manages it on the back end of the widget, removing
	 * the need for the widget to keep track of the state
	 */
	public class WidgetData : ISortable
	{
		public System.Action<WidgetScrollableSongGroup> m_button_clicked_event;
		public System.Func<int, bool> m_check_locked_status; // for content contained in this widget

		public WidgetData(System.Action<WidgetScrollableSongGroup> button_pressed_event,
			              PuzzleGroup which_group,
						  int array_index,
						  int displayed_index, // is the order of the puzzle groups array in the puzzle puzzle group manager, 
						  bool is_special_pack,
						  int puzzle_manager_index,
						  bool is_buffer=false)
		{
			m_button_clicked_event = button_pressed_event;

			SortWeight = array_index;
			DisplayIndex = displayed_index;
			PuzzleGroup = which_group;
			IsSpecialPack = is_special_pack;
			PuzzleManagerIndex = puzzle_manager_index;
			IsBuffer = is_buffer;
		}


		public string DisplayName
		{
			get;
			private set;
		}

		public string ObjectName
		{
			get;
			private set;
		}

		public int DisplayIndex
		{
			get;
			private set;
		}

		public int SortWeight
		{
			get;
			private set;
		}

		public bool IsSpecialPack
		{
			get;
			private set;
		}

		public int PuzzleManagerIndex
		{
			get;
			private set;
		}
		
		public PuzzleGroup PuzzleGroup
		{
			get;
			protected set;
		}
		
		public bool IsBuffer
		{
			get;
			private set;
		}
	}
	protected Func<int, bool> m_can_click_button;


	/**
	 * simple accessor for the data pointer return the more specific data type
	 */
	public override ISortable Data
	{
		get
		{
			return m_data;
		}
	}

	/**
	 * simple accessor to the Widget data owned by this object
	 */
	public WidgetScrollableSongGroup.WidgetData SongGroupData
	{
		get
		{
			return m_data;
		}
	}


	/**
	 * utility function that tells whether they have unlocked enough puzzle groups
	 * in the past to pay for this particular puzzle group
	 */
	public bool can_click_button()
	{
		if (m_data.IsSpecialPack)
		{
			return (PuzzleGroupManager.Instance.is_group_pack_available(m_data.PuzzleManagerIndex));
		}
		else
		{
			return (PuzzleGroupManager.Instance.is_group_available(m_data.PuzzleManagerIndex));
		}
	}


	/**
	 * This function is called to update the widget, and can also set up the widget
	 */
	public override void populate(object data)
	{
		// The cast yields null for any other type, so a wrong argument hides the row instead of
		// throwing.
		m_data = (data as WidgetScrollableSongGroup.WidgetData);

		// we didn't pass in the correct data.
		if (m_data == null)
		{
			NGUITools.SetActive(this.gameObject, false);
			return;
		}

		refresh();
	}

	public override void refresh()
	{
		// refresh can be reached before populate has run, or after populate rejected its argument.
		if (m_data == null)
		{
			return;
		}

		// this is a buffer object
		if (m_data.IsBuffer)
		{
			// Buffer entries exist only to fill the list, so they show no content and stop here.
			UnityHelper.set_active_and_tag(this.gameObject, false);
			return;
		}
		else
		{
			UnityHelper.set_active_and_tag(this.gameObject, true);
		}

		// DisplayIndex is zero-based, so index 0 is labelled "Group 1".
		string puzzle_group_label_text = "Group " + (m_data.DisplayIndex + 1);

		m_locked_group_label.text = puzzle_group_label_text;
		m_progress_group_label.text = puzzle_group_label_text;
		m_download_group_label.text = puzzle_group_label_text;

		UnityHelper.set_active_and_tag(m_download_banner, false);

		PuzzleGroup puzzle_group = m_data.PuzzleGroup;
		PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;

		if (!puzzle_group.IsAvailableWithoutDownload && !puzzle_group.IsCachedOnDiskOrMemory)
		{
			// This keeps a single listener subscribed while the group is undownloaded; it is
			// removed when this group finishes loading successfully, on refresh, or on destroy.
			PuzzleGroup.s_finished_loading_asset_bundle_event += puzzle_group_download_finished_listener;
			UnityHelper.set_active_and_tag(m_platinum_record_sprite.gameObject, false);
			UnityHelper.set_active_and_tag(m_platinum_record_darkened_sprite.gameObject, false);

			UnityHelper.set_active_and_tag(m_unavailable_lock.gameObject, false);

			foreach (UISprite sprite in m_platinum_record_counter_sprites)
			{
				UnityHelper.set_active_and_tag(sprite.gameObject, false);
			}
			foreach (UISprite sprite in m_platinum_record_darkened_counter_sprites)
			{
				UnityHelper.set_active_and_tag(sprite.gameObject, false);
			}

			UnityHelper.set_active_and_tag(m_locked_placard, false);
			UnityHelper.set_active_and_tag(m_progress_placard, false);
			UnityHelper.set_active_and_tag(m_download_placard, true);
			return;
		}

		// Worked example: 3 of 12 puzzles completed gives a fill of 0.25. A group with zero
		// puzzles gives NaN here.
		m_record_fill_sprite.fillAmount = ((float)puzzle_group.NumberOfPuzzlesCompleted) / puzzle_group.TotalNumberOfPuzzles;

		// set the locked part of the cell to active/unactive
		bool is_group_locked = puzzle_group.IsPuzzleGroupLocked;

		UnityHelper.set_active_and_tag(m_locked_placard, is_group_locked);
		if (is_group_locked)
		{
			// The lock sprite and the unlock button are mutually exclusive, both keyed on
			// CanUnlock.
			UnityHelper.set_active_and_tag(m_unavailable_lock.gameObject, !puzzle_group.CanUnlock); // if we can not unlock then show the lock.
			UnityHelper.set_active_and_tag(m_unlock_button.gameObject, puzzle_group.CanUnlock);
		}

		// display the group if we should show before platinum.
		bool is_showing_platinums = (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0);

		UnityHelper.set_active_and_tag(m_progress_placard, !is_group_locked);

		UnityHelper.set_active_and_tag(m_download_placard, false);
		// The fill pie shows only until the first platinum record; after that the platinum sprites
		// take over.
		UnityHelper.set_active_and_tag(m_record_fill_sprite.gameObject, puzzle_group.CurrentPlatinumRecords == 0);
		// Worked example: with 2 platinum records the darkened record shows, and at 3 or more the
		// full record replaces it.
		UnityHelper.set_active_and_tag(m_platinum_record_darkened_sprite.gameObject, is_showing_platinums && puzzle_group.CurrentPlatinumRecords > 0 && puzzle_group.CurrentPlatinumRecords < PuzzleGroup.MAX_PLATINUM_RECORDS_PER_GROUP);
		UnityHelper.set_active_and_tag(m_platinum_record_sprite.gameObject, is_showing_platinums && puzzle_group.CurrentPlatinumRecords >= PuzzleGroup.MAX_PLATINUM_RECORDS_PER_GROUP);

		// Counter i lights once there are more than i records, so 2 records light counters 0 and
		// 1. The darkened counters below cover the rest, so each slot shows exactly one of the
		// two.
		for (int i = 0; i < m_platinum_record_counter_sprites.Length; ++i)
		{
			UnityHelper.set_active_and_tag(m_platinum_record_counter_sprites[i].gameObject, is_showing_platinums && puzzle_group.CurrentPlatinumRecords > i);
		}
		for (int i = 0; i < m_platinum_record_darkened_counter_sprites.Length; ++i)
		{
			UnityHelper.set_active_and_tag(m_platinum_record_darkened_counter_sprites[i].gameObject, is_showing_platinums && puzzle_group.CurrentPlatinumRecords <= i);
		}

		// update the progress text.
		m_progress_puzzle_number.text = puzzle_group.NumberOfPuzzlesCompleted.ToString() + " / " + puzzle_group.TotalNumberOfPuzzles;
	}

	private void OnDestroy()
	{
		PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;
	}

	private void puzzle_group_download_finished_listener(PuzzleGroup puzzle_group, bool did_load_successfully)
	{
		// Every row shares the static event, so events for other groups and failed loads are
		// ignored and the listener stays subscribed.
		if (did_load_successfully && puzzle_group == m_data.PuzzleGroup)
		{
			PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;
			refresh();
		}
	}


	/**
	 * function for button OnClick()
	 */
	public void on_click()
	{
		// fire the event that this has been clicked.
		// will lock/load characters.
		m_data.m_button_clicked_event(this);
	}
}
