/*
 * Shows one progress pip as empty or filled and animates it filling through a blur tween.
 */
using UnityEngine;

using System.Collections;

public class PuzzleMapProgressDot : MonoBehaviour
{
    [SerializeField] private GameObject m_pip_empty;
    [SerializeField] private GameObject m_pip_fill;
    [SerializeField] private UITweener m_pip_blur;

    /// <summary>
    /// Whatever the fill state, the blur starts hidden.
    /// </summary>
    public void init(bool filled)
    {
        set_pip_filled(filled);
        UnityHelper.set_active_and_tag(m_pip_blur.gameObject, false);
    }

    private void set_pip_filled(bool filled)
    {
        UnityHelper.set_active_and_tag(m_pip_empty, !filled);
        UnityHelper.set_active_and_tag(m_pip_fill, filled);
    }

    public void play_animation()
    {
        UnityHelper.set_active_and_tag(m_pip_blur.gameObject, true);
        StartCoroutine(play_after_frame());
    }

    private IEnumerator play_after_frame()
    {
        // wait for the blur to be shown on screen(next frame) before the animation plays
        yield return new WaitForEndOfFrame();
        m_pip_blur.PlayForward();
    }

    /// <summary>
    /// Hides the blur and leaves the pip filled, the same end state that init(true) gives.
    /// </summary>
    public void animation_finished()
    {
        UnityHelper.set_active_and_tag(m_pip_blur.gameObject, false);
        set_pip_filled(true);
    }
}
