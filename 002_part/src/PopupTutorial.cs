/*
 * Base tutorial tip popup. init keeps the particle effects for the device type, destroys the
 * others and hides the popup. Showing swaps the configured panels, can call a named method on a
 * script, plays the tip tween and effects, enables listed scripts and colliders two seconds later,
 * and polls each second so the tip dismisses itself once the main display popup goes inactive.
 * Dismissing drops the exit-screen subscription, stops the polling, hides the effects, reports the
 * tracking event once and can call a second named method.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PopupTutorial : PopupBase
{
	[SerializeField]
	protected bool m_disable_letter_colliders_on_dismiss = false;

	[SerializeField]
	protected ParticleSystem[] m_tutorial_fxs;

	[SerializeField]
	protected GameObject[] m_arrows;

	[SerializeField]
	protected ParticleSystem[] m_tutorial_fxs_for_ipad;

	[SerializeField]
	protected GameObject m_panel_to_dismiss_on_start;

	[SerializeField]
	protected GameObject m_panel_to_bring_in_on_start;

    [SerializeField]
    protected GameObject m_main_display_popup;
	private UITweener m_tutorial_tip = null;

    [SerializeField]
    private List<MonoBehaviour> m_wait_to_enable_scripts = null;

    [SerializeField]
    private List<Collider> m_wait_to_enable_colliders = null;

    [SerializeField]
    private MonoBehaviour m_script_with_method_to_invoke = null;

    [SerializeField]
    private string m_method_to_invoke_on_start = string.Empty;

    [SerializeField]
    private string m_method_to_invoke_on_dismiss = string.Empty;

    [SerializeField]
    protected string m_tracking_event = string.Empty;

    private bool m_tracking_event_fired = false;

    public static event Action<string, string> s_tutorial_metric_event;

    /// <summary>
    /// Passed as the second argument of s_tutorial_metric_event, with m_tracking_event as the
    /// first.
    /// </summary>
    public string TrackingCategory { get; set; }
    
    public override void init() 
	{
        m_tutorial_tip = gameObject.GetComponent<UITweener>();

        if(Platforms.platform == Platform.Tablet)
        {
            // Tablets switch to the iPad effects only when both arrays have entries; otherwise the
            // phone effects stay in use.
            if(m_tutorial_fxs.Length > 0 && m_tutorial_fxs_for_ipad.Length > 0)
            {
                for(int i = 0; i < m_tutorial_fxs.Length; ++i)
                {
                    if(m_tutorial_fxs[i] != null)
                    {
                        Destroy(m_tutorial_fxs[i].gameObject);
                    }
                }

                m_tutorial_fxs = m_tutorial_fxs_for_ipad;
            }
        }
        else
        {
            // destroy ipad tutorial fxs
            for(int i = 0; i < m_tutorial_fxs_for_ipad.Length; ++i)
            {
                if(m_tutorial_fxs_for_ipad[i] != null)
                {
                    Destroy(m_tutorial_fxs_for_ipad[i].gameObject);
                }
            }
        }

		// init leaves the popup inactive with every effect hidden until it is shown.
		turn_off();
	}

	public void refresh()
	{
		for(int i = 0; i < m_tutorial_fxs.Length; ++i)
		{
			if(m_tutorial_fxs[i])
			{
				// Each effect is placed on the letter socket with the same index, so the socket
				// pool must be at least as long as the effects array. The effect is then moved 0.5
				// back along its local z axis.
				m_tutorial_fxs[i].gameObject.transform.position = SolutionUIManager.Instance.UILetterSocketPool[i].gameObject.transform.position;
                m_tutorial_fxs[i].gameObject.transform.localPosition -= Vector3.forward * 0.5f;
			}
		}
	}
		
	public void turn_off()
	{
		this.transform.gameObject.SetActive(false);
		set_tutorial_fx_active(false);
	}

	public void set_tutorial_fx_active(bool active)
	{
		for(int i = 0; i < m_tutorial_fxs.Length; ++i)
		{
			if(m_tutorial_fxs[i])
			{
				m_tutorial_fxs[i].gameObject.SetActive(active);
			}
		}
	}	

	private void exit_screen_dismissed()
	{
		// Effects turn back on when the exit screen closes, through the subscription made in
		// on_show_end.
		toggle_tutorial_fx_active(true);
	}

    public void toggle_tutorial_fx_active(bool toggle_state)
    {
        for (int i = 0; i < m_tutorial_fxs.Length; ++i)
        {
            if (m_tutorial_fxs[i])
            {
                m_tutorial_fxs[i].gameObject.SetActive(toggle_state);
            }
        }
    }

    protected override void on_show_start()
    {
        GameUIManager.switch_screen_gameobjects(m_panel_to_dismiss_on_start, m_panel_to_bring_in_on_start);

		if(m_script_with_method_to_invoke != null && !string.IsNullOrEmpty(m_method_to_invoke_on_start))
		{
            // Invoke calls the method named in m_method_to_invoke_on_start on that script, looked
            // up by name.
            m_script_with_method_to_invoke.Invoke(m_method_to_invoke_on_start, 0.0f);
		}

		SoundManager.play_sound_static(SoundItem.SoundEnum.TUTORIAL_TIP_APPEAR);
    }

    protected override void on_show_end()
    {
        if (m_tutorial_tip)
        {
            m_tutorial_tip.Play(true);
        }

        set_tutorial_fx_active(true);
        gameObject.SetActive(true);
        StartCoroutine(wait_to_enable_scripts());
        
        ExitScreen.s_exit_screen_dismissed += exit_screen_dismissed;

        // Started by name so that StopCoroutine with the same string in on_dismiss_start can stop
        // it.
        StartCoroutine("force_continue_tutorial_coroutine");
	}

	protected override void on_dismiss_start ()
	{
		if(m_disable_letter_colliders_on_dismiss)
		{
			for(int i = 0; i < SolutionUIManager.Instance.UILetterButtonPool.Count; ++i)
			{
				// When the flag is set, this blocks further letter input once the tip closes; each
				// pooled button needs a Collider.
				SolutionUIManager.Instance.UILetterButtonPool[i].GetComponent<Collider>().enabled = false;
			}
		}

        ExitScreen.s_exit_screen_dismissed -= exit_screen_dismissed;

        StopCoroutine("force_continue_tutorial_coroutine");
	}

	protected override void on_dismiss_end()
	{
		set_tutorial_fx_active(false);
        log_tracking_event();

        if (m_script_with_method_to_invoke != null && !string.IsNullOrEmpty(m_method_to_invoke_on_dismiss))
        {
            m_script_with_method_to_invoke.Invoke(m_method_to_invoke_on_dismiss, 0.0f);
        }
	}

    protected void log_tracking_event()
    {
        // m_tracking_event_fired makes this report at most once per instance, and the flag is set
        // even when no listener is attached.
        if(!m_tracking_event_fired && !string.IsNullOrEmpty(m_tracking_event))
        {
            if (s_tutorial_metric_event != null)
                s_tutorial_metric_event(m_tracking_event, TrackingCategory);

            m_tracking_event_fired = true;
        }
    }

    private IEnumerator wait_to_enable_scripts()
    {
        // This is totally a hack, but trying to break apart all the stuff in the PopupTutorial classes
        // to be event-driven would be way more time consuming, and this will get the job done
        yield return new WaitForSeconds(2.0f);

        if (m_wait_to_enable_scripts != null)
        {
            foreach (MonoBehaviour script in m_wait_to_enable_scripts)
            {
                script.enabled = true;
            }
        }

        if(m_wait_to_enable_colliders != null)
        {
            foreach(Collider col in m_wait_to_enable_colliders)
            {
                col.enabled = true;
            }
        }
    }

    public IEnumerator force_continue_tutorial_coroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(1f);
            // Checked once a second. An unassigned main display popup never triggers the
            // dismissal.
            if(m_main_display_popup != null && !m_main_display_popup.activeInHierarchy)
            {
                this.dismiss();
            }
        }
    }
}
