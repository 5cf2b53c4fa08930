/*
 * Confirming exit resets the current group's platinum status if a group exists, switches to the
 * main screen, then dismisses.
 */
using UnityEngine;

public class PopupPlatinumExit : PopupBase {

	public void confirm_platinum_exit() {

		if (PuzzleGroupManager.Instance.CurrentPuzzleGroup != null) {
			PuzzleGroupManager.Instance.CurrentPuzzleGroup.reset_platinum_status();
		}
		GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.MainScreen, true);

		dismiss();
	}


}
