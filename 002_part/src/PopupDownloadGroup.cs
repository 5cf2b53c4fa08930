/*
 * Asks the player whether to download a puzzle group's content and starts the request. show looks
 * up the group, skips groups that are missing, loading or already requested, and picks a
 * confirmation message from the lock state. Yes starts a signed URL request and remembers the
 * group. A shared listener on the asset bundle event forgets each remembered group when its load
 * finishes and reports failures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PopupDownloadGroup : PopupBase
{
	private const string DEFAULT_MESSAGE = "There are new puzzles available for download.";
	private const string DOWNLOAD_SIZE_MESSAGE = "The download is {0} KB.";
	private const string CONFIRM_UNLOCKED = "Would you like to download?";
	private const string CONFIRM_LOCKED = "This group is locked. Would you like to download anyways?";
	private const string CONFIRM_TIMER = "This group is waiting to be unlocked. Would you like to download anyways?";

	[SerializeField] private UIActionButton m_yes_button;
	[SerializeField] private UIActionButton m_no_button;

	[SerializeField] private UILabel m_server_message_label;
	[SerializeField] private UILabel m_download_size_label;
	[SerializeField] private UILabel m_confirmation_label;

	/// <summary>
	/// Set by show and cleared when dismissal ends, so it is valid only while the popup is open.
	/// </summary>
	private PuzzleGroup m_puzzle_group;
	/// <summary>
	/// Groups with a download in flight; used both to block a second prompt and to know when to
	/// drop the event listener.
	/// </summary>
	private List<PuzzleGroup> m_groups_requested = new List<PuzzleGroup>();

	public override void init()
	{
		// Yes starts the download, while No only dismisses.
		m_yes_button.m_button_clicked_event += (x) =>
		{
			start_group_download();
		};
		
		m_no_button.m_button_clicked_event += (x) =>
		{
			dismiss();
		};
	}

	/// <summary>
	/// Editor-only check, its calls dropped elsewhere by the Conditional attribute, that every
	/// serialized button and label is assigned.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void verify_serialize_fields()
	{
		if(m_yes_button == null)
		{
			Debug.LogError("PopupDownloadGroup::m_download_button is null!", this);
		}
		
		if(m_no_button == null)
		{
			Debug.LogError("PopupDownloadGroup::m_no_button is null!", this);
		}
		
		if(m_server_message_label == null)
		{
			Debug.LogError("PopupDownloadGroup::m_server_message_label is null!", this);
		}

		if(m_download_size_label == null)
		{
			Debug.LogError("PopupDownloadGroup::m_download_size_label is null!", this);
		}

		if(m_confirmation_label == null)
		{
			Debug.LogError("PopupDownloadGroup::m_confirmation_label is null!", this);
		}
	}
	
	public void show(int group_index, bool special_group, int size_in_kb, string server_message)
	{
		if(special_group)
		{
			// special_group selects the puzzle pack list instead of the regular groups.
			m_puzzle_group = PuzzleGroupManager.Instance.get_puzzle_pack_group(group_index);
		}
		else
		{
			m_puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(group_index);
		}
		
		if(m_puzzle_group == null || m_puzzle_group.CurrentlyLoadingAssetBundle || m_groups_requested.Contains(m_puzzle_group))
		{
			// Returns without showing, so the caller gets no prompt in these cases.
			return;
		}
		
		m_server_message_label.text = string.IsNullOrEmpty(server_message) ? DEFAULT_MESSAGE : server_message;
		m_download_size_label.text = string.Format(DOWNLOAD_SIZE_MESSAGE, size_in_kb);
		
		// Special packs always get the plain question even when locked; for other groups, an
		// active lock timer selects the waiting message.
		if(m_puzzle_group.IsPuzzleGroupLocked && !m_puzzle_group.IsSpecialPack)
		{
			if(m_puzzle_group.IsLockedTimerActive)
			{
				m_confirmation_label.text = CONFIRM_TIMER;
			}
			else
			{
				m_confirmation_label.text = CONFIRM_LOCKED;
			}
		}
		else
		{
			m_confirmation_label.text = CONFIRM_UNLOCKED;
		}
		
		show();
	}
		
	protected override void on_dismiss_end()
	{
		m_puzzle_group = null;
	}

	private void start_group_download()
	{
		if(GameUIManager.Instance.is_internet_available())
		{
			// A negative identifier does nothing and leaves the popup open.
			if(m_puzzle_group.PuzzleGroupIdentifier >= 0)
			{
				// Subscribed once while any request is in flight and removed when the last requested
				// group finishes.
				if(m_groups_requested.Count == 0)
				{
					PuzzleGroup.s_finished_loading_asset_bundle_event += download_attempt_finished_listener;
				}
				m_groups_requested.Add(m_puzzle_group);
				// The request is made for the identifier plus one, so identifier 4 requests 5.
				var signed_url_request_started = DownloadManager4Pics.Instance.generate_key_for_signed_url_request(m_puzzle_group.PuzzleGroupIdentifier + 1, m_puzzle_group.IsSpecialPack);
				if(signed_url_request_started == false)
				{
					// If the request cannot start, the failure goes through the listener at once:
					// the group is removed, the listener may be dropped and the error is shown.
					download_attempt_finished_listener(m_puzzle_group, false);
				}
				// Dismissal clears m_puzzle_group, so it must come after every use above.
				this.dismiss();
			}
		}
		else
		{
			this.dismiss();
			// Without internet, the popup closes first and a separate dialog is shown.
			GameUIManager.Instance.show_no_internet_dialog();
		}
	}

	private void download_attempt_finished_listener(PuzzleGroup puzzle_group, bool did_load_succeed)
	{
		// Ignores events for groups this popup did not request.
		if(!m_groups_requested.Remove(puzzle_group))
		{
			return;
		}
		if(m_groups_requested.Count == 0)
		{
			PuzzleGroup.s_finished_loading_asset_bundle_event -= download_attempt_finished_listener;
		}
		
		if(did_load_succeed)
		{
			Debug.Log("download of " + (puzzle_group.IsSpecialPack ? "Premium" : "Group") + puzzle_group.GroupName + " succeeded!");
		}
		else
		{
			GameUIManager.Instance.show_error_message(PopupError.ERROR_DOWNLOAD_FAILED);
			Debug.LogError("download of " + (puzzle_group.IsSpecialPack ? "Premium" : "Group") + puzzle_group.GroupName + " failed!");
		}
	}
}
