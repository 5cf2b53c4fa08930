/*
 * Gives its base class the inspector clips in array order, one per playback request, wrapping back
 * to the first after the last.
 */
using UnityEngine;

public class SequentialSoundItem : SoundItem
{
    [SerializeField] AudioClip[] m_sound_files = null;

    AudioClip m_current_sound = null;

    int m_next_clip_index = 0;

    #region ABSTRACT METHODS
    protected override AudioClip get_audio_clip()
    {
        // The wrap is checked before the read, so three clips play 0, 1, 2, 0; an empty array
        // resets the index and returns null.
        if(m_next_clip_index >= m_sound_files.Length)
        {
            m_next_clip_index = 0;
        }
        if (m_sound_files.Length > 0)
        {
            m_current_sound = m_sound_files[m_next_clip_index++];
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
