// Stand-in for the NGUI UI toolkit's tweens (AnimationOrTween, UITweener, TweenScale, UIPlayTween), written for this project; not the vendor's code.
using System.Collections.Generic;
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}

public abstract class UITweener : MonoBehaviour
{
	public float delay = 0f;

	public float duration = 1f;

	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private float m_factor;

	private float m_direction = 1f;

	private bool m_tween_started;

	private float m_start_time;

	public void Play(bool forward)
	{
		m_direction = forward ? 1f : -1f;
		// The started flag stays set, so later plays skip the delay; NGUI clears it when enabling
		// a stopped tween.
		enabled = true;
	}

	public void PlayForward()
	{
		Play(true);
	}

	public void Toggle()
	{
		Play(m_factor <= 0f || (m_factor < 1f && m_direction < 0f));
	}

	public void ResetToBeginning()
	{
		m_tween_started = false;
		m_factor = m_direction < 0f ? 1f : 0f;
		OnUpdate(m_factor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	private void Update()
	{
		if (!m_tween_started)
		{
			m_tween_started = true;
			m_start_time = Time.time + delay;
		}
		if (Time.time < m_start_time)
		{
			return;
		}
		m_factor = System.Math.Clamp(m_factor + m_direction * (duration > 0f ? Time.deltaTime / duration : 1f), 0f, 1f);
		bool finished = m_direction > 0f ? m_factor >= 1f : m_factor <= 0f;
		OnUpdate(m_factor, finished);
		if (finished)
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;

	public Vector3 to = Vector3.one;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		transform.localScale = Vector3.Lerp(from, to, factor);
	}
}

public class UIPlayTween : MonoBehaviour
{
	public GameObject tweenTarget;

	public bool includeChildren = false;

	public AnimationOrTween.Direction playDirection = AnimationOrTween.Direction.Forward;

	public void Play(bool forward)
	{
		GameObject go = tweenTarget != null ? tweenTarget : gameObject;
		UITweener[] tweens = includeChildren ? go.GetComponentsInChildren<UITweener>(true) : go.GetComponents<UITweener>();
		foreach (UITweener tween in tweens)
		{
			if (playDirection == AnimationOrTween.Direction.Toggle)
			{
				tween.Toggle();
			}
			else
			{
				tween.Play(forward == (playDirection == AnimationOrTween.Direction.Forward));
			}
		}
	}

	private void OnClick()
	{
		Play(true);
	}
}
