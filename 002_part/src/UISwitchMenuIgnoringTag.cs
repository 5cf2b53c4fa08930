/*
 * Click handler that opens the next panel through UnityHelper.set_active_ignoring_tag and then
 * closes the current panel; either reference may be left unset.
 */
using UnityEngine;

public class UISwitchMenuIgnoringTag : MonoBehaviour
{
	[SerializeField] private GameObject current_panel_object;
	[SerializeField] private GameObject next_panel_object;
	[SerializeField] private string tag_to_ignore = string.Empty;

	public void OnClick()
	{
		if (next_panel_object) {
			UnityHelper.set_active_ignoring_tag(next_panel_object, tag_to_ignore);
		}
		
		if (current_panel_object) {
			NGUITools.SetActive(current_panel_object, false);
		}
	}
}
