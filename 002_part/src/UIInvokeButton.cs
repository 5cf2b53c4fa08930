/*
 * On click, calls a method by name on the assigned script through MonoBehaviour.Invoke with zero
 * delay, so the target method must take no parameters.
 */
using UnityEngine;


public class UIInvokeButton : UIButtonBase 
{
    [SerializeField]
    private MonoBehaviour m_script_to_invoke_method_on;

    [SerializeField]
    private string m_method_to_invoke = string.Empty;
    
    protected override void OnClick()
    {
        // Nothing happens without both a script and a method name.
        if (m_script_to_invoke_method_on != null && !string.IsNullOrEmpty(m_method_to_invoke)) 
        {
            m_script_to_invoke_method_on.Invoke(m_method_to_invoke, 0.0f);
        }
    }
}
