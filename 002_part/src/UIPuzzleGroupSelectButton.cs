/*
 * Main-menu button for one puzzle group. init binds it to a group index and takes the name,
 * availability check and PuzzleGroup from PuzzleGroupManager. It then sets the completed,
 * platinum, locked and download-arrow banners from the group's state. For groups not included in
 * the game package, it listens for the asset bundle download to start. The start listener
 * subscribes the finish listener, creates a progress display as a child, and hides the arrow and
 * lock visuals. The finish listener then removes or hides that display and restores the lock
 * visuals.
 */
using System;
using UnityEngine;

public class UIPuzzleGroupSelectButton : UIActionButtonWithInt 
{
	#region Variables
	[SerializeField] protected UISprite 		m_progress_bar 				= null;
	[SerializeField] protected UILabel 			m_progress_bar_label 		= null;
	[SerializeField] protected GameObject 		m_progress_bar_parent 		= null;
	[SerializeField] protected UIPulsatingObject m_pulser 					= null;
	[SerializeField] protected GameObject		m_bouncing_arrow_display 	= null;
	[SerializeField] protected GameObject		m_completed_ribbon 			= null;
	[SerializeField] protected GameObject		m_locked_ribbon 			= null;
	[SerializeField] protected UILockedTimer 	m_locked_timer 				= null;
	[SerializeField] protected UILabel 			m_platinum_ribbon_label 	= null;
	[SerializeField] private UIDownloadProgress m_download_progress_prefab 	= null;
	
	/// <summary>
	/// Availability predicate, called with IntValue; when it is null, can_click_button returns
	/// true.
	/// </summary>
	protected Func<int, bool> m_can_click_button = null;
	
	public PuzzleGroup PuzzleGroup {get; protected set;}
	
	public bool IsSpecialPuzzleGroup { get; protected set; }
	
	public UILockedTimer GroupLockedTimer
	{
		get;
		set;
	}
	
	public GameObject GroupLockedRibbon
	{
		get
		{
			return m_locked_ribbon;
		}
		set
		{
			m_locked_ribbon = value;
		}
	}
	
	public GameObject ProgressBarParent {
		get;
		set;
	}
	
	/// <summary>
	/// Setting this also rewrites the label as a whole percentage: 0.456 becomes 45.6 and is
	/// formatted as "46%", while 0.05 gives "05%".
	/// </summary>
	public float ProgressFillAmount
	{
		get
		{
			return (m_progress_bar != null) ? m_progress_bar.fillAmount : 0f;
		}
		set
		{
			if(m_progress_bar != null)
			{
				m_progress_bar.fillAmount = value;
			}
			
			if(m_progress_bar_label != null)
			{
				m_progress_bar_label.text = (value*100f).ToString("00") + "%";
			}
		}
	}
	
	/// <summary>
	/// The parent's tag serves as the on/off flag, so the getter reads the tag rather than the
	/// active state.
	/// </summary>
	public bool ProgressBarActive
	{
		get
		{
			return m_progress_bar_parent.tag == "Untagged";
		}
		set
		{
			if(value)
			{
				m_progress_bar_parent.tag = "Untagged";
				// The bar is only made visible if this button is itself active in the hierarchy;
				// otherwise only the tag records it as on.
				NGUITools.SetActive(m_progress_bar_parent, gameObject.activeInHierarchy);
			}
			else
			{
				m_progress_bar_parent.tag = "Keep Off";
				NGUITools.SetActive(m_progress_bar_parent, false);
			}
		}
	}
	
	/// <summary>
	/// Created on the first download start for this group, and destroyed on a successful download
	/// or on re-init.
	/// </summary>
	UIDownloadProgress m_download_progress_display = null;
	#endregion
	
	#region Events
	public static event Action<string, string> s_puzzle_group_button_pressed;
	#endregion
	
	#region Init
	void Start()
	{
		// Pulse this button from init.
		if(m_pulser != null)
		{
			m_pulser.set_initial_values();
		}
	}
	
