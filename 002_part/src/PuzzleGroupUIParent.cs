/*
 * Builds and manages one page type of puzzle group buttons on a snap drag panel. init stores the
 * main screen, sizes the panel from the total group count and registers with
 * PuzzleGroupStyleSelector, then starts create_puzzle_pages if active, leaving OnEnable to start
 * it otherwise. That coroutine subscribes to progress events, instantiates the UIPuzzlePage
 * objects one second apart, hands them to the panel, jumps toward the page of the latest free
 * group and raises ui_initialize_finished_event. The listeners then route group updates to the row
 * holding the group and re-init rows when the panel reorders pages.
 */
using UnityEngine;

using System;
using System.Collections;

public class PuzzleGroupUIParent : MonoBehaviour
{
    /// <summary>
    /// Nine groups per page, three rows of three, but only three page objects are built; the
    /// panel's page count comes from the group total.
    /// </summary>
    protected const int NUMBER_OF_PAGES = 3;
    protected const int PUZZLE_GROUPS_PER_ROW = 3;
    protected const int PUZZLE_GROUP_ROWS_PER_PAGE = 3;
    protected const int PUZZLE_GROUPS_PER_PAGE = PUZZLE_GROUP_ROWS_PER_PAGE * PUZZLE_GROUPS_PER_ROW;

    /// <summary>
    /// Static, so each parent that finishes creating its pages raises it again.
    /// </summary>
    public static Action ui_initialize_finished_event = null;

    [SerializeField] private string m_page_name = string.Empty;
    [SerializeField] private UIPuzzlePage m_page_prefab;
    private UISnapDragPanel m_ui_snap_drag_panel;

    protected UIPuzzlePage[] m_pages = new UIPuzzlePage[NUMBER_OF_PAGES];
    protected MainScreen m_main_screen_reference;
    protected bool m_finished_creating_pages = false;
    protected bool m_init_finished = false;

    public virtual void init(MainScreen main_screen_ref)
    {
        m_main_screen_reference = main_screen_ref;
        m_ui_snap_drag_panel = this.gameObject.GetComponent<UISnapDragPanel>();
        // Rounds up so a partial page counts: 20 groups give ceil(20 / 9.0) = 3 pages.
        m_ui_snap_drag_panel.NumTotalPages = Mathf.CeilToInt(PuzzleGroupManager.Instance.PuzzleGroupsTotal / (float)(PUZZLE_GROUPS_PER_PAGE));

        DownloadManager4Pics.s_new_puzzle_groups_available_from_server_event += new_groups_need_to_be_added;

        if(this.gameObject.activeInHierarchy)
        {
            StartCoroutine(create_puzzle_pages());
        }

        // Set after the coroutine start; OnEnable, seeing init done but pages not created, starts
        // creation for an object that was inactive here.
        m_init_finished = true;
        PuzzleGroupStyleSelector.add_parent(this);
    }

    public IEnumerator create_puzzle_pages()
    {
        yield return new WaitForEndOfFrame();
        // Register Events
        PuzzleGroupManager.s_puzzle_completed_event += new Action<PuzzleGroup, int>(puzzle_completed_or_updated_listener);
        
        // These handlers are removed in OnDestroy.
        PuzzleGroup.s_puzzle_group_platinum_records_reset += puzzle_group_reset_listener;
        PuzzleGroup.s_puzzle_group_progress_reset += puzzle_group_reset_listener;

        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event += puzzle_group_completed_and_popup_dismissed_listener;

        for(int i = 0; i < m_pages.Length; i++)
        {
            if(this.m_pages[i] == null)
            {
                create_page(i);
                // Pages are created one per second, and the steps below run only after every
                // missing page exists.
                yield return new WaitForSeconds(1f);
            }
        }

        // Add UISnap panel listener for when the page is reordered, so that we can reselect
        // which puzzle each button opens when the pages are reordered.
        m_ui_snap_drag_panel.m_page_reordered_event += page_reordered_listener;

        // Set up the Snap Drag Panel pages
        m_ui_snap_drag_panel.SnapDragPages = this.m_pages;
        switch_to_latest_puzzle_page();

        // Enable the ScrollView after all has been initialized.
        UIScrollView scroll_view = this.gameObject.GetComponent<UIScrollView>();
        if(scroll_view)
        {
            scroll_view.enabled = true;
        }

        // OnEnable reads this flag so creation does not start again once finished.
        m_finished_creating_pages = true;

        // anyone listening for this event, just show your GUI now that we're ready.
        if(ui_initialize_finished_event != null)
        {
            ui_initialize_finished_event();
        }
    }

