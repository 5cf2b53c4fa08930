/*
 * Collects the SoundItems under its GameObject into an array indexed by play event and plays them
 * on request through one static instance. Awake claims the static slot and Start fills the array,
 * so requests that arrive before Start, that name an event out of range, or that come while
 * SuppressSounds is true are dropped. Delayed requests go through a coroutine that waits and then
 * takes the same immediate path.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SoundManager : MonoBehaviour 
{
	#region STATIC MEMBERS
	static SoundManager s_instance = null;
	static public bool SuppressSounds { get; set; }
	#endregion
	
	#region INEDITOR MEMBERS
	[SerializeField] private AudioSource m_music_source;
	#endregion
	
	#region MEMBERS
	private SoundItem[] m_sound_array;
	private class DelayedSound
	{
		public SoundItem.SoundEnum m_play_event = SoundItem.SoundEnum.SOUND_NONE;
		public float m_delay = 0;
	}
	#endregion
	
	#region METHODS
	void Awake()
	{
		if (s_instance == null)
		{
			s_instance = this;
			// Sounds start suppressed; play_sound returns early until other code sets
			// SuppressSounds to false.
			SuppressSounds = true;
		}
		else
		{
			Debug.LogError("More than one SoundManager in scene");
		}
	}

	void Start()
	{
		// fill the m_sound_array with our SoundItems for later use
		m_sound_array = new SoundItem[(int)SoundItem.SoundEnum.SOUNDS_SIZE];
		
		SoundItem[] sound_items = gameObject.GetComponentsInChildren<SoundItem>();
		foreach (SoundItem so in sound_items)
		{
			// The marker values are skipped. If two items share an event, the later one in
			// GetComponentsInChildren order replaces the earlier.
			if (so.play_event != SoundItem.SoundEnum.SOUND_NONE && so.play_event != SoundItem.SoundEnum.SOUNDS_SIZE)
			{
				m_sound_array[(int)so.play_event] = so;
			}
		}
	}
	
	static public void play_sound_static(SoundItem.SoundEnum play_event, float delay = 0)
	{
		if (s_instance)
		{
			s_instance.play_sound(play_event, delay);
		}
	}

	public void play_sound(SoundItem.SoundEnum play_event, float delay)
	{
		if (delay > 0)
		{
			// The event and the delay are packed into one DelayedSound because the string overload
			// of StartCoroutine passes a single argument.
			StartCoroutine("delay_coroutine", new DelayedSound() { m_play_event = play_event, m_delay = delay });
		}
		else
		{
			play_sound(play_event);
		}
	}
	
	public void play_sound(SoundItem.SoundEnum play_event)
	{
		// m_sound_array is null until Start runs, and the range check guards the index taken
		// below.
		if (m_sound_array == null || m_sound_array.Length == 0 || !MathHelper.within((int)play_event, 0, (int)SoundItem.SoundEnum.SOUNDS_SIZE) || SuppressSounds)
		{
			return;
		}
		
		// cache the matching SoundItem if it exists
		SoundItem so = m_sound_array[(int)play_event];
		if (so)
		{
			// verify that the audio clip is specified
			AudioClip ac = so.sound_file;
			if (ac)
			{
				// play the clip at the specified volume
				NGUITools.PlaySound(ac, so.volume);
			}
			else
			{
				Debug.LogWarning("No audio clip attached to sound item: " + so);
			}
		}
	}

	private IEnumerator delay_coroutine(DelayedSound delayed_sound)
	{
		if (delayed_sound == null)
		{
			yield break;
		}

		yield return new WaitForSeconds(delayed_sound.m_delay);
		play_sound(delayed_sound.m_play_event);
	}
	#endregion
}
