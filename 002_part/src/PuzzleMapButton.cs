/*
 * A map button bound to one puzzle group, either a regular group or a setlist pack. init takes the
 * group from PuzzleGroupManager by index, picks the availability check used by can_click_button,
 * writes the label number, shows a download arrow while the group needs a download, and sets the
 * sprite state and platinum stars. Texture download and asset bundle events keep the button
 * current after init, and each click raises the static s_puzzle_group_button_pressed event after
 * the base click handling.
 */
using UnityEngine;
using System;

public class PuzzleMapButton : UIActionButtonWithInt
{
    /// <summary>
    /// Raised with the button name and the screen name "MainMenu".
    /// </summary>
    public static event Action<string, string> s_puzzle_group_button_pressed;

    [SerializeField] protected GameObject m_active_sprite;
    [SerializeField] protected Color m_active_text_color = Color.red;

    [SerializeField] protected GameObject m_inactive_sprite;
    [SerializeField] protected Color m_inactive_text_color = Color.gray;

    [SerializeField] protected GameObject m_complete_sprite;
    [SerializeField] protected Color m_complete_text_color = Color.blue;

    [SerializeField] protected UITweener m_active_tween;

    [SerializeField] protected UITexture m_setlist_texture;

    [SerializeField] protected GameObject m_platinum_star_parent;
    [SerializeField] protected GameObject[] m_platinum_empty_stars;
    [SerializeField] protected GameObject[] m_platinum_filled_stars;

    [SerializeField] private GameObject m_bouncing_arrow_parent;
    [SerializeField] protected GameObject m_bouncing_arrow_display_prefab;

    [SerializeField] private Material[] m_setlist_button_materials; 

    /// <summary>
    /// Called with IntValue; while null, can_click_button returns true.
    /// </summary>
    protected Func<int, bool> m_can_click_button;

    private GameObject m_bouncing_arrow_instance;

    public PuzzleGroup PuzzleGroup { get; protected set; }

    public virtual void init(Action<UIActionButton> button_pressed_event, int group_index, int page_number, bool is_setlist = false)
    {
        // Unhooks the texture event from the previous group so a re-used button stops updating for
        // it.
        if(this.PuzzleGroup != null)
        {
            this.PuzzleGroup.m_texture_downloaded_event -= set_setlist_texture;
        }

        m_button_clicked_event = button_pressed_event;
        this.IntValue = group_index;
        this.IsSetlist = is_setlist;

        if(is_setlist)
        {
            m_can_click_button = PuzzleGroupManager.Instance.is_group_pack_available;
            this.PuzzleGroup = PuzzleGroupManager.Instance.get_puzzle_pack_group(group_index);

            this.PuzzleGroup.m_texture_downloaded_event += set_setlist_texture;

            // The material is chosen by index modulo the array length: index 7 with three
            // materials uses material 1.
            m_setlist_texture.material = m_setlist_button_materials[group_index % m_setlist_button_materials.Length];

            this.set_setlist_texture();

            // Setlist labels count in sixes: page 0 reads 6 and page 2 reads 18.
            this.LabelText = ((page_number + 1) * 6).ToString("0");
        }
        else
        {
            m_can_click_button = PuzzleGroupManager.Instance.is_group_available;
            this.PuzzleGroup = PuzzleGroupManager.Instance.get_puzzle_group(group_index);

            // Pages up to 18 add their own number and later pages add one less, so pages 18 and 19
            // both add 18.
            int group_name_int = page_number <= 18 ? page_number : page_number - 1;

            // int.Parse throws if the group name is not an integer string. Name "5" on page 20
            // gives 5 + 19 = 24.
            this.LabelText = (int.Parse(PuzzleGroupManager.Instance.get_puzzle_group_name(group_index)) + group_name_int).ToString("0");
        }

        if(!PuzzleGroup.IsAvailableWithoutDownload)
        {
            // At most one arrow exists; the download listener is added when it is created and
            // removed when it is destroyed.
            if(m_bouncing_arrow_instance == null)
            {
                m_bouncing_arrow_instance = Instantiate(m_bouncing_arrow_display_prefab) as GameObject;
                UnityHelper.add_child_to_parent(m_bouncing_arrow_instance, m_bouncing_arrow_parent, false);
                global::PuzzleGroup.s_finished_loading_asset_bundle_event += puzzle_group_download_finished_listener;
            }
        }
        else if(m_bouncing_arrow_instance != null)
        {
            global::PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;
            Destroy(m_bouncing_arrow_instance);
        }

        // A group that can be unlocked counts as active even while still locked.
        this.set_button_state(PuzzleGroup.CanUnlock || !PuzzleGroup.IsPuzzleGroupLocked, PuzzleGroup.IsPuzzleGroupComplete);

        this.show_platinum_stars();
    }

    public void show_platinum_stars()
    {
        // Stars show only for a complete group once no groups remain before platinum.
        UnityHelper.set_active_and_tag(m_platinum_star_parent, this.PuzzleGroup.IsPuzzleGroupComplete && !(PuzzleGroupManager.PuzzleGroupsUntilPlatinum > 0));
    }

    public void set_platinum_stars(int stars_filled)
    {
        for(int i = 0; i < m_platinum_empty_stars.Length; i++)
        {
            // With three stars and stars_filled 2, the first two show filled and the third empty;
            // the filled array is indexed up to the empty array's length.
            bool star_enabled = i < stars_filled;

            UnityHelper.set_active_and_tag(m_platinum_empty_stars[i], !star_enabled);
            UnityHelper.set_active_and_tag(m_platinum_filled_stars[i], star_enabled);
        }
    }

    private void set_setlist_texture()
    {
        this.m_setlist_texture.mainTexture = this.PuzzleGroup.PuzzlePackButtonTexture;
    }

    private void puzzle_group_download_finished_listener(PuzzleGroup puzzle_group, bool did_load_successfully)
    {
        // Failed loads and other groups leave the arrow in place.
        if(did_load_successfully && puzzle_group == this.PuzzleGroup)
        {
            global::PuzzleGroup.s_finished_loading_asset_bundle_event -= puzzle_group_download_finished_listener;

            if(m_bouncing_arrow_instance != null)
            {
                Destroy(m_bouncing_arrow_instance);
            }
        }
    }

    protected override void OnClick()
    {
        base.OnClick();
        if(s_puzzle_group_button_pressed != null)
        {
            s_puzzle_group_button_pressed("GroupSelectButton" + this.IntValue, "MainMenu");
        }
    }

    public void set_button_state(bool active, bool complete)
    {
        // Complete wins over active: a complete button shows only the complete sprite, or, with no
        // complete sprite assigned, the active sprite when active. The label colour follows the
        // same order.
        UnityHelper.set_active_and_tag(m_inactive_sprite.gameObject, !active && !complete);
        if(m_complete_sprite != null)
        {
            UnityHelper.set_active_and_tag(m_active_sprite.gameObject, active && !complete);
            UnityHelper.set_active_and_tag(m_complete_sprite.gameObject, complete);
        }
        else
        {
            UnityHelper.set_active_and_tag(m_active_sprite.gameObject, active);
        }
        m_label.color = complete ? m_complete_text_color : active ? m_active_text_color : m_inactive_text_color;
    }

    public bool can_click_button()
    {
        if(m_can_click_button != null)
        {
            return m_can_click_button(this.IntValue);
        }
        return true;
    }

    public void play_active_tween(bool play)
    {
        m_active_tween.enabled = play;
    }

    public bool IsSetlist { get; protected set; }
}
