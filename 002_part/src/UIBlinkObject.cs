/*
 * Blinks a set of UIWidgets by toggling their enabled flag. Timing comes from an array of stages,
 * each with on and off durations and a delay after which it takes over. A stage change is only
 * checked at a toggle, and the next stage's delay counts down from start_blink_object or from the
 * previous change. Unless set to blink continuously, blinking stops after more than twice
 * m_num_times_to_pulse toggles. Stopping leaves the widgets in whatever state the last toggle set.
 */
using UnityEngine;

using System;

public class UIBlinkObject : MonoBehaviour 
{
    [Serializable]
    private class StageDescription
    {
        /// <summary>
        /// Delay before this stage replaces the previous one; ignored for the first stage.
        /// </summary>
        public float m_seconds_until_stage_since_last = 0;
        public float m_seconds_to_stay_on = 0.25f;
        public float m_seconds_to_stay_off = 0.25f;
    }

    [SerializeField]
    private int m_num_times_to_pulse = 3;
    
    [SerializeField]
    private UIWidget[] m_widgets_to_blink;

    [SerializeField]
    private bool m_blink_continuously;

    [SerializeField]
    private bool m_start_blinking = false;

    private bool m_currently_blinking;
    private float m_time_until_next_switch;
    private int m_times_blinked;

    [SerializeField]
    private StageDescription[] m_blink_stages = new StageDescription[1];

    private float m_time_until_next_stage;
    private int m_current_stage;
    private bool m_current_blink_state = true;

    public void start_blink_object(bool start_in_on_state = true)
    {
        if (m_blink_stages.Length == 0)
            return;

        m_current_stage = 0;
        m_times_blinked = 0;
        m_currently_blinking = true;
        m_current_blink_state = start_in_on_state;
        // With no stage array entries this is never reached, because of the early return above.
        m_time_until_next_switch = m_current_blink_state ? m_blink_stages[m_current_stage].m_seconds_to_stay_on : m_blink_stages[m_current_stage].m_seconds_to_stay_off;
        
        if (m_blink_stages.Length > 1)
        {
            // Needs a second stage; with one stage the countdown is never set and the stage stays
            // at index zero.
            m_time_until_next_stage = m_blink_stages[m_current_stage+1].m_seconds_until_stage_since_last;
        }
        
        set_widgets_enabled(m_current_blink_state);
    }

    public void stop_blink_object()
    {
        m_currently_blinking = false;
    }

    public bool is_blinking()
    {
        return m_currently_blinking;
    }

    void Awake()
    {
        if (m_start_blinking)
        {
            start_blink_object();
        }
    }

    void Update()
    {
        if (m_currently_blinking)
        {
            m_time_until_next_switch -= Time.deltaTime;
            m_time_until_next_stage -= Time.deltaTime;

            if( m_time_until_next_switch < 0.0f )
            {
                m_current_blink_state = !m_current_blink_state;
                set_widgets_enabled( m_current_blink_state );
                
                if( m_current_stage < m_blink_stages.Length && m_time_until_next_stage <= 0.0f )
                {
                    // Mathf.Min keeps the index on the last stage once all stages are used.
                    m_current_stage = Mathf.Min( m_current_stage+1, m_blink_stages.Length - 1 );
                    if (m_current_stage + 1 < m_blink_stages.Length)
                    {
                        m_time_until_next_stage = m_blink_stages[m_current_stage+1].m_seconds_until_stage_since_last;
                    }
                }

                // Adding rather than assigning carries the overshoot of this frame into the next
                // period.
                m_time_until_next_switch += m_current_blink_state ? m_blink_stages[m_current_stage].m_seconds_to_stay_on : m_blink_stages[m_current_stage].m_seconds_to_stay_off;
                if (!m_blink_continuously)
                {
                    ++m_times_blinked;
                    // E.g. 3 pulses starting on: the 7th toggle turns widgets off and stops
                    // blinking, leaving them disabled.
                    if (m_times_blinked > m_num_times_to_pulse * 2)
                    {
                        stop_blink_object();
                    }
                }
            }
        }
    }

    void OnDisable()
    {
        // Disabling the object also stops blinking, without restoring widget state.
        stop_blink_object();
    }

    public void set_widgets_enabled(bool widget_enabled)
    {
        for (int i = 0; i < m_widgets_to_blink.Length; ++i)
        {
            // Null array entries are skipped.
            if (m_widgets_to_blink[i] != null)
            {
                m_widgets_to_blink[i].enabled = widget_enabled;
            }
        }
    }
}
