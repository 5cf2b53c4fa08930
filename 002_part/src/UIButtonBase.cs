/*
 * Base for buttons that requires a Collider and provides empty virtual input handlers, such as
 * OnClick, for subclasses to override. On Awake, if no label is assigned and auto-find is on, it
 * takes the first UILabel in its children. LabelText reads null and ignores writes when there is
 * no label.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class UIButtonBase : MonoBehaviour 
{
	[SerializeField]
    protected UILabel m_label;

    [SerializeField]
    protected bool m_auto_find_label = true;

    public virtual string LabelText
    {
        get 
        {
            return m_label ? m_label.text : null;
        }
        set
        {
            if ( m_label )
            {
                m_label.text = value;
            }
        }
    }

    protected virtual void Awake()
    {
        if( m_label == null && m_auto_find_label )
        {
            m_label = GetComponentInChildren<UILabel>();
        }
    }

    protected virtual void OnPress(bool is_down){}	
    protected virtual void OnClick(){}
    protected virtual void OnDragStart(){}
    protected virtual void OnDragOver(){}
    protected virtual void OnDrag(Vector2 delta){}
}
