/*
 * Builds and maintains the scrolling pages of special puzzle groups. init stores the main screen,
 * sizes the snap-drag panel from the special group count, subscribes to new-group and purchase
 * events, and deactivates the object. Page building runs in special_create_puzzle_pages, which can
 * start from init, OnEnable or new_groups_need_to_be_added. It creates at most
 * NUMBER_OF_SPECIAL_PAGES pages and initialises their rows. Progress, reset and completion events
 * are routed to the rows that own the affected group, and OnDestroy removes every static
 * subscription.
 */
using System.Collections;
using UnityEngine;

public class SpecialPuzzleGroupUIParent : PuzzleGroupUIParent
{
    /// <summary>
    /// Caps how many pages are ever built, whatever NumTotalPages says; the page loops stop at the
    /// smaller of the two.
    /// </summary>
    protected const int NUMBER_OF_SPECIAL_PAGES = 3;

    [SerializeField]
    private UIPuzzlePage m_special_page_prefab;

    // Used by Special Puzzle Groups
    private UIPuzzlePage[] m_special_pages = new UIPuzzlePage[NUMBER_OF_SPECIAL_PAGES];
    private UISnapDragPanel m_special_ui_snap_drag_panel;

    override public void init(MainScreen main_screen_ref)
    {
        m_main_screen_reference = main_screen_ref;
        // The panel must be fetched before the page count is written to it. The float cast makes
        // the division round up: if PUZZLE_GROUPS_PER_PAGE were 9, 20 groups would give ceil(2.22)
        // = 3 pages.
        m_special_ui_snap_drag_panel = this.gameObject.GetComponent<UISnapDragPanel>();

        //update the number of total pages
        m_special_ui_snap_drag_panel.NumTotalPages = Mathf.CeilToInt((float)PuzzleGroupManager.Instance.SpecialPuzzleGroupsTotal / PUZZLE_GROUPS_PER_PAGE);

        // Lets later server downloads grow the page count; removed again in OnDestroy.
        DownloadManager4Pics.s_new_puzzle_groups_available_from_server_event += new_groups_need_to_be_added;

        if (gameObject.activeInHierarchy)
        {
            // Coroutines run only on active objects, so page building starts here only when the
            // object is active.
            StartCoroutine(special_create_puzzle_pages());
        }

        // Set before deactivating, because OnEnable rebuilds pages only after init has run.
        m_init_finished = true;

        PuzzleGroupStyleSelector.add_parent(this);

        // Deactivating also halts any coroutine just started on this object, so page building
        // resumes from OnEnable while m_finished_creating_pages is not set.
        gameObject.SetActive(false);

        IAPOfferUnlockPremiumSetlists.s_purchase_completed_event += refresh_ui;
    }

    public IEnumerator special_create_puzzle_pages()
    {
        // Waiting for the end of frame lets the rest of the current frame finish before any page
        // is built.
        yield return new WaitForEndOfFrame();

        //setup events
        PuzzleGroupManager.s_puzzle_completed_event += special_puzzle_completed_or_updated_listener;
        PuzzleGroup.s_puzzle_group_platinum_records_reset += special_puzzle_group_reset_listener;
        PuzzleGroup.s_puzzle_group_progress_reset += special_puzzle_group_reset_listener;
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event += special_puzzle_group_completed_and_popup_dismissed_listener;

        // Builds only the missing slots, up to the smaller of the array size and NumTotalPages, so
        // a rerun after new groups arrive adds just the new pages. With 2 total pages, slots 0 and
        // 1 are built and slot 2 stays null.
        for (int i = 0; i < m_special_pages.Length && i < m_special_ui_snap_drag_panel.NumTotalPages; ++i)
        {
            if (m_special_pages[i] == null)
            {
                special_create_page(i);
                // wait for a delay so we have a slow even drop down effect
                yield return new WaitForSeconds(0.5f);
            }
        }

        //make sure ui panel knows about these panels
        m_special_ui_snap_drag_panel.m_page_reordered_event += page_reordered_listener;
        // The panel receives the whole array, including any null slots beyond NumTotalPages.
        m_special_ui_snap_drag_panel.SnapDragPages = m_special_pages;

        UIScrollView scroll_view = this.gameObject.GetComponent<UIScrollView>();
        if (scroll_view)
        {
            // The scroll view is enabled only after the pages exist.
            scroll_view.enabled = true;
        }

        // Marks building as done so OnEnable won't start it again, then notifies listeners.
        m_finished_creating_pages = true;

        if (ui_initialize_finished_event != null)
        {
            ui_initialize_finished_event();
        }
    }

    private void special_create_page(int i)
    {
        // Without a prefab the slot stays null, and every later loop skips it.
        if (m_special_page_prefab != null)
        {
            m_special_pages[i] = (UIPuzzlePage)Instantiate(m_special_page_prefab);
            // Each page is shifted right by its index times the panel's PageOffset, so page 2 sits
            // two offsets from page 0.
            m_special_pages[i].transform.localPosition += Vector3.right * (float)i * m_special_ui_snap_drag_panel.PageOffset;
            m_special_pages[i].name = "UIPuzzlePage" + i.ToString();
            UnityHelper.add_child_to_parent(m_special_pages[i].gameObject, this.gameObject, true);
            m_special_pages[i].PageNumber = i;

            //init the rows of puzzle groups, each row has a certain number of buttons
            for (int j = 0; j < m_special_pages[i].PuzzleGroupRows.Length; ++j)
            {
                // Each row gets the index of its first group: row j of page i starts at i *
                // PUZZLE_GROUPS_PER_PAGE + j * PUZZLE_GROUPS_PER_ROW.
                m_special_pages[i].PuzzleGroupRows[j].init(m_main_screen_reference.puzzle_group_button_clicked, (i * PUZZLE_GROUPS_PER_PAGE) + (j * PUZZLE_GROUPS_PER_ROW));
            }
        }
    }

