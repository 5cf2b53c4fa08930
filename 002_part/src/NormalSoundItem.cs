/*
 * Supplies its base class with one inspector-assigned clip, returned unchanged both for playback
 * and as the current clip.
 */
using UnityEngine;

public class NormalSoundItem : SoundItem
{
	[SerializeField] private AudioClip m_sound_file = null;
	
	#region ABSTRACT METHODS
	protected override AudioClip get_audio_clip()
	{
		return m_sound_file;
	}

	protected override AudioClip get_current_audio_clip()
	{
		return m_sound_file;
	}
	#endregion	
}
