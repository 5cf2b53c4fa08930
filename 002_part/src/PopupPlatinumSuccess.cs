/*
 * Pauses the given group's platinum timer while this popup is open and restarts it once dismissal
 * ends; a null group skips both.
 */
using UnityEngine;

public class PopupPlatinumSuccess : PopupBase {

	private PuzzleGroup m_current_puzzle_group;

	public void show(PuzzleGroup puzzle_group) {
		m_current_puzzle_group = puzzle_group;

		if (m_current_puzzle_group != null) {
			m_current_puzzle_group.stop_platinum_timer();
		}

		show();
	}

	protected override void on_dismiss_end() {

		if (m_current_puzzle_group != null) {
			m_current_puzzle_group.start_platinum_timer();
		}
	}
}
