/*
 * When the tutorial popup finishes showing, each arrow moves horizontally to the target puzzle
 * button's x position while keeping its own y and z.
 */
using UnityEngine;

public class PopupPuzzleUITutorial : PopupTutorial {
	[SerializeField]
	private PuzzleUIManager.PuzzleScreenButtonTypes m_target_button;

	protected override void on_show_end() {
		base.on_show_end();

		if (m_arrows != null) {
			for (int i = 0; i < m_arrows.Length; i++) {
				Vector3 position = m_arrows[i].gameObject.transform.position;
				position.x = PuzzleUIManager.Instance.get_button_location(m_target_button).x;
				m_arrows[i].gameObject.transform.position = position;
			}
		}
	}
}
