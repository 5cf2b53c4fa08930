/*
 * Shows or hides a previous or next page arrow. It starts hidden, and once the puzzle group UI
 * finishes initializing it shows a next arrow and hides a previous one, then follows page changes.
 * A previous arrow hides on the first page and a next arrow on the final page. Hiding and showing
 * both go through UnityHelper.set_active_and_tag with the same two tags.
 */
using UnityEngine;

public class PageSelectionArrowButton : MonoBehaviour
{
    // declarations

    [SerializeField]
    private bool m_is_prev_button = false;

    [SerializeField]
    private bool m_is_next_button = false;

    // Unity methods.

    public void Start()
    {
        PuzzleGroupUIParent.ui_initialize_finished_event += ui_initialize_finished_listener;

        UnityHelper.set_active_and_tag(gameObject, false, "Untagged", "Keep Off");
    }

    public void OnDestroy()
    {
        PuzzleGroupUIParent.ui_initialize_finished_event -= ui_initialize_finished_listener;
        // Removing a handler that was never added has no effect, so this is harmless if
        // initialization never finished.
        UISnapDragPanel.s_drag_panel_ui_page_changed -= page_changed_listener;
    }

    // Event methods.

    public void page_changed_listener(bool first_page_hit, bool final_page_hit)
    {
        // E.g. a next arrow on the final page gets false and hides, while a button with neither
        // flag set always shows.
        UnityHelper.set_active_and_tag(gameObject, !(m_is_prev_button && first_page_hit || m_is_next_button && final_page_hit), "Untagged", "Keep Off");
    }

    public void ui_initialize_finished_listener()
    {
        UnityHelper.set_active_and_tag(gameObject, !m_is_prev_button, "Untagged", "Keep Off");

        // Removing before adding keeps a repeated initialize event from subscribing the listener
        // twice.
        UISnapDragPanel.s_drag_panel_ui_page_changed -= page_changed_listener;
        UISnapDragPanel.s_drag_panel_ui_page_changed += page_changed_listener;
    }
}