    private void create_page(int i)
    {
        if(m_page_prefab != null)
        {
            this.m_pages[i] = Instantiate(m_page_prefab) as UIPuzzlePage;
            // Just in case this doesn't get taken care of by UISnapDragPanel
            this.m_pages[i].transform.localPosition += (Vector3.right * i * m_ui_snap_drag_panel.PageOffset);

            this.m_pages[i].name = "UIPuzzlePage" + i;

            UnityHelper.add_child_to_parent(this.m_pages[i].gameObject, this.gameObject, true);
            this.m_pages[i].PageNumber = i;

            for(int j = 0; j < this.m_pages[i].PuzzleGroupRows.Length; j++)
            {
                // Row j of page i starts at group i * 9 + j * 3, so page 1 row 2 starts at group
                // 15.
                this.m_pages[i].PuzzleGroupRows[j].init(this.m_main_screen_reference.puzzle_group_button_clicked, (i * PUZZLE_GROUPS_PER_PAGE) + j * PUZZLE_GROUPS_PER_ROW);
            }
        }
    }

    protected virtual void OnEnable()
    {
        // In some cases the object will be enabled immediately after instantiation before it's ready to create its pages.
        if(m_init_finished && !m_finished_creating_pages)
        {
            StartCoroutine(create_puzzle_pages());
        }
        PuzzleGroupStyleSelector.refresh_pages();
    }

    protected void page_reordered_listener(UISnapDragPage page)
    {
        // The reordered page keeps its PageNumber, and its rows are re-bound to groups from that
        // number with the same formula as create_page.
        UIPuzzlePage puzzle_page = page as UIPuzzlePage;
        if(puzzle_page)
        {
            // Do all row init all over again.
            for(int j = 0; j < puzzle_page.PuzzleGroupRows.Length; j++)
            {
                puzzle_page.PuzzleGroupRows[j].init(this.m_main_screen_reference.puzzle_group_button_clicked, (puzzle_page.PageNumber * PUZZLE_GROUPS_PER_PAGE) + j * PUZZLE_GROUPS_PER_ROW);
            }
        }
    }

    private void puzzle_group_reset_listener(PuzzleGroup puzzle_group)
    {
        // Reset events carry only the group; the second parameter takes its default of 0.
        puzzle_completed_or_updated_listener(puzzle_group);
    }

    private void OnDestroy()
    {
        PuzzleGroupManager.s_puzzle_completed_event -= new Action<PuzzleGroup, int>(puzzle_completed_or_updated_listener);
        PuzzleGroup.s_puzzle_group_platinum_records_reset -= puzzle_group_reset_listener;
        PuzzleGroup.s_puzzle_group_progress_reset -= puzzle_group_reset_listener;
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event -= puzzle_group_completed_and_popup_dismissed_listener;
    }

    private void puzzle_completed_or_updated_listener(PuzzleGroup puzzle_group, int wrong_guess_count = 0)
    {
        // Only the parent that is the selector's current page responds, and the search ends at the
        // first row that holds the group.
        if(puzzle_group != null && PuzzleGroupStyleSelector.GetCurrentPage == this)
        {
            for(int i = 0; i < m_pages.Length; i++)
            {
                for(int j = 0; j < m_pages[i].PuzzleGroupRows.Length; j++)
                {
                    if(m_pages[i].PuzzleGroupRows[j].try_update_puzzle_group(puzzle_group))
                    {
                        m_pages[i].PuzzleGroupRows[j].set_show_completed_banners();
                        return;
                    }
                }
            }
        }
    }

    public void switch_to_latest_puzzle_page()
    {
        // Page index of the latest free group: 10 completed gives floor(10 / 9) = 1.
        int page_of_latest_puzzle = Mathf.FloorToInt((float)PuzzleGroupManager.FreePuzzleGroupsCompleted / (float)PUZZLE_GROUPS_PER_PAGE); 

        // Steps one page at a time from the current page up to that page; if the panel is already
        // past it, nothing moves.
        for(int i = m_ui_snap_drag_panel.CurrentPage; i <= page_of_latest_puzzle; i++)
        {
            m_ui_snap_drag_panel.go_to_page(i);
        }
    }

    private void puzzle_group_completed_and_popup_dismissed_listener()
    {
        // Once no groups remain before platinum, the platinum tutorial shows and every row of
        // every created page refreshes its banners.
        if(PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0)
        {
            PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.PlatinumRecords);
            for(int i = 0; i < m_pages.Length; i++)
            {
                if(m_pages[i] != null)
                {
                    for(int j = 0; j < m_pages[i].PuzzleGroupRows.Length; j++)
                    {
                        m_pages[i].PuzzleGroupRows[j].set_show_completed_banners();
                    }
                }
            }
        }
    }

    protected void new_groups_need_to_be_added()
    {
        // Recomputes the page count when the server reports new groups, with the same rounding as
        // init.
        m_ui_snap_drag_panel.NumTotalPages = Mathf.CeilToInt(PuzzleGroupManager.Instance.PuzzleGroupsTotal / (float)(PUZZLE_GROUPS_PER_PAGE));
    }

    public string PageName
    {
        get { return m_page_name; }
    }

    public virtual void show_page_selection_dots(bool show)
    {
        m_ui_snap_drag_panel.show_indicators(show);
    }

    public virtual void go_to_next_page()
    {
        m_ui_snap_drag_panel.next_page(null);
    }

    public virtual void go_to_prev_page()
    {
        m_ui_snap_drag_panel.last_page(null);
    }
}
