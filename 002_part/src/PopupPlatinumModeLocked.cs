/*
 * Tells the player how many more puzzle groups must be completed before platinum mode unlocks,
 * filling the serialized template as the popup starts showing.
 */
using UnityEngine;

public class PopupPlatinumModeLocked : PopupBase {

	[SerializeField]
	private UILabel m_locked_description_label;
	[SerializeField]
	private string m_locked_description_text = "You need to complete {0} more {1} to unlock.";

	protected override void on_show_start() {
		base.on_show_start();

		if (m_locked_description_label != null) {
			// {1} is "group" for counts of 1 or less; e.g. 2 gives "2 more groups".
			string description = string.Format(m_locked_description_text, PuzzleGroupManager.PuzzleGroupsUntilPlatinum, PuzzleGroupManager.PuzzleGroupsUntilPlatinum > 1 ? "groups" : "group");
			m_locked_description_label.text = description;
		}
	}
}
