/*
 * Select button for a purchasable puzzle pack. It reuses the base group-button setup, then rebinds
 * to the pack group, its availability check and its price. It loads the pack icon, waiting for a
 * download event while the default premium texture is showing. It draws either a normal completion
 * bar or a platinum record count. refresh_ui runs on init, one frame after each enable, and as the
 * purchase popup's callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class UISpecialPuzzleGroupSelectButton : UIPuzzleGroupSelectButton 
{
	#region Variables
	[SerializeField] private UISprite 		m_platinum_progress_bar 			= null;
	[SerializeField] private UILabel 		m_platinum_progress_bar_label 		= null;
	[SerializeField] private GameObject 	m_platinum_progress_bar_parent 		= null;
	
	[SerializeField] private GameObject 	m_purchase_button 					= null;
	[SerializeField] private UILabel		m_purchase_button_label				= null;
	
	[SerializeField] private UITexture 		m_puzzle_group_icon 				= null;
	#endregion
	
	public static Action s_button_pressed_event = null;
	
	#region Init
	public override void init(Action<UIActionButton> button_pressed_event, int group_index)
	{
		// Passing null leaves no click callback. The base setup runs for the regular group at this
		// index before PuzzleGroup is replaced by the pack group below.
		base.init(null, group_index);
		
		PuzzleGroup = PuzzleGroupManager.Instance.get_puzzle_pack_group(group_index);
	
		m_can_click_button = PuzzleGroupManager.Instance.is_group_pack_available;	
		
		IsSpecialPuzzleGroup = true;
		
		if(PuzzleGroup != null)
		{
			refresh_ui();
			
			set_show_download_information_banner(true);
			
			// Re-subscribes for the pack group, removing the handler first so that at most one
			// subscription remains.
			PuzzleGroup.s_started_loading_asset_bundle_event -= puzzle_group_download_started_listener;
			if(!PuzzleGroup.IsIncludedInGamePackage)
			{
				PuzzleGroup.s_started_loading_asset_bundle_event += puzzle_group_download_started_listener;
			}
			
			if(m_purchase_button_label != null)
			{
				m_purchase_button_label.text = PuzzleGroupManager.Instance.PuzzlePackCost.ToString();
			}
			
			if(m_puzzle_group_icon != null)
			{
				m_puzzle_group_icon.mainTexture = PuzzleGroup.PuzzlePackButtonTexture;
				
				// While the icon still shows the default premium texture, the listener swaps in
				// the real texture once it arrives and then unsubscribes itself.
				if(PuzzleGroup.PuzzlePackButtonTexture == PuzzleGroupManager.Instance.DefaultPremiumTexture)
				{
					PuzzleGroup.m_texture_downloaded_event += texture_downloaded_listener;	
				}
			}
		}
	}
	
	void texture_downloaded_listener()
	{
		PuzzleGroup.m_texture_downloaded_event -= texture_downloaded_listener;
		
		m_puzzle_group_icon.mainTexture = PuzzleGroup.PuzzlePackButtonTexture;
	}
	#endregion
	
	#region Control
	public void update_progress(bool platinum_mode, int progress_amount, int progress_total)
	{
		if(platinum_mode)
		{
			update_progress_platinum();
		}
		else
		{
			update_progress_normal(progress_amount, progress_total);
		}
	}
	
	public void update_progress_platinum()
	{
		// A platinum group is treated as fully complete, so the normal bar reads "100%".
		ProgressFillAmount = 1f;
		
		if(m_platinum_progress_bar != null)
		{
			// The platinum parent shows only when there is at least one record, and the normal
			// parent below shows only when there are none.
			m_platinum_progress_bar_parent.SetActive(PuzzleGroup.CurrentPlatinumRecords > 0);
		}
		
		if(m_platinum_progress_bar_label != null)
		{
			m_platinum_progress_bar_label.text = PuzzleGroup.CurrentPlatinumRecords.ToString();
			m_platinum_progress_bar_label.gameObject.SetActive(PuzzleGroup.CurrentPlatinumRecords > 0);
		}
		
		if(m_progress_bar_parent != null)
		{
			m_progress_bar_parent.SetActive(PuzzleGroup.CurrentPlatinumRecords <= 0);
		}
	}
	
	public void update_progress_normal(int progress_amount, int progress_total)
	{
		// For example, 3 of 12 puzzles gives 0.25, shown as "25%". A total of 0 produces NaN or
		// Infinity from the float division instead of throwing an exception.
		ProgressFillAmount = (float)progress_amount / (float)progress_total;
	}
	#endregion
	
	#region Button Logic
	void buy_premium_group()
	{
		var popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PurchaseSpecialPuzzlePack) as PopupPurchaseSpecialPuzzlePack;
		
		if(popup != null)
		{
			// refresh_ui is passed as the popup's callback so the button can redraw after a
			// purchase.
			popup.show(PuzzleGroup, MonoBehaviourSingleton<PlayerResourceManager>.Instance.CurrentCurrency, refresh_ui);
		}
	}
	
	public void OnClick()
	{
		GameUIManager.MainScreen.puzzle_group_button_clicked(this);
		
		if(s_button_pressed_event != null)
		{
		    s_button_pressed_event();
		}
	}
	#endregion
	
	#region Refresh
	public void refresh_ui()
	{
		if(PuzzleGroup.IsPlatinumMode)
		{
			m_progress_bar_parent.SetActive(false);
			m_platinum_progress_bar_label.text = PuzzleGroup.CurrentPlatinumRecords.ToString();
			// The platinum bar appears only after the pack has been bought.
			m_platinum_progress_bar_parent.gameObject.SetActive(PuzzleGroup.SpecialPackIsPurchased);
		}
		else
		{
			UnityHelper.set_active_and_tag(m_platinum_progress_bar_parent.gameObject, false, "Untagged", "Keep Off");
			UnityHelper.set_active_and_tag(m_platinum_progress_bar_label.gameObject, false, "Untagged", "Keep Off");
			
			UnityHelper.set_active_and_tag(m_progress_bar_parent.gameObject, PuzzleGroup.SpecialPackIsPurchased, "Untagged", "Keep Off");
		}
		
		// This runs after the mode branch above, so in platinum mode update_progress_platinum has
		// the final say on the normal bar parent.
		update_progress(PuzzleGroup.IsPlatinumMode, PuzzleGroup.NumberOfPuzzlesCompleted, PuzzleGroup.TotalNumberOfPuzzles);
		
		if(PuzzleGroup != null && m_purchase_button != null)
		{
			UnityHelper.set_active_and_tag(m_purchase_button.gameObject, !PuzzleGroup.SpecialPackIsPurchased, "Untagged", "Keep Off");
		}
	}
	
	void OnEnable()
	{
		// We have to wait a frame after enabling to update the text if we transition modes.
		StartCoroutine(refresh_ui_on_enable());
	}
	
	IEnumerator refresh_ui_on_enable()
	{
		yield return new WaitForEndOfFrame();
		if(PuzzleGroup != null)
		{
			refresh_ui();
		}
	}
	#endregion
}
