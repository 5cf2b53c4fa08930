/*
 * Scale-tween popup: init collects every TweenScale on the assigned tween object. They all play
 * forward when showing ends and rewind when dismissal starts.
 */
using UnityEngine;
public class PopupTween : PopupBase
{
	[SerializeField]
	private TweenScale m_tween_popup = null;

	private TweenScale[] m_tween_scales = null;

	public override void init ()
	{
		m_tween_scales = m_tween_popup.GetComponents<TweenScale>();
	}

	protected override void on_show_end ()
	{
		for(int i = 0; i < m_tween_scales.Length; ++i)
		{	
			m_tween_scales[i].Play(true);
		}
	}

	protected override void on_dismiss_start ()
	{
		for(int i = 0; i < m_tween_scales.Length; ++i)
		{	
			m_tween_scales[i].ResetToBeginning();
		}
	}
}
