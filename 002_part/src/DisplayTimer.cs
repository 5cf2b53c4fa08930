/*
 * Shows a countdown for one sale type and toggles that sale's image and text groups. Start and
 * on_sale_change_listener ask the SalesManager singleton whether the sale is live and how much
 * time remains, then start a half-second countdown coroutine through CoroutineManager.
 * m_coroutine_started stops a second countdown from starting while one runs. The coroutine asks
 * for the remaining time again when it reaches zero, and it hides the groups only once the manager
 * reports no time left. build_timer turns the seconds into the text shown.
 */
using UnityEngine;
using System;
using System.Collections;

public class DisplayTimer : MonoBehaviour {

    private const string COROUTINE_LABEL = "DisplayTimerCoroutine";
    
    [SerializeField]
    protected UILabel m_timer_display;

    [SerializeField]
    protected GameObject m_sale_image_group;

    [SerializeField]
    protected GameObject m_sale_text_group;

    private float m_seconds = 0.0f;
    /// <summary>
    /// Set when a countdown starts and cleared only by on_timer_complete, so a new countdown can
    /// begin only after the previous one ends.
    /// </summary>
    private bool m_coroutine_started = false;

    [SerializeField]
    protected SalesManager.SaleType m_what_to_time = SalesManager.SaleType.Invalid;


    void Start() {

        bool active = MonoBehaviourSingleton<SalesManager>.Instance.is_sale_active(this.m_what_to_time);

        NGUITools.SetActive(m_sale_image_group, active);
        NGUITools.SetActive(m_sale_text_group, active);

        if (null != m_timer_display && active && !m_coroutine_started) {
            CoroutineManager.Instance.start_coroutine(this, COROUTINE_LABEL, this.timer_coroutine());
            m_coroutine_started = true;
        }

        // Removing before adding keeps a single subscription for this instance.
        SalesManager.on_sale_change_event -= this.on_sale_change_listener;
        SalesManager.on_sale_change_event += this.on_sale_change_listener;
    }

    void OnDestroy() {
        // The event is static, so without this removal it would keep calling into a destroyed
        // component.
        SalesManager.on_sale_change_event -= this.on_sale_change_listener;
    }


    private void fetch_seconds() {
        m_seconds = MonoBehaviourSingleton<SalesManager>.Instance.get_sale_display_time(this.m_what_to_time);
    }


    private IEnumerator timer_coroutine() {
        fetch_seconds();
        while (m_seconds > 0f) {
            // Each pass subtracts the same half second that the wait lasts; from 3 s the label
            // reads 0:02, 0:02, 0:01, 0:01, 0:00, 0:00.
            m_seconds -= 0.5f;
            m_timer_display.text = build_timer(m_seconds);
            yield return new WaitForSeconds(0.5f);
            // Asking the manager again at zero lets a renewed sale keep the loop running; if it
            // reports no time, the loop ends.
            if (m_seconds <= 0f) {
                this.fetch_seconds();
            }
        }
        // One more half-second pause keeps the 0:00 text visible before the groups are hidden.
        yield return new WaitForSeconds(0.5f);
        this.on_timer_complete();
    }

    private void on_timer_complete() {
        // Clearing the flag lets a later sale change start a fresh countdown.
        m_seconds = 0f;
        m_coroutine_started = false;
        NGUITools.SetActive(m_sale_image_group, false);
        NGUITools.SetActive(m_sale_text_group, false);
    }

    public void on_sale_change_listener(SalesManager.SaleType which_sale, bool is_sale_active) {
        // Events for other sale types are ignored.
        if (this.m_what_to_time != which_sale) {
            return;
        }

        this.fetch_seconds();

        // Starts only when a label exists, the fetched time is nonzero and no countdown is already
        // running.
        if (null != m_timer_display && m_seconds != 0f && !m_coroutine_started) {
            m_coroutine_started = true;
            CoroutineManager.Instance.start_coroutine(this, COROUTINE_LABEL, this.timer_coroutine());
        }

        // The groups follow the flag carried by the event, not the fetched time.
        NGUITools.SetActive(m_sale_image_group, is_sale_active);
        NGUITools.SetActive(m_sale_text_group, is_sale_active);
    }

    /// <summary>
    /// //format the incoming values into something nice.
    /// </summary>
    /// <param name="seconds">Seconds left to build a timer from.</param>
    public static string build_timer(float seconds) {

        // Negative input is clamped to zero, so build_timer(-5) returns 0:00.
        TimeSpan span = TimeSpan.FromSeconds(Mathf.Max(0, seconds));

        // Partial days round up: 7.2 days counts as 8 and shows 8 Days.
        int days = Mathf.CeilToInt((float)span.TotalDays);
        // Beyond 1000 rounded-up days, nothing is shown.
        if (days > 1000) {
            return String.Empty;
        }

        if (days > 365) {
            // Integer division truncates: 400 days shows 1 years, and 800 days shows 2 years.
            return string.Format("{0} years", days/365);
        }

        if (days > 7) {
            return string.Format("{0} Days", days);
        }

        // Seven rounded-up days or fewer fall through to the clock format.
        return DisplayTimer.build_timer(span);
    }

    public static string build_timer(TimeSpan span) {
        // Above one hour, whole days are folded into the hour field through
        // TimeHelper.HOURS_IN_A_DAY; 3725 seconds gives 1:02:05.
        if (span.TotalHours > 1.0) {
            return string.Format("{0:D1}:{1:D2}:{2:D2}", span.Days*TimeHelper.HOURS_IN_A_DAY + span.Hours, span.Minutes, span.Seconds);
        }

        // either do it by seconds or go lower
        return string.Format("{0:D1}:{1:D2}", span.Minutes, span.Seconds);
    }
}
