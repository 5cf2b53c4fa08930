/*
 * Sends popup messages to an error popup instead, playing the click sound only if that popup is
 * not already active; message_duration is ignored.
 */
using UnityEngine;

public class PopupMessagePriteza : PopupMessage
{
    [SerializeField] private PopupError m_popup_error = null;

    public override void begin_show(string message, float message_duration)
    {
        if (!m_popup_error.gameObject.activeInHierarchy)
        {
            SoundManager.play_sound_static(SoundItem.SoundEnum.BUTTON_CLICK);
        }

        m_popup_error.show(message);
    }
}