	void OnDestroy()
	{
		// Unsubscribes so that later downloads do not call back into a destroyed button.
		PuzzleGroup.s_started_loading_asset_bundle_event -= puzzle_group_download_started_listener;
		PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;
	}
	
	/// <summary>
	/// Can be called again to rebind the button. PuzzleGroup must be assigned before the banner
	/// calls, because all of them read it.
	/// </summary>
	public virtual void init(Action<UIActionButton> button_pressed_event, int group_index)
	{
		m_button_clicked_event = button_pressed_event;
		IntValue = group_index;
		m_can_click_button = PuzzleGroupManager.Instance.is_group_available;
		LabelText = PuzzleGroupManager.Instance.get_puzzle_group_name(group_index);
		
		PuzzleGroup = PuzzleGroupManager.Instance.get_puzzle_group(group_index);
		
		set_show_completed_banner();
		
		// Writes the same m_completed_ribbon as the previous call with a wider condition, so this
		// result is the one that stays.
		set_show_completed_platinum_banner();
		
		set_show_locked_banner();
		
		set_show_download_information_banner(true);
		
		// Removing the handler first keeps a repeated init from subscribing twice; removing a
		// handler that was never added does nothing.
		PuzzleGroup.s_started_loading_asset_bundle_event -= puzzle_group_download_started_listener;
		if(!PuzzleGroup.IsIncludedInGamePackage)
		{
			PuzzleGroup.s_started_loading_asset_bundle_event += puzzle_group_download_started_listener;
		}
		
		// A display left over from an earlier binding is torn down so it no longer follows that
		// group's progress.
		if(m_download_progress_display !=  null)
		{
			PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;
			
			PuzzleGroup.m_update_download_progress_event -= m_download_progress_display.update_progress_amount;
			
			GameObject.Destroy(m_download_progress_display.gameObject);
			
			m_download_progress_display = null;
			
			IsSpecialPuzzleGroup = false;
		}
	}
	#endregion
	
	#region Button Logic
	protected override void OnClick()
	{
		base.OnClick();
		
		// Group selection event.
		if(s_puzzle_group_button_pressed != null)
		{
			s_puzzle_group_button_pressed("GroupSelectButton" + IntValue, "MainMenu");
		}
	}
	#endregion
	
	#region Control
	public void set_pulsating(bool is_enabled)
	{
		if(m_pulser != null)
		{
			m_pulser.enabled = is_enabled;
		}
	}
	
	public bool can_click_button()
	{
		if(m_can_click_button != null)
		{
			return m_can_click_button(IntValue);
		}
		
		return true;
	}
	
	public void set_show_completed_banner()
	{
		UnityHelper.set_active_and_tag(m_completed_ribbon, (PuzzleGroupManager.PuzzleGroupsUntilPlatinum > 0) && PuzzleGroup.IsPuzzleGroupComplete, "Untagged", "Keep Off");
	}
	
	public virtual void set_show_completed_platinum_banner()
	{
		// The ribbon shows when the group has any platinum records, or counts as complete while
		// PuzzleGroupsUntilPlatinum is above 0. With 2 records, the label shows mapping entry 2.
		UnityHelper.set_active_and_tag(m_completed_ribbon, PuzzleGroup.CurrentPlatinumRecords > 0 || ((PuzzleGroupManager.PuzzleGroupsUntilPlatinum > 0) && PuzzleGroup.IsPuzzleGroupComplete), "Untagged", "Keep Off");
		
		if(m_platinum_ribbon_label != null && PuzzleGroup.CurrentPlatinumRecords > 0)
		{
			m_platinum_ribbon_label.text = PuzzleGroup.PLATINUM_RECORDS_TO_STRING_MAPPING[PuzzleGroup.CurrentPlatinumRecords];
		}
	}
	
