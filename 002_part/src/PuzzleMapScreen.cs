/*
 * Presents puzzle groups on sliding map pages whose spawn points, buttons and progress dots are
 * placed from a MapLayout chosen by page number. Two page objects exist, one for even and one for
 * odd pages. A page change reuses the object of the new parity, places it beside the visible one,
 * rebinds its buttons through set_up_page and slides the spawn root. init subscribes to group and
 * arrow events and builds the starting page. Non-platinum group completions animate the matching
 * slot, or wait until set_up_page binds the buttons; finishing a page's last slot queues an
 * automatic advance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleMapScreen : MonoBehaviour
{
    [SerializeField]
    private PuzzleMapButton m_group_select_button_prefab;
    [SerializeField]
    private PuzzleMapButton m_mystery_box_button_prefab;
    [SerializeField]
    private PuzzleSpawnPoint m_puzzle_spawn_point_prefab;
    [SerializeField]
    private GameObject m_spawn_location;
    [SerializeField]
    private UIActionButton m_next_page_button;
    [SerializeField]
    private UIActionButton m_last_page_button;
    [SerializeField]
    private List<MapLayout> m_puzzle_spawning_layouts;
    private const float ARROW_Y_OFFSET = 45f;
    private const float TIME_BEFORE_PAGE_CHANGE = 1.0f;

    /// <summary>
    /// Even pages live under m_puzzle_page0 and odd pages under m_puzzle_page1. A page object is
    /// built only while its parity slot is still null; after that it is moved and rebound.
    /// </summary>
    private PuzzlePageParent m_puzzle_page0;
    private PuzzlePageParent m_puzzle_page1;

    private MainScreen m_main_screen_reference;
    /// <summary>
    /// Stays false until set_up_page has run once. Completions that arrive earlier are deferred,
    /// and OnEnable uses this flag to finish a setup that init could not start while inactive.
    /// </summary>
    private bool m_finished_creating_page;
    private bool m_init_finished;
    private bool m_platinum_enabled;
    /// <summary>
    /// Set when the last slot's animation ends on a page that is not the last. Only OnEnable reads
    /// it, and it then advances automatically.
    /// </summary>
    private bool m_switching_pages;
    private int m_current_page;
    /// <summary>
    /// Holds at most one group whose completion arrived before the page was set up; a later event
    /// overwrites it.
    /// </summary>
    private PuzzleGroup m_tried_to_play_animation_for_group;

    /// <summary>
    /// Pages 0 to 17 each show five regular groups plus, in their last slot, the special pack whose
    /// index equals the page number. Later pages show six regular groups.
    /// </summary>
    public const int NUMBER_OF_SPECIAL_GROUPS = 18;
    public const int NUMBER_OF_GROUPS_PER_PAGE = 6;

    public int CurrentPage
    {
        get
        {
            return m_current_page;
        }
        private set
        {
            // Negative values are ignored, so decrementing from page 0 leaves the page at 0.
            if(value >= 0)
                m_current_page = value;
        }
    }

    public bool SwitchPagesAnimationPlaying
    {
        get; private set;
    }

    private PuzzleSpawnPoint[] CurrentSpawnPointPage
    {
        get
        {
            return (CurrentPage % 2 == 0) ? m_puzzle_page0.PuzzleSpawnPoints : m_puzzle_page1.PuzzleSpawnPoints;
        }
    }

    private PuzzlePageParent CurrentSpawnPageParent
    {
        get
        {
            return (CurrentPage % 2 == 0) ? m_puzzle_page0 : m_puzzle_page1;
        }
        set
        {
            if (CurrentPage % 2 == 0)
                m_puzzle_page0 = value;
            else
                m_puzzle_page1 = value;
        }
    }

    /// <summary>
    /// This is the other parity's page. During a switch it is still the one on screen, because
    /// CurrentPage has already changed.
    /// </summary>
    private PuzzlePageParent LastSpawnPageParent
    {
        get
        {
            return (CurrentPage % 2 != 0) ? m_puzzle_page0 : m_puzzle_page1;
        }
    }

    private bool OnLastPage
    {
        get
        {
            // True when at most six groups remain past the page's last group index. With 120
            // groups, page 19 ends at group 101 and 19 remain, so it is not the last page.
            return PuzzleGroupManager.Instance.PuzzleGroupsTotal - get_last_group_on_page(CurrentPage) <= NUMBER_OF_GROUPS_PER_PAGE;
        }
    }

    public void init(MainScreen main_screen_ref)
    {
        m_main_screen_reference = main_screen_ref;

        // Opens on the page reached from the number of completed groups; see
        // get_page_for_group_number.
        CurrentPage = get_page_for_group_number(PuzzleGroupManager.PuzzleGroupsCompleted);
        PuzzleGroupManager.s_puzzle_completed_event += puzzle_completed_or_updated_listener;
        PuzzleGroupManager.s_puzzle_group_completed_event += puzzle_group_completed_event_listener;
        PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked_listener;
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event += puzzle_group_completed_and_popup_dismissed_listener;
        m_next_page_button.m_button_clicked_event += next_button_clicked_listener;
        m_last_page_button.m_button_clicked_event += last_button_clicked_listener;
        // The starting page is built at offset 0, but its buttons are bound only at end of frame.
        // When the object is inactive now, OnEnable does the binding instead.
        create_puzzle_page(0f);
        if (gameObject.activeInHierarchy)
            StartCoroutine(set_up_page_at_the_end_of_frame(true));
        m_init_finished = true;
        // Captured here so puzzle_animation_complete can tell when platinum becomes available
        // during this session and reveal the stars once.
        m_platinum_enabled = PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0;
    }

    protected virtual void OnEnable()
    {
        // Completes the deferred first setup when init ran while the screen was inactive.
        if (m_init_finished && !m_finished_creating_page)
        {
            set_up_page();
            set_up_arrows();
        }         
        // Consumes the advance queued by the last slot's animation. The arrows stay hidden, and
        // the next-page handler runs after TIME_BEFORE_PAGE_CHANGE.
        if (m_switching_pages)
        {
            m_switching_pages = false;
            UnityHelper.set_active_and_tag(m_last_page_button.gameObject, false, "Untagged", "Keep Off");
            UnityHelper.set_active_and_tag(m_next_page_button.gameObject, false, "Untagged", "Keep Off");
            StartCoroutine(switch_to_next_page_after_time(TIME_BEFORE_PAGE_CHANGE));
        }
    }

    /// <summary>
    /// Builds a page object for CurrentPage at the given horizontal offset, with one spawn point
    /// and a fresh button for each button location of the chosen layout, and stores it in the
    /// parity slot. Groups are bound later by set_up_page.
    /// </summary>
    private void create_puzzle_page(float offset)
    {
        int current_puzzle_map_layout_index = CurrentPage % m_puzzle_spawning_layouts.Count;
        GameObject puzzle_parent = new GameObject("PuzzleParent" + (CurrentPage % 2).ToString("00"));
        puzzle_parent.layer = gameObject.layer;
        UnityHelper.add_child_to_parent(puzzle_parent, m_spawn_location, false);
        puzzle_parent.transform.localPosition = Vector3.right * offset;
        PuzzlePageParent puzzle_page_parent = puzzle_parent.AddComponent<PuzzlePageParent>();

        puzzle_page_parent.PuzzleSpawnPoints = new PuzzleSpawnPoint[m_puzzle_spawning_layouts[current_puzzle_map_layout_index].m_button_locations.Length];
        for(int i = 0; i < puzzle_page_parent.PuzzleSpawnPoints.Length; i++)
        {
            puzzle_page_parent.PuzzleSpawnPoints[i] = Instantiate(m_puzzle_spawn_point_prefab) as PuzzleSpawnPoint;
            UnityHelper.add_child_to_parent(puzzle_page_parent.PuzzleSpawnPoints[i].gameObject, puzzle_parent, false);

            set_up_puzzle_spawn_point(puzzle_page_parent.PuzzleSpawnPoints, i, current_puzzle_map_layout_index);
            
            PuzzleMapButton button;
            // On special pages the last slot gets the mystery box prefab. If this object is later
            // reused for a page of the other kind, set_up_page swaps the prefab.
            if (i == puzzle_page_parent.PuzzleSpawnPoints.Length - 1 && CurrentPage < NUMBER_OF_SPECIAL_GROUPS)
                button = Instantiate(m_mystery_box_button_prefab) as PuzzleMapButton;
            else
                button = Instantiate(m_group_select_button_prefab) as PuzzleMapButton;

            UnityHelper.add_child_to_parent(button.gameObject, puzzle_page_parent.PuzzleSpawnPoints[i].gameObject, false);

            puzzle_page_parent.PuzzleSpawnPoints[i].PuzzleMapButton = button;
        }

        CurrentSpawnPageParent = puzzle_page_parent;
    }

    /// <summary>
    /// Places one slot and its progress dots from the layout. set_progress_dot_location ignores dot
    /// indices the spawn point cannot hold.
    /// </summary>
    private void set_up_puzzle_spawn_point(PuzzleSpawnPoint[] page_puzzle_spawn_points, int button_index, int puzzle_page_index)
    {
        page_puzzle_spawn_points[button_index].transform.localPosition = m_puzzle_spawning_layouts[puzzle_page_index].m_button_locations[button_index];
        
        Vector3[] progress_dot_locations = m_puzzle_spawning_layouts[puzzle_page_index].m_dots[button_index].m_dot_locations;
        for (int j = 0; j < progress_dot_locations.Length; j++)
            page_puzzle_spawn_points[button_index].set_progress_dot_location(j, progress_dot_locations[j]);
    }

    /// <summary>
    /// Arrows are set only when asked, because page switches set them after the slide finishes.
    /// </summary>
    private IEnumerator set_up_page_at_the_end_of_frame(bool set_arrows)
    {
        yield return new WaitForEndOfFrame();

        set_up_page();
        if (set_arrows)
            set_up_arrows();
    }

    /// <summary>
    /// Binds every slot of the current page to a group and refreshes its progress, stars, layout
    /// and state. Regular slots take i plus the page's start index, so on page 3 slots 0 to 4 get
    /// groups 15 to 19. The layout is applied again because a reused page object may last have
    /// shown a page with another layout.
    /// </summary>
    private void set_up_page()
    {
        bool play_after_tween = false;
        for (int i = 0; i < CurrentSpawnPointPage.Length; i++)
        {
            if (i == CurrentSpawnPointPage.Length - 1)
            {
                // On a special page the last slot is bound with the page number as its index and
                // the extra true argument. A button still bound to a regular group from a reused
                // page is replaced first.
                if (CurrentPage < NUMBER_OF_SPECIAL_GROUPS)
                {
                    if (CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup != null && !CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup.IsSpecialPack)
                        destroy_and_replace_button(CurrentSpawnPointPage[i], m_mystery_box_button_prefab);

                    CurrentSpawnPointPage[i].PuzzleMapButton.init(m_main_screen_reference.puzzle_map_button_clicked,
                        CurrentPage, CurrentPage, true);
                }
                else
                {
                    // On regular pages the last slot is an ordinary group slot, so a leftover
                    // special-pack button is replaced.
                    if (CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup != null && CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup.IsSpecialPack)
                        destroy_and_replace_button(CurrentSpawnPointPage[i], m_group_select_button_prefab);
                    CurrentSpawnPointPage[i].PuzzleMapButton.init(m_main_screen_reference.puzzle_map_button_clicked,
                        i + get_start_index_for_page(CurrentPage), CurrentPage);
                }

                // The last slot loses its dots, so play_progress_dot_animation on it reports
                // completion at once.
                if(CurrentSpawnPointPage[i].HasDots)
                    CurrentSpawnPointPage[i].destroy_dots();
            }
            else
            {
                CurrentSpawnPointPage[i].PuzzleMapButton.init(m_main_screen_reference.puzzle_map_button_clicked,
                    i + get_start_index_for_page(CurrentPage), CurrentPage);
            }

            PuzzleGroup puzzle_group = CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup;
            update_puzzle_complete_info(CurrentSpawnPointPage[i], puzzle_group);
            CurrentSpawnPointPage[i].PuzzleMapButton.set_platinum_stars(puzzle_group.CurrentPlatinumRecords);
            
            set_up_puzzle_spawn_point(CurrentSpawnPointPage, i, CurrentPage % m_puzzle_spawning_layouts.Count);

            // A completion that arrived before setup is replayed here. The dots start unfinished,
            // the animation plays, and the slot is forced active. play_after_tween then forces the
            // next slot inactive until puzzle_animation_complete re-evaluates the states.
            if (puzzle_group == m_tried_to_play_animation_for_group)
            {
                m_tried_to_play_animation_for_group = null;
                CurrentSpawnPointPage[i].init(false);
                play_progress_animation(puzzle_group);
                set_button_state(CurrentSpawnPointPage[i], puzzle_group, true, false);
                play_after_tween = true;
            }
            else
            {
                set_button_state(CurrentSpawnPointPage[i], puzzle_group, false, play_after_tween);
                CurrentSpawnPointPage[i].init(CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup.IsPuzzleGroupComplete);
                // Only the single slot after the animated one is held inactive.
                play_after_tween = false;
            }
        }
        m_finished_creating_page = true;
    }

    /// <summary>
    /// Destroy takes effect at the end of the frame, so the old button object briefly coexists with
    /// its replacement. The spawn point's reference switches at once.
    /// </summary>
    private void destroy_and_replace_button(PuzzleSpawnPoint spawn_point, PuzzleMapButton map_button_prefab)
    {
        Destroy(spawn_point.PuzzleMapButton.gameObject);
        spawn_point.PuzzleMapButton = Instantiate(map_button_prefab) as PuzzleMapButton;
        UnityHelper.add_child_to_parent(spawn_point.PuzzleMapButton.gameObject, spawn_point.gameObject, false);
    }

    /// <summary>
    /// The previous arrow shows on every page after 0. The next arrow shows on special pages once
    /// that page's special pack is complete, on other pages once the page's last group is complete,
    /// and never on the last page.
    /// </summary>
    private void set_up_arrows()
    {
        UnityHelper.set_active_and_tag(m_last_page_button.gameObject, CurrentPage > 0, "Untagged", "Keep Off");
        if(CurrentPage < NUMBER_OF_SPECIAL_GROUPS)
            UnityHelper.set_active_and_tag(m_next_page_button.gameObject, PuzzleGroupManager.Instance.get_puzzle_pack_group(get_last_group_on_page(CurrentPage)).IsPuzzleGroupComplete, "Untagged", "Keep Off");
        else if(!OnLastPage)
            UnityHelper.set_active_and_tag(m_next_page_button.gameObject, PuzzleGroupManager.Instance.get_puzzle_group(get_last_group_on_page(CurrentPage)).IsPuzzleGroupComplete, "Untagged", "Keep Off");
        else
            UnityHelper.set_active_and_tag(m_next_page_button.gameObject, false, "Untagged", "Keep Off");
    }

    /// <summary>
    /// The active tween plays for a forced-active slot, a locked group that can be unlocked, or an
    /// unlocked group that is unfinished. The button is enabled when it can be unlocked, is
    /// unlocked or is forced active. It shows as complete only when the group is complete and not
    /// forced active, so an animating slot does not look finished yet. force_inactive overrides
    /// both.
    /// </summary>
    private void set_button_state(PuzzleSpawnPoint puzzle_spawn_point, PuzzleGroup puzzle_group, bool force_active = false, bool force_inactive = false)
    {
        if(!force_inactive && (force_active || (puzzle_group.IsPuzzleGroupLocked && puzzle_group.CanUnlock) || (!puzzle_group.IsPuzzleGroupLocked && !puzzle_group.IsPuzzleGroupComplete)))
            puzzle_spawn_point.PuzzleMapButton.play_active_tween(true);
        else
            puzzle_spawn_point.PuzzleMapButton.play_active_tween(false);

        puzzle_spawn_point.PuzzleMapButton.set_button_state(!force_inactive && (puzzle_group.CanUnlock || !puzzle_group.IsPuzzleGroupLocked || force_active), 
            puzzle_group.IsPuzzleGroupComplete && !force_active);
    }

    #region Listeners
    /// <summary>
    /// Refreshes progress for the matching slot only; groups not on the current page are ignored.
    /// </summary>
    private void puzzle_completed_or_updated_listener(PuzzleGroup puzzle_group, int wrong_guess_count = 0)
    {
        for (int i = 0; i < CurrentSpawnPointPage.Length; i++)
        {
            if(puzzle_group == CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup)
            {
                update_puzzle_complete_info(CurrentSpawnPointPage[i], puzzle_group);
                break;
            }
        }
    }

    private void puzzle_group_completed_event_listener(PuzzleGroup puzzle_group)
    {
        // Platinum completions only update the star count; other completions animate the progress
        // dots.
        if(puzzle_group.IsPlatinumMode)
        {
            for(int i = 0; i < CurrentSpawnPointPage.Length; i++)
            {
                if(CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup == puzzle_group)
                {
                    CurrentSpawnPointPage[i].PuzzleMapButton.set_platinum_stars(puzzle_group.CurrentPlatinumRecords);
                    break;
                }
            }
        }
        else
        {
            // Before setup the buttons are not bound, so the group is kept for set_up_page to
            // animate.
            if (!m_finished_creating_page)
            {
                m_tried_to_play_animation_for_group = puzzle_group;
                return;
            }
            play_progress_animation(puzzle_group);
        }
    }

    /// <summary>
    /// Finds the group's slot, shows its stars, subscribes puzzle_animation_complete and starts the
    /// dots. If the group is not on the current page, nothing happens.
    /// </summary>
    private void play_progress_animation(PuzzleGroup puzzle_group)
    {
        for (int i = 0; i < CurrentSpawnPointPage.Length; i++)
        {
            if (CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup == puzzle_group)
            {
                set_button_state(CurrentSpawnPointPage[i], CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup, false, false);
                CurrentSpawnPointPage[i].PuzzleMapButton.show_platinum_stars();
                CurrentSpawnPointPage[i].m_animation_complete_event += puzzle_animation_complete;
                CurrentSpawnPointPage[i].play_progress_dot_animation();
                break;
            }
        }
    }

    private void puzzle_animation_complete(PuzzleSpawnPoint puzzle_spawn_point)
    {
        // Unsubscribing keeps a later animation on the same slot from calling this handler twice.
        puzzle_spawn_point.m_animation_complete_event -= puzzle_animation_complete;
        // Reveals stars on every slot the first time platinum becomes available after init.
        if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0 && !m_platinum_enabled)
        {
            m_platinum_enabled = true;
            for (int i = 0; i < CurrentSpawnPointPage.Length; i++) 
                CurrentSpawnPointPage[i].PuzzleMapButton.show_platinum_stars();
        }
        
        // Re-evaluates slots that are playable or unlockable, which also clears the
        // forced-inactive state set during the animation.
        for(int i = 0; i < CurrentSpawnPointPage.Length; i++)
        {
            if (CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup.CanUnlock || (!CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup.IsPuzzleGroupLocked 
                            && !CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup.IsPuzzleGroupComplete))
                set_button_state(CurrentSpawnPointPage[i], CurrentSpawnPointPage[i].PuzzleMapButton.PuzzleGroup, false, false);
        }

        // When the page's last slot completes, the next OnEnable advances the page, or on the last
        // page the out-of-puzzles popup is shown.
        if (puzzle_spawn_point == CurrentSpawnPointPage[CurrentSpawnPointPage.Length - 1])
        {
            if (!OnLastPage)
                m_switching_pages = true;
            else
                PopupUIManager.Instance.show_popup(PopupBase.PopupType.OutOfPuzzles);
        }
    }

    private void update_puzzle_complete_info(PuzzleSpawnPoint puzzle_spawn_point, PuzzleGroup puzzle_group)
    {
        // For example, 3 of 12 gives 0.25. With zero puzzles the float division yields NaN or
        // infinity instead of throwing.
        puzzle_spawn_point.Progress = (float)puzzle_group.NumberOfPuzzlesCompleted/(float)puzzle_group.TotalNumberOfPuzzles;
    }

    private void puzzle_group_unlocked_listener(PuzzleGroup puzzle_group, PuzzleGroup.GroupUnlockMethod unlock_method, int coins_spent)
    {
        SoundManager.play_sound_static(SoundItem.SoundEnum.UNLOCK_GROUP, 0f);
    }

    private void puzzle_group_completed_and_popup_dismissed_listener()
    {
        if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0)
            PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.PuzzleMapStarFeature);
    }
    #endregion

    #region Arrow buttons and page related stuff
    /// <summary>
    /// Divides by six groups per page. With 120 groups in all, 20 gives page 3. When fewer than six
    /// groups remain, one is subtracted first, so 116 gives 115 / 6 = page 19.
    /// </summary>
    private int get_page_for_group_number(int group_number)
    {
        if (PuzzleGroupManager.Instance.AllPuzzleGroupsTotal - group_number >= NUMBER_OF_GROUPS_PER_PAGE)
            return group_number / NUMBER_OF_GROUPS_PER_PAGE;
        else
            return (group_number - 1) / NUMBER_OF_GROUPS_PER_PAGE;
    }

    /// <summary>
    /// Special pages hold five regular groups each, so page p starts at p * 5. Later pages hold
    /// six, so page 18 starts at 90 and page 19 at 96.
    /// </summary>
    private int get_start_index_for_page(int page)
    {
        if (page < NUMBER_OF_SPECIAL_GROUPS)
            return page * (NUMBER_OF_GROUPS_PER_PAGE - 1);
        else
            return (NUMBER_OF_SPECIAL_GROUPS * (NUMBER_OF_GROUPS_PER_PAGE - 1)) + (page - NUMBER_OF_SPECIAL_GROUPS) * NUMBER_OF_GROUPS_PER_PAGE;
    }

    /// <summary>
    /// On special pages this is the special pack index, as set_up_arrows passes it to
    /// get_puzzle_pack_group. On later pages it is the last regular group index, for example 95 for
    /// page 18.
    /// </summary>
    private int get_last_group_on_page(int page)
    {
        if (page < NUMBER_OF_SPECIAL_GROUPS)
            return page;
        else
            return (NUMBER_OF_SPECIAL_GROUPS * (NUMBER_OF_GROUPS_PER_PAGE - 1)) + (page - NUMBER_OF_SPECIAL_GROUPS + 1) * NUMBER_OF_GROUPS_PER_PAGE - 1;
    }

    private void next_button_clicked_listener(UIActionButton button)
    {
        CurrentPage++;
        // The new page is placed one page width to the right, and the spawn root slides left by
        // the same amount.
        create_and_set_up_page(PuzzlePageParent.PUZZLE_PAGE_OFFSET);
    }

    private void last_button_clicked_listener(UIActionButton button)
    {
        CurrentPage--;
        create_and_set_up_page(-PuzzlePageParent.PUZZLE_PAGE_OFFSET);
    }

    /// <summary>
    /// The page object for the new parity is built on first use and bound at end of frame. If it
    /// already exists, it is moved one offset beyond the page on screen and rebound at once. For
    /// example, going from page 1 to 2 moves page 0's object to page 1's position plus 800, and the
    /// spawn root slides 800 left.
    /// </summary>
    private void create_and_set_up_page(float offset)
    {
        if (CurrentSpawnPageParent == null)
        {
            create_puzzle_page(offset);
            StartCoroutine(set_up_page_at_the_end_of_frame(false));
        }
        else
        {
            CurrentSpawnPageParent.gameObject.transform.localPosition = LastSpawnPageParent.gameObject.transform.localPosition + Vector3.right * offset;
            set_up_page();
        }
        StartCoroutine(switch_page_animation(-offset));
    }
    #endregion

    #region Animation
    private IEnumerator switch_to_next_page_after_time(float time)
    {
        yield return new WaitForSeconds(time);
        // The handler does not read its button argument, so null is passed.
        next_button_clicked_listener(null);
    }

    /// <summary>
    /// Slides the spawn root by offset over PAGE_SHIFT_TIME while both arrows are hidden. t grows
    /// by elapsed time divided by that duration, so with 1 second t equals seconds elapsed.
    /// </summary>
    private IEnumerator switch_page_animation(float offset)
    {
        SwitchPagesAnimationPlaying = true;

        m_next_page_button.gameObject.SetActive(false);
        m_last_page_button.gameObject.SetActive(false);

        float inverse_time = 1f/PuzzlePageParent.PAGE_SHIFT_TIME;
        
        Vector3 start_position = m_spawn_location.transform.localPosition;
        float t = 0;
        while (t < 1f)
        {
            m_spawn_location.transform.localPosition = Vector3.Lerp(start_position, start_position + Vector3.right * offset, t);
            yield return new WaitForEndOfFrame();
            t += Time.deltaTime*inverse_time;
        }
        // The loop can end with the last Lerp short of the target, so the final position is set
        // exactly.
        m_spawn_location.transform.localPosition = start_position + Vector3.right * offset;

        set_up_arrows();

        SwitchPagesAnimationPlaying = false;
    }
    #endregion

    #region classes
    /// <summary>
    /// One page layout: a local position for each slot, and a parallel array of dot positions
    /// indexed by the same slot.
    /// </summary>
    [System.Serializable]
    public class MapLayout
    {
        public Vector3[] m_button_locations;
        public DotLocations[] m_dots;
    }

    [System.Serializable]
    public class DotLocations
    {
        public Vector3[] m_dot_locations;
    }
    #endregion
}
