/*
 * Scale-tween popup that, as it starts showing, sets its label to the prefix followed by the
 * current puzzle's try-attempt count.
 */
using UnityEngine;

public class PopupTryAgain : PopupTween
{
	[SerializeField]
	private UILabel m_try_attempts_label;

	[SerializeField]
	private string m_try_attempt_prefix = string.Empty;

	protected override void on_show_start ()
	{
		if(m_try_attempts_label != null)
		{
			m_try_attempts_label.text = m_try_attempt_prefix + PuzzleGroupManager.Instance.CurrentPuzzleTryAttempts;
		}
	}
}
