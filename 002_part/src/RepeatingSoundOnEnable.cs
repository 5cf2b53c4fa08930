/*
 * While enabled, plays one sound through SoundManager after an initial delay and then once per
 * repeating period until the component is disabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RepeatingSoundOnEnable : MonoBehaviour
{
	#region PUBLIC MEMBERS
	[SerializeField] private SoundItem.SoundEnum m_sound = SoundItem.SoundEnum.SOUND_NONE;
	[SerializeField] private float m_repeating_period = 5.0f;
	#endregion

	#region PRIVATE MEMBERS
	[SerializeField] private float m_initial_delay;

	private bool m_is_playing;
	#endregion

	#region METHODS
	void OnEnable()
	{
		m_is_playing = true;
		StartCoroutine(repeating_sound_coroutine());
	}

	void OnDisable()
	{
		m_is_playing = false;
	}

	private IEnumerator repeating_sound_coroutine()
	{
		yield return new WaitForSeconds(m_initial_delay);

		// The flag is checked after each wait, so a sound due after OnDisable is not played.
		while (m_is_playing)
		{
			SoundManager.play_sound_static(m_sound);
			
			yield return new WaitForSeconds(m_repeating_period);
		}
	}
	#endregion
}
