/*
 * Popup that dismisses itself m_seconds_to_show seconds after showing finishes. A negative value
 * leaves it open until it is dismissed elsewhere.
 */
using UnityEngine;
using System.Collections;

public class PopupTimed : PopupBase
{
	[SerializeField]
	private float m_seconds_to_show = 1.0f;

	protected override void on_show_end ()
	{
		StartCoroutine(time_to_live());	
	}

	private IEnumerator time_to_live()
	{
		if(m_seconds_to_show < 0.0f)
		{
			yield break;
		}

		yield return new WaitForSeconds(m_seconds_to_show);
		
		dismiss();
	}
}
