/*
 * Implements a button that slides a panel by a fixed offset on each click, moving it out and back
 * on alternate clicks. The movement runs as a coroutine on a chosen host script, or on this button
 * if none is set, and a flag stops a second click from starting a movement while one is running.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A button that when clicked will toggle a panel to pop 
/// outwards (moving back and forth).
/// </summary>
public class UIPopOutMenuButton : UIButtonBase 
{
    /// <summary>
    /// Optional host for the coroutine, so the movement can keep going on another script's object.
    /// </summary>
    [SerializeField] private MonoBehaviour m_coroutine_script;
    [SerializeField] private GameObject m_pop_out_panel;

    private bool m_coroutine_running = false;

    [SerializeField] private Vector3 m_displacement = Vector3.zero;
    [SerializeField] private float m_movement_time = 0.5f;
    /// <summary>
    /// Flips between 1 and -1 after each movement that actually starts.
    /// </summary>
    private float m_movement_direction = 1;

    protected override void OnClick()
    {
        if (m_pop_out_panel)
        {
            if (!m_coroutine_script)
            {
                m_coroutine_script = this;
            }

            // Nothing happens when no panel is assigned.
            m_coroutine_script.StartCoroutine(pop_out_movement());
        }
    }

    protected IEnumerator pop_out_movement()
    {
        // Don't run multiple times in a case of user button mashing
        if (m_coroutine_running)
        {
            // Returning before the direction flip means an ignored click does not change which way
            // the next movement goes.
            yield break;
        }
        m_coroutine_running = true;

        // Example: 0.5 seconds gives 2, so t rises by twice the frame time and reaches 1 after
        // about 0.5 seconds.
        float inverse_movement_time = 1.0f / m_movement_time;
        Vector3 start_position = m_pop_out_panel.transform.localPosition;
        // Measured from the panel's current position, so each movement is relative to wherever the
        // panel now is.
        Vector3 end_position = m_pop_out_panel.transform.localPosition + (m_movement_direction * m_displacement);
        m_movement_direction = -m_movement_direction;

        float t = 0;
        while (t < 1.0f)
        {
            m_pop_out_panel.transform.localPosition = Vector3.Lerp(start_position, end_position, t);
            yield return new WaitForEndOfFrame();
            t = t + (Time.deltaTime * inverse_movement_time);
        }

        m_coroutine_running = false;
    }
}
