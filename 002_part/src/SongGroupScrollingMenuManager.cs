/*
 * Builds the data for a scrolling list of puzzle groups: three placeholder entries, then each
 * regular group, with a special pack group inserted at fixed intervals, all sorted by weight. init
 * stores the main screen whose click handler every entry uses, subscribes to unlock and completion
 * events, and builds the list once. Each rebuild also refills the manager's vertical group list
 * and snaps the scroll position, either to the last opened group from save data or to just past
 * the previous scroll index.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// PuzzleGroup list menu tab.
/// </summary>
public class SongGroupScrollingMenuManager : ScreenScrollable
{
    /// <summary>
    /// Number of placeholder entries at the start of the list.
    /// </summary>
    public const int GROUP_BUFFER_SIZE = 3;
    
    #region VARIABLES

    [SerializeField]
    private UIGrid m_grid_buttons = null;

    /// <summary>
    /// Set by init and null until then, which OnEnable uses to skip rebuilding.
    /// </summary>
    private MainScreen m_main_screen_reference;
    
    #endregion

    /// <summary>
    /// Retrieves UI data for the main menu.
    /// </summary>
    protected override ISortable[] fetch_data()
    {
        int index = 0;
        int special_index = 0;
        // Sized for all groups plus the placeholders; slots are filled by the running index, so a
        // special group takes the slot right after the regular group that triggered it.
        WidgetScrollableSongGroup.WidgetData[] data = new WidgetScrollableSongGroup.WidgetData[(PuzzleGroupManager.Instance.AllPuzzleGroupsTotal + GROUP_BUFFER_SIZE)];

        for (int i = 0; i < GROUP_BUFFER_SIZE; i++)
        {
            // Placeholders reuse group 0, get display indices -3 to -1 and group index 0, and are
            // the only entries with the last flag set.
            data[index] = new WidgetScrollableSongGroup.WidgetData(
                m_main_screen_reference.puzzle_scroll_list_button_clicked,
                PuzzleGroupManager.Instance.get_puzzle_group(0),
                index,
                index - GROUP_BUFFER_SIZE,
                false,
                0,
                true);

            index += 1;
        }

        for (int i = 0; i < PuzzleGroupManager.Instance.PuzzleGroupsTotal; i++)
        {
            data[index] = new WidgetScrollableSongGroup.WidgetData(
                m_main_screen_reference.puzzle_scroll_list_button_clicked,
                PuzzleGroupManager.Instance.get_puzzle_group(i),
                index,
                index - GROUP_BUFFER_SIZE,
                false,
                i,
                false);

            index += 1;

            // With three placeholders, group 4 brings index to 8, and 8 + 1 + 3 = 12 is a multiple
            // of 6, so special 0 goes in slot 8; later specials land in slots 14, 20 and so on,
            // one after every five regular groups, until none remain.
            if (PuzzleGroupManager.Instance.SpecialPuzzleGroupsTotal > special_index && (index + 1 + GROUP_BUFFER_SIZE) % 6 == 0)
            {
                // Ex: Setlists, Groups, Groups, Setlists, Groups, Groups etc.
                data[index] = new WidgetScrollableSongGroup.WidgetData(
                    m_main_screen_reference.puzzle_scroll_list_button_clicked,
                    PuzzleGroupManager.Instance.get_puzzle_pack_group(special_index),
                    index,
                    index - GROUP_BUFFER_SIZE,
                    true,
                    special_index,
                    false);

                special_index++;
                index++;
            }
        }

        // The final order comes from SortWeight with name tie-breaks, not from the fill order
        // above.
        data.sort(SortType.Weight);

        return data;
    }

    /// <summary>
    /// Initializer
    /// </summary>
    /// <param name="main_screen_ref"></param>
    public void init(MainScreen main_screen_ref)
    {
        m_main_screen_reference = main_screen_ref;

        PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked_listener;
        PuzzleGroupManager.s_all_puzzle_groups_unlocked += all_puzzle_groups_unlocked_listener;
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event += puzzle_group_completed_and_popup_dismissed_listener;

        refresh_and_rebuild_menu();
    }

    /// <summary>
    /// If the current puzzle group is different than that which is being shown, then update the list.
    /// </summary>
    public void refresh_and_rebuild_menu(bool jump_to_index=true)
    {
        if (!this.isActiveAndEnabled)
        {
            return;
        }

        // Captured before the rebuild so the non-jumping path can snap relative to where the list
        // was.
        int current_index = m_scrollable_base.ScrollIndex;
        m_grid_buttons.Reposition();
        ISortable[] data = fetch_data();
        m_scrollable_base.rebuild(data);

        // Replaced on every rebuild and filled in sorted order; placeholders add their group too.
        PuzzleGroupManager.Instance.m_vertical_list_of_groups = new List<PuzzleGroup>();

        foreach (ISortable element in data)
        {
            WidgetScrollableSongGroup.WidgetData group_data = element as WidgetScrollableSongGroup.WidgetData;
            if (group_data != null)
            {
                PuzzleGroupManager.Instance.m_vertical_list_of_groups.Add(group_data.PuzzleGroup);
            }
        }

        if (jump_to_index)
        {
            int group_index = SaveSystem.get_int("MS::LastOpenedGroup", 0);
            bool is_special = SaveSystem.get_bool("MS::LastOpenedSpecial", false);

            if (is_special)
            {
                // Turns the saved group number into a slot: special group 1 maps to 11, and a
                // regular group gains one slot per five groups, so group 7 maps to 7 + 1 = 8.
                group_index = (group_index * 6) + 5;
            }
            else
            {
                group_index = group_index + (group_index / 5);
            }

            // An out-of-range slot leaves the scroll position as the rebuild left it.
            if (group_index < m_scrollable_base.Data.Length)
            {
                m_scrollable_base.snap_to_data(m_scrollable_base.Data[group_index]);
            }
        }
        else
        {
            m_scrollable_base.snap_to_index(current_index + 1);
        }
    }

    /// <summary>
    /// Rebuild the list whenever the screen is enabled, once init has run
    /// </summary>
    protected virtual void OnEnable()
    {
        // Fail fast for the init-hasn't-been-called frame...
        if(m_main_screen_reference == null)
        {
            // Before init there is no main screen to take the click handlers, so no data can be
            // built.
            return;
        }

        // Screen shows before MainScreen calls init
        refresh_and_rebuild_menu(true);
    }

    private void puzzle_group_completed_event_listener(PuzzleGroup puzzle_group)
    {
        refresh_and_rebuild_menu();
    }

    private void puzzle_group_unlocked_listener(PuzzleGroup puzzle_group, PuzzleGroup.GroupUnlockMethod unlock_method, int coins_spent)
    {
        SoundManager.play_sound_static(SoundItem.SoundEnum.UNLOCK_GROUP, 0.0f);

        // The sound plays for every unlock, but these purchase unlocks skip the rebuild; other
        // unlocks rebuild without jumping to the saved group.
        if (unlock_method == PuzzleGroup.GroupUnlockMethod.RemoveTimersIAP
            || unlock_method == PuzzleGroup.GroupUnlockMethod.NewBuyerIAP
            || unlock_method == PuzzleGroup.GroupUnlockMethod.UnlockAllGroupsIAP
            || unlock_method == PuzzleGroup.GroupUnlockMethod.UnlockSetlistsIAP)
        {
            return;
        }
        else
        {
            refresh_and_rebuild_menu(false);
        }
    }

    private void all_puzzle_groups_unlocked_listener()
    {
        refresh_and_rebuild_menu(false);
    }

    private void puzzle_group_completed_and_popup_dismissed_listener()
    {
        refresh_and_rebuild_menu();

        // Shown after the rebuild once no groups remain before platinum, meaning the count is zero
        // or below.
        if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0)
        {
            PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.PuzzleMapStarFeature);
        }
    }
}
