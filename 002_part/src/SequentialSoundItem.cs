using UnityEngine;

public class SequentialSoundItem : SoundItem
{
    [SerializeField] AudioClip[] m_sound_files = null;

    AudioClip m_current_sound = null;

    int i = 0;

    #region ABSTRACT METHODS
    /// <summary>
    /// The index wraps before use, so three clips play 0,1,2,0. An empty array yields null.
    /// </summary>
    protected override AudioClip get_audio_clip()
    {
        if(i >= m_sound_files.Length)
        {
            i = 0;
        }
        if (m_sound_files.Length > 0)
        {
            m_current_sound = m_sound_files[i++];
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
