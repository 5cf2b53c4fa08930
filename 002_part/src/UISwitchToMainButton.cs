/*
 * Back-to-main button. In a platinum group, it opens the platinum exit popup instead of leaving.
 * Otherwise it returns to the main screen, unless a tutorial is showing, in which case the click
 * does nothing.
 */
using UnityEngine;

public class UISwitchToMainButton : UIButtonBase
{
	protected override void OnClick()
	{
		if(PuzzleGroupManager.Instance.IsCurrentPuzzleGroupPlatinum)
		{
			SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_OPEN, 0f);
			
			var popup = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumModeExit) as PopupPlatinumExit;
			
			if(popup != null)
			{
				popup.show();
			}
		}
		else if (!TutorialManager.Instance.is_tutorial_showing()) // Don't allow a user to leave a puzzle while a tutorial is played.
		{
			SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_CLOSE, 0f);
			
			GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.MainScreen, true);
		}
	}
}
