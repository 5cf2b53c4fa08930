/*
 * Switches between several PuzzleGroupUIParent page types and marks which one is current. The list
 * of page types, the current index and the single instance are static, so parents register through
 * add_parent and the static helpers can be called from anywhere. refresh_pages activates the page
 * type at m_page_type_index and deactivates the rest, and update_layout lights the matching
 * indicator button. Next and last move the index within the list bounds and also set every expand
 * tween to toggle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PuzzleGroupStyleSelector : MonoBehaviour
{
    [SerializeField] UILabel m_current_page_label;
    [SerializeField] UIPlayTween[] m_button_expand_tweens;
    [SerializeField] GameObject[] m_current_style_indicator_buttons;

    /// <summary>
    /// This state is static and outlives any single selector object; a parent added twice appears
    /// twice in the list and counts as two page types.
    /// </summary>
    static PuzzleGroupStyleSelector m_instance = null;
    static List<PuzzleGroupUIParent> m_group_page_types = new List<PuzzleGroupUIParent>();
    static int m_page_type_index = 0;

    /// <summary>
    /// Only the first selector to wake becomes the instance; later ones just log, and the static
    /// helpers keep using the first.
    /// </summary>
    void Awake()
    {
        if(m_instance == null)
        {
            m_instance = this;
            update_layout();
        }
        else
        {
            Debug.LogWarning("PuzzleGroupStyleSelector attempting to set instance more than once.");
        }
    }

    private void set_tweens_toggle()
    {
        for(int i = 0; i < m_button_expand_tweens.Length; i++)
        {
            if(m_button_expand_tweens[i] != null)
            {
                m_button_expand_tweens[i].playDirection = AnimationOrTween.Direction.Toggle;
            }
        }
    }

    public void show_next_page_type()
    {
        // Moves forward only when a later page type exists; with three types at index 2 nothing
        // changes except the tween toggle below.
        if(m_group_page_types != null && m_group_page_types.Count > 0 && m_page_type_index < m_group_page_types.Count-1)
        {
            // The old page and its dots are hidden before the index moves, leaving only the new
            // one shown.
            m_group_page_types[m_page_type_index].gameObject.SetActive(false);
            m_group_page_types[m_page_type_index].show_page_selection_dots(false);
            m_page_type_index += 1;
            if(m_page_type_index >= m_group_page_types.Count)
            {
                m_page_type_index = 0;
            }
            m_group_page_types[m_page_type_index].gameObject.SetActive(true);
            m_group_page_types[m_page_type_index].show_page_selection_dots(true);
            if(m_current_page_label != null)
            {
                m_current_page_label.text = m_group_page_types[m_page_type_index].PageName;
            }

            update_layout();
        }
        // Runs whether or not the page type changed.
        set_tweens_toggle();
    }

    public void show_last_page_type()
    {
        // Moves back only when the index is above zero, so index 0 stays on the first page type.
        if(m_group_page_types != null && m_group_page_types.Count > 0 && m_page_type_index > 0)
        {
            m_group_page_types[m_page_type_index].gameObject.SetActive(false);
            m_group_page_types[m_page_type_index].show_page_selection_dots(false);
            m_page_type_index -= 1;
            if(m_page_type_index < 0)
            {
                m_page_type_index = m_group_page_types.Count - 1;
            }
            m_group_page_types[m_page_type_index].gameObject.SetActive(true);
            m_group_page_types[m_page_type_index].show_page_selection_dots(true);
            if(m_current_page_label != null)
            {
                m_current_page_label.text = m_group_page_types[m_page_type_index].PageName;
            }

            update_layout();
        }
        set_tweens_toggle();
    }

    private void update_page_name()
    {
        if(m_current_page_label != null)
        {
            m_current_page_label.text = m_group_page_types[m_page_type_index].PageName;
        }
        update_layout();
    }

    /// <summary>
    /// Does nothing until a selector has set the instance in Awake.
    /// </summary>
    public static void go_to_first_page()
    {
        if(m_instance != null)
        {
            m_page_type_index = 0;
            refresh_pages();
            m_instance.update_page_name();
        }
    }

    public static void add_parent(PuzzleGroupUIParent new_page)
    {
        if(new_page != null)
        {
            m_group_page_types.Add(new_page);
        }
    }

    public static void show_pages(bool show)
    {
        if(show)
        {
            refresh_pages();
        }
        else
        {
            hide_pages();
        }
    }

    public static void hide_pages()
    {
        for (int i = 0; i < m_group_page_types.Count; i++)
        {
            m_group_page_types[i].gameObject.SetActive(false);
            m_group_page_types[i].show_page_selection_dots(false);
        }
    }
    /// <summary>
    /// With index 1 of three, the page objects and their dots get active states false, true, false.
    /// </summary>
    public static void refresh_pages()
    {
        for (int i = 0; i < m_group_page_types.Count; i++)
        {
            m_group_page_types[i].gameObject.SetActive(i == m_page_type_index);
            m_group_page_types[i].show_page_selection_dots(i == m_page_type_index);
        }
        if(m_instance != null)
        {
            m_instance.update_layout();
        }
    }

    private void update_layout()
    {
        // Indicators are matched by position: indicator i is lit only while page type i is
        // current, and indicators beyond the page count stay off.
        for(int i = 0; i < m_current_style_indicator_buttons.Length; i++)
        {
            if(m_current_style_indicator_buttons[i] != null)
            {
                m_current_style_indicator_buttons[i].SetActive(m_page_type_index == i);
            }
        }
    }

    protected void OnEnable()
    {
        StartCoroutine(refresh_pages_on_enable());
    }
    IEnumerator refresh_pages_on_enable()
    {
        // Wait for the parents to finish init.
        yield return new WaitForEndOfFrame();
        refresh_pages();
    }

    public void go_to_next_puzzle_group_page()
    {
        // Page turns inside the current page type go to that parent's snap panel.
        GetCurrentPage.go_to_next_page();
    }

    public void go_to_last_puzzle_group_page()
    {
        GetCurrentPage.go_to_prev_page();
    }

    /// <summary>
    /// Returns null while no parent has registered; otherwise the page type at the shared index.
    /// </summary>
    public static PuzzleGroupUIParent GetCurrentPage
    {
        get
        {
            if(m_group_page_types.Count > 0)
            {
                return m_group_page_types[PuzzleGroupStyleSelector.m_page_type_index];
            }
            return null;
        }
    }
}