	public void set_show_locked_banner()
	{
		if(m_locked_timer != null)
		{
			UnityHelper.set_active_and_tag(m_locked_timer.gameObject, PuzzleGroup.IsLockedTimerActive, "Untagged", "Keep Off");
			
			m_locked_timer.LockedPuzzleGroup = PuzzleGroup;
			// The timer is exposed only while it is running, so the download listeners toggle it
			// only in that case.
			GroupLockedTimer = (PuzzleGroup.IsLockedTimerActive ? m_locked_timer : null);
		}
		
		if(m_locked_ribbon != null)
		{
			// The plain locked ribbon and the timer are exclusive: the ribbon shows only for a
			// locked group with no active timer.
			UnityHelper.set_active_and_tag(m_locked_ribbon, PuzzleGroup.IsPuzzleGroupLocked && !PuzzleGroup.IsLockedTimerActive, "Untagged", "Keep Off");
		}
		
		if(m_label != null)
		{
			UnityHelper.set_active_and_tag(m_label.gameObject, !PuzzleGroup.IsLockedTimerActive, "Untagged", "Keep Off");
		}
	}
	
	public void set_show_download_information_banner(bool show)
	{
		// The arrow appears only for groups that need a download, and only when show is true.
		UnityHelper.set_active_and_tag(m_bouncing_arrow_display, (!PuzzleGroup.IsAvailableWithoutDownload && show), "Untagged", "Keep Off");
	}
	#endregion
	
	#region Event Listeners
	protected void puzzle_group_download_started_listener(PuzzleGroup puzzle_group)
	{
		if(puzzle_group == PuzzleGroup)
		{
			// The finish listener is hooked only once a download starts, and it unhooks itself
			// when the download ends.
			PuzzleGroup.s_finished_loading_asset_bundle_event += puzzle_group_download_finished_listener;
			
			if(m_download_progress_display == null)
			{
				// A display that was kept hidden after a failed download is reused instead of
				// being created again.
				var displayer = GameObject.Instantiate(m_download_progress_prefab) as UIDownloadProgress;
				
				UnityHelper.add_child_to_parent(displayer.gameObject, gameObject, true);
				
				m_download_progress_display = displayer;
			}
			
			if(m_download_progress_display != null)
			{
				puzzle_group.m_update_download_progress_event += m_download_progress_display.update_progress_amount;
				
				m_download_progress_display.gameObject.SetActive(true);
			}
			
			set_show_download_information_banner(false);
			
			if(GroupLockedTimer != null)
			{
				GroupLockedTimer.gameObject.SetActive(false);
			}
			
			if(GroupLockedRibbon != null)
			{
				GroupLockedRibbon.SetActive(false);
			}
		}
	}
	
	void puzzle_group_download_finished_listener(PuzzleGroup puzzle_group, bool did_load_succeed)
	{
		if(puzzle_group == PuzzleGroup)
		{
			PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;
			
			// On success, the display is destroyed and the arrow stays off. On failure, the
			// display is only hidden and the arrow comes back.
			if(did_load_succeed)
			{
				if(m_download_progress_display != null)
				{
					puzzle_group.m_update_download_progress_event -= m_download_progress_display.update_progress_amount;
					
					GameObject.Destroy(m_download_progress_display.gameObject);
					
					m_download_progress_display = null;
				}
				
				set_show_download_information_banner(false);
			}
			else
			{
				if(m_download_progress_display != null)
				{
					puzzle_group.m_update_download_progress_event -= m_download_progress_display.update_progress_amount;
					
					m_download_progress_display.gameObject.SetActive(false);
				}
				
				set_show_download_information_banner(true);
			}
			
			if(GroupLockedTimer != null)
			{
				GroupLockedTimer.gameObject.SetActive(true);
			}
			
			if(GroupLockedRibbon != null)
			{
				GroupLockedRibbon.SetActive(true);
			}
			
			// GroupLockedRibbon is the same object as m_locked_ribbon, so this recomputes the
			// state that was just forced on above and decides whether the ribbon stays visible.
			if(m_locked_ribbon != null)
			{
				UnityHelper.set_active_and_tag(m_locked_ribbon, PuzzleGroup.IsPuzzleGroupLocked && !PuzzleGroup.IsLockedTimerActive, "Untagged", "Keep Off");
			}
		}
	}
	#endregion
}
