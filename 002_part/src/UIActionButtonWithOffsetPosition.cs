/*
 * Action button exposing a serialized position offset as a read-only property.
 */
using UnityEngine;

public class UIActionButtonWithOffsetPosition : UIActionButton
{
    [SerializeField]
    private Vector3 m_position_offset = Vector3.zero;

    public Vector3 PositionOffset
    {
        get { return m_position_offset; }
    }
}
