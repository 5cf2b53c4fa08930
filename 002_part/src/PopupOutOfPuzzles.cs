/*
 * Popup whose action moves the main screen's group style selector to its next page and then
 * dismisses.
 */
using UnityEngine;

public class PopupOutOfPuzzles : PopupBase
{
    private void go_to_premium_setlists()
    {
        GameUIManager.MainScreen.PuzzleGroupStyleSelector.show_next_page_type();
        dismiss();
    }
}
