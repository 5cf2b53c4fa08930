/*
 * Creates the automated scene's root binding context in Awake and attaches it to the NGUI view, so
 * m_view must be assigned in the inspector or Awake throws. Conditional("UNITY_EDITOR") keeps
 * calls to validity_checks only in editor builds, where it logs an unset automation setup.
 */
using UnityEngine;
using System.Diagnostics;
using EZData;

public class ViewModelAutomatedScene : MonoBehaviour
{
    public RootContextAutomatedScene RootContext { get; private set;}

    [SerializeField]
    NguiRootContext m_view = null;

    [SerializeField]
    AutomationSetup m_auto_setup = null;

    public AutomationSetup AutoSetup { get { return m_auto_setup; } set { m_auto_setup = value; } }
	
    void Awake()
    {
        RootContext = new RootContextAutomatedScene(this);
        m_view.SetContext(RootContext);
    }

    [Conditional("UNITY_EDITOR")]
    void validity_checks()
    {
        if (m_auto_setup == null)
        {
            UnityEngine.Debug.LogError("ViewModelAutomatedScene: Automation Setup is null", this);
        }
    }
}
