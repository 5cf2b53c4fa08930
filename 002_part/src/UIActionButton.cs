/*
 * Forwards each click to an assignable delegate, passing itself so a single handler can serve many
 * buttons.
 */
using System;
using UnityEngine;

public class UIActionButton : UIButtonBase
{
    public Action<UIActionButton> m_button_clicked_event = null;

    protected override void OnClick()
    {
        if (m_button_clicked_event != null)
        {
            m_button_clicked_event(this);
        }
    }
}
