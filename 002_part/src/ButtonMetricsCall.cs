/*
 * When OnClick runs, raises a static metrics event with a button name and location copied from
 * serialized fields in Start, using the GameObject's name when the name is empty.
 */
using UnityEngine;

public class ButtonMetricsCall : MonoBehaviour
{
    [SerializeField]
    protected string m_button_name = string.Empty;

    [SerializeField]
    protected string m_button_location = string.Empty;

    public string ButtonName { get; protected set; }

    public string ButtonLocation { get; protected set; }

    /// <summary>
    /// Static, so one subscriber hears every instance; arguments are name, then location.
    /// </summary>
    public static event System.Action<string, string> on_button_pressed_event;

    void Start()
    {
        ButtonName  = m_button_name;
        ButtonLocation = m_button_location;
    }

    protected virtual void OnClick()
    {
        // metrics button pressed event
        if (on_button_pressed_event != null)
        {
            // No subscribers means nothing happens.
            on_button_pressed_event(string.IsNullOrEmpty(ButtonName) ? gameObject.name : ButtonName, ButtonLocation);
        }
    }
}
