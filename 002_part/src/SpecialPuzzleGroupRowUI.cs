/*
 * Fills one row of special puzzle group buttons from PuzzleGroupManager and keeps each button's
 * progress current. init binds button i to group start_index + i. When no group exists at that
 * index it hides the button, and when one does it hides the matching coming-soon object. It then
 * subscribes the row to the static unlock, completion and timer events. The parent calls
 * try_update_puzzle_group on row after row until one reports that it owns the changed group, then
 * calls set_show_completed_banners on that row.
 */
using System;
using UnityEngine;

public class SpecialPuzzleGroupRowUI : PuzzleGroupRowUI
{
    /// <summary>
    /// Indexed in parallel with m_puzzle_group_buttons, so it needs an entry for each button.
    /// </summary>
    [SerializeField]
    private GameObject[] m_special_coming_soon_objects;

    override public void init(System.Action<UIActionButton> button_pressed_event, int start_index)
    {
        for (int i = 0; i < m_puzzle_group_buttons.Length; ++i)
        {
            // For example, with start_index 6 the third button (i = 2) looks up group 8.
            int puzzle_group_index = start_index + i;
            PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.get_puzzle_pack_group(puzzle_group_index);

            if (puzzle_group != null)
            {
                m_puzzle_group_buttons[i].init(button_pressed_event, puzzle_group_index);
                UnityHelper.set_active_and_tag(m_special_coming_soon_objects[i].gameObject, false, "Untagged", "Keep Off");
            }
            else
            {
                // With no group at this index, the button itself is hidden and tagged "Keep Off".
                UnityHelper.set_active_and_tag(m_puzzle_group_buttons[i].gameObject, false, "Untagged", "Keep Off");
            }
        }

        if (m_unlock_particle_effect != null)
        {
            m_unlock_particle_effect.Clear();
        }

        // Each handler is removed before it is added, so calling init twice on one row keeps one
        // copy.
        PuzzleGroup.s_puzzle_group_unlocked -= puzzle_group_unlocked_listener;
        PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked_listener;
        PuzzleGroupManager.s_puzzle_group_completed_event -= puzzle_group_completed_listener;
        PuzzleGroupManager.s_puzzle_group_completed_event += puzzle_group_completed_listener;
        PuzzleGroup.s_puzzle_group_timer_started -= puzzle_group_timer_started_listener;
        PuzzleGroup.s_puzzle_group_timer_started += puzzle_group_timer_started_listener;
    }

    override public bool try_update_puzzle_group(PuzzleGroup puzzle_group)
    {
        for (int i = 0; i < m_puzzle_group_buttons.Length; ++i)
        {
            // Finds the button bound to the changed group. The first match is updated and the
            // search stops, and the true result tells the caller to stop searching other rows.
            if (m_puzzle_group_buttons[i].PuzzleGroup == puzzle_group)
            {
                // The as cast expects every button in a special row to be a
                // UISpecialPuzzleGroupSelectButton; any other type yields null here.
                UISpecialPuzzleGroupSelectButton special_ui_select_button = (m_puzzle_group_buttons[i] as UISpecialPuzzleGroupSelectButton);
                special_ui_select_button.update_progress(puzzle_group.IsPlatinumMode, 
                                                         puzzle_group.NumberOfPuzzlesCompleted,
                                                         puzzle_group.TotalNumberOfPuzzles);
                return true;
            }
        }

        // False means no button in this row holds the group, so the caller moves on to the next
        // row.
        return false;
    }

    override public void set_show_completed_banners()
    {
        for (int i = 0; i < m_puzzle_group_buttons.Length; ++i)
        {
            // Skips slots whose button or bound group is null.
            if (m_puzzle_group_buttons[i] != null && m_puzzle_group_buttons[i].PuzzleGroup != null)
            {
                m_puzzle_group_buttons[i].set_show_completed_banner();
            }
        }
    }

    public void refresh_ui()
    {
        for (int i = 0; i < m_puzzle_group_buttons.Length; ++i)
        {
            // Same null filtering as the banner pass, applied before the cast.
            if (m_puzzle_group_buttons[i] != null && m_puzzle_group_buttons[i].PuzzleGroup != null)
            {
                UISpecialPuzzleGroupSelectButton special_ui_select_button = (m_puzzle_group_buttons[i] as UISpecialPuzzleGroupSelectButton);
                special_ui_select_button.refresh_ui();
            }
        }
    }
}
