/*
 * Gives its base class a clip picked at random from an inspector array on each playback request,
 * and remembers the pick.
 */
using UnityEngine;

public class RandomSoundItem : SoundItem
{
	[SerializeField] private AudioClip[] m_sound_files = null;

	AudioClip m_current_sound = null;

	#region ABSTRACT METHODS
	protected override AudioClip get_audio_clip()
	{
		if (m_sound_files.Length > 0) {
			// The int overload of Random.Range excludes its upper bound, so indices run 0 to
			// Length-1.
			m_current_sound = m_sound_files[Random.Range(0, m_sound_files.Length)];
			return m_current_sound;
		}

		return null;
	}

	protected override AudioClip get_current_audio_clip()
	{
		return m_current_sound;
	}
	#endregion	
}