    private void special_puzzle_group_reset_listener(PuzzleGroup puzzle_group)
    {
        // Reset events carry only the group, so they reuse the progress listener with its default
        // wrong_guess_count.
        special_puzzle_completed_or_updated_listener(puzzle_group);
    }

    private void OnDestroy()
    {
        // These static events would keep calling into this destroyed object, so each subscription
        // made in init or during page building is removed.
        DownloadManager4Pics.s_new_puzzle_groups_available_from_server_event -= new_groups_need_to_be_added;
        IAPOfferUnlockPremiumSetlists.s_purchase_completed_event -= refresh_ui;
        PuzzleGroupManager.s_puzzle_completed_event -= special_puzzle_completed_or_updated_listener;
        PuzzleGroup.s_puzzle_group_platinum_records_reset -= special_puzzle_group_reset_listener;
        PuzzleGroup.s_puzzle_group_progress_reset -= special_puzzle_group_reset_listener;
        PuzzleGroupManager.s_puzzle_group_completed_and_popup_dismissed_event -= special_puzzle_group_completed_and_popup_dismissed_listener;
    }

    private void special_puzzle_completed_or_updated_listener(PuzzleGroup puzzle_group, int wrong_guess_count = 0)
    {
        // Walks the built pages in order and stops at the first row that owns the group,
        // refreshing its progress and banners; a null group, or no owning row, changes nothing.
        if (puzzle_group != null)
        {
            for (int i = 0; i < m_special_pages.Length && i < m_special_ui_snap_drag_panel.NumTotalPages; ++i)
            {
                if (m_special_pages[i] == null)
                {
                    continue;
                }
                for (int j = 0; j < m_special_pages[i].PuzzleGroupRows.Length; ++j)
                {
                    //find which ui puzzle group matches the puzzle group and update its progress
                    if (m_special_pages[i].PuzzleGroupRows[j].try_update_puzzle_group(puzzle_group))
                    {
                        m_special_pages[i].PuzzleGroupRows[j].set_show_completed_banners();

                        //found it
                        return;
                    }
                }
            }
        }
    }

    override public void show_page_selection_dots(bool show)
    {
        m_special_ui_snap_drag_panel.show_indicators(show);
    }

    private void special_puzzle_group_completed_and_popup_dismissed_listener()
    {
        // Banners on every page are refreshed only once no groups remain until platinum.
        if (PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0)
        {
            // This loop covers every array slot and relies on the null checks to skip pages that
            // were never built.
            for (int i = 0; i < m_special_pages.Length; ++i)
            {
                if (m_special_pages[i] != null)
                {
                    for (int j = 0; j < m_special_pages[i].PuzzleGroupRows.Length; ++j)
                    {
                        if (m_special_pages[i].PuzzleGroupRows[j] != null)
                        {
                            m_special_pages[i].PuzzleGroupRows[j].set_show_completed_banners();
                        }
                    }
                }
            }
        }
    }

    public void show_special_pages(bool show)
    {
        for (int i = 0; i < m_special_pages.Length; ++i)
        {
            if (m_special_pages[i] != null)
            {
                m_special_pages[i].gameObject.SetActive(show);
            }
        }
    }

    protected void new_groups_need_to_be_added()
    {
        //update the number of total pages
        m_special_ui_snap_drag_panel.NumTotalPages = Mathf.CeilToInt((float)PuzzleGroupManager.Instance.SpecialPuzzleGroupsTotal / PUZZLE_GROUPS_PER_PAGE);

        // When the object is inactive, clearing m_finished_creating_pages defers building to the
        // next OnEnable.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(special_create_puzzle_pages());
        }
        else
        {
            m_finished_creating_pages = false;
        }
    }

    public void refresh_ui()
    {
        for (int i = 0; i < m_special_pages.Length && i < m_special_ui_snap_drag_panel.NumTotalPages; ++i)
        {
            if (m_special_pages[i] != null)
            {
                // Expects each built page to hold at least three rows of type
                // SpecialPuzzleGroupRowUI. The purchase event subscribed in init triggers this
                // refresh.
                SpecialPuzzleGroupRowUI special_row0 = (m_special_pages[i].PuzzleGroupRows[0] as SpecialPuzzleGroupRowUI);
                SpecialPuzzleGroupRowUI special_row1 = (m_special_pages[i].PuzzleGroupRows[1] as SpecialPuzzleGroupRowUI);
                SpecialPuzzleGroupRowUI special_row2 = (m_special_pages[i].PuzzleGroupRows[2] as SpecialPuzzleGroupRowUI);

                special_row0.refresh_ui();
                special_row1.refresh_ui();
                special_row2.refresh_ui();
            }
        }
    }

    override public void go_to_next_page()
    {
        // Page turns are delegated to the snap-drag panel.
        m_special_ui_snap_drag_panel.next_page(null);
    }

    override public void go_to_prev_page()
    {
        m_special_ui_snap_drag_panel.last_page(null);
    }

    override protected void OnEnable()
    {
        // Rebuilds only after init has run and while building is unfinished. This covers the build
        // halted by deactivation in init and groups added while the object was inactive.
        if (m_init_finished && !m_finished_creating_pages)
        {
            StartCoroutine(special_create_puzzle_pages());
        }

        // The style refresh runs on every enable, whether or not pages were rebuilt.
        PuzzleGroupStyleSelector.refresh_pages();
    }
}
