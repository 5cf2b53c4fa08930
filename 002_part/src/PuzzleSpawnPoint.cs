/*
 * Drives one map slot's progress dots. It sets their completed state and positions and plays them
 * one after another, raising m_animation_complete_event when done. A request made while inactive
 * waits for OnEnable, and an animation cut short by deactivation is settled on re-enable.
 */
using UnityEngine;
using System.Collections;

public class PuzzleSpawnPoint : MonoBehaviour
{
    public event System.Action<PuzzleSpawnPoint> m_animation_complete_event;

    [SerializeField]
    private PuzzleMapProgressDot[] m_progress_dots;
    private bool m_play_on_enabled;
    /// <summary>
    /// Time.time when the dot animation began, or 0 when none is running.
    /// </summary>
    private float m_progress_animation_started_at;

    public PuzzleMapButton PuzzleMapButton { get; set; }

    public GameObject ButtonLock { get; set; }
    public GameObject ButtonBuyIcon { get; set; }

    [SerializeField]
    private float m_time_between_pip_animations = .5f;
    [SerializeField]
    private float m_time_before_animation_starts = 1f;
    public float Progress
    {
        set
        {
        }
    }

    public bool HasDots
    {
        get
        {
            return m_progress_dots != null && m_progress_dots.Length > 0;
        }
    }

    public void destroy_dots()
    {
        for (int i = 0; i < m_progress_dots.Length; i++)
        {
            Destroy(m_progress_dots[i].gameObject);
        }
        m_progress_dots = null;
    }


    /// <summary>
    /// Unity stops coroutines when the object is deactivated. So a run still marked as started in
    /// an earlier frame was cut off, and its dots are shown completed without raising the
    /// completion event.
    /// </summary>
    void OnEnable()
    {
        if (m_play_on_enabled)
        {
            m_play_on_enabled = false;
            StartCoroutine(play_animation_coroutine());
        }
        else if(m_progress_animation_started_at > 0f && m_progress_animation_started_at != Time.time)
        {
            m_progress_animation_started_at = 0f;
            for(int i = 0; i < m_progress_dots.Length; i++)
                m_progress_dots[i].init(true);
        }
    }

    public void init(bool completed)
    {
        if (m_progress_dots == null)
            return;
        for(int i = 0; i < m_progress_dots.Length; i++)
            m_progress_dots[i].init(completed);
    }

    public void play_progress_dot_animation()
    {
        // Without dots, completion is raised at once; this is how a slot whose dots were destroyed
        // still reports to its listener.
        if(m_progress_dots == null)
        {
            if (m_animation_complete_event != null)
                m_animation_complete_event(this);
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            m_play_on_enabled = true;
        }
        else
        {
            StartCoroutine(play_animation_coroutine());
        }
    }


    /// <summary>
    /// With the default timings and four dots, the event fires 1 + 4 × 0.5 = 3 seconds after the
    /// start.
    /// </summary>
    private IEnumerator play_animation_coroutine()
    {
        m_progress_animation_started_at = Time.time;
        yield return new WaitForSeconds(m_time_before_animation_starts);
        for (int i = 0; i < m_progress_dots.Length; i++)
        {
            m_progress_dots[i].play_animation();
            yield return new WaitForSeconds(m_time_between_pip_animations);
        }
        if (m_animation_complete_event != null)
            m_animation_complete_event(this);
        m_progress_animation_started_at = 0f;
    }

    public void set_progress_dot_location(int index, Vector3 location)
    {
        // Ignores indices that fail the range check, and every call after destroy_dots.
        if(m_progress_dots != null && MathHelper.within(index, 0, m_progress_dots.Length))
            m_progress_dots[index].transform.localPosition = location;
    }
}
