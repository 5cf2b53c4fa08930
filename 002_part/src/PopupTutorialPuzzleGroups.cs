/*
 * Tutorial tip whose label replaces each "XX" with the platinum unlock level, so a level of 10
 * reads "10".
 */
using UnityEngine;

public class PopupTutorialPuzzleGroups : PopupTutorial
{
	[SerializeField]
	private UILabel m_text_label = null;
		
	[SerializeField]
	private string m_text_string = string.Empty;

	protected override void on_show_start ()
	{
		base.on_show_start ();

		if(m_text_label != null)
		{
			m_text_label.text = m_text_string.Replace("XX", ABVariables.PLATINUM_UNLOCK_LEVEL.Value.ToString());
		}
	}
}
