/*
 * Drives one row of puzzle group select buttons: each slot holds a gold button, a platinum button
 * and, where the array reaches, a coming-soon sprite, and init binds the slots to consecutive
 * group indices starting at start_index. For each slot it picks which of the two buttons shows, or
 * the coming-soon sprite when the manager returns no group, and sets progress through set_progress
 * or set_progress_platinum. Init also subscribes three static events so unlocks, completions and
 * lock timers update the row later, and OnDestroy removes them. try_update_puzzle_group lets the
 * owning parent find the row that holds a given group and refresh its progress.
 */
using UnityEngine;

using System;

public class PuzzleGroupRowUI : MonoBehaviour
{
    [SerializeField] protected UIPuzzleGroupSelectButton[] m_puzzle_group_buttons;
    [SerializeField] protected UIPuzzleGroupSelectButton[] m_platinum_group_buttons;
    [SerializeField] protected GameObject[] m_coming_soon_sprites;
    [SerializeField] protected ParticleSystem m_unlock_particle_effect;

    /// <summary>
    /// The two button arrays are read with the same index, so m_platinum_group_buttons must be at
    /// least as long as m_puzzle_group_buttons; m_coming_soon_sprites may be shorter.
    /// </summary>
    public virtual void init(Action<UIActionButton> button_pressed_event, int start_index)
    {
        for(int i = 0; i < m_puzzle_group_buttons.Length; i++)
        {
            // Slot i shows group start_index + i; with start_index 15 the three slots of a
            // three-wide row hold groups 15, 16 and 17.
            int actual_index = start_index + i;
            PuzzleGroup puzzle_group = PuzzleGroupManager.Instance.get_puzzle_group(actual_index);
            if(puzzle_group != null)
            {
                // Both buttons get the same index, so either one opens the same group through
                // button_pressed_event.
                m_puzzle_group_buttons[i].init(button_pressed_event, actual_index);
                m_platinum_group_buttons[i].init(button_pressed_event, actual_index);

                if(!puzzle_group.IsPlatinumMode)
                    set_progress(m_puzzle_group_buttons[i], m_platinum_group_buttons[i], puzzle_group.NumberOfPuzzlesCompleted, puzzle_group.TotalNumberOfPuzzles);
                else
                    set_progress_platinum(m_puzzle_group_buttons[i], m_platinum_group_buttons[i], puzzle_group.CurrentPlatinumRecords);
            }

            // Slots past the end of the sprite array get no coming-soon sprite.
            if(i < m_coming_soon_sprites.Length)
            {
                UnityHelper.set_active_and_tag(m_coming_soon_sprites[i], puzzle_group == null);
            }
            // These two lines run after set_progress and set_progress_platinum and decide the
            // final visibility: platinum shows only for a group in platinum mode with at least one
            // record, gold shows for every other existing group, and neither shows for a missing
            // group.
            UnityHelper.set_active_and_tag(m_puzzle_group_buttons[i].gameObject, puzzle_group != null && !(puzzle_group.IsPlatinumMode && puzzle_group.CurrentPlatinumRecords > 0));
            UnityHelper.set_active_and_tag(m_platinum_group_buttons[i].gameObject, puzzle_group != null && (puzzle_group.IsPlatinumMode && puzzle_group.CurrentPlatinumRecords > 0));
        }

        // Clear the particle effect, which might still be playing from last group.
        if(this.m_unlock_particle_effect != null)
        {
            this.m_unlock_particle_effect.Clear();
        }

        // Register listeners so we know when to show completion banner.
        PuzzleGroup.s_puzzle_group_unlocked -= puzzle_group_unlocked_listener;
        PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked_listener;
        // These are static events; each handler is removed before it is added, so re-running init
        // for a reordered page keeps one copy, which OnDestroy removes.
        PuzzleGroupManager.s_puzzle_group_completed_event -= puzzle_group_completed_listener;
        PuzzleGroupManager.s_puzzle_group_completed_event += puzzle_group_completed_listener;
        PuzzleGroup.s_puzzle_group_timer_started -= puzzle_group_timer_started_listener;
        PuzzleGroup.s_puzzle_group_timer_started += puzzle_group_timer_started_listener;
    }

    /// <summary>
    /// Returns true if we found the matching button.
    /// </summary>
    /// <param name="puzzle_group"></param>
    /// <returns></returns>
    public virtual bool try_update_puzzle_group(PuzzleGroup puzzle_group)
    {
        for(int i = 0; i < m_puzzle_group_buttons.Length; i++)
        {
            // Matching compares the group object stored on the button, not the index, so only the
            // row whose button holds this exact group answers true.
            if(m_puzzle_group_buttons[i].PuzzleGroup == puzzle_group)
            {
                if(!puzzle_group.IsPlatinumMode)
                    set_progress(m_puzzle_group_buttons[i], m_platinum_group_buttons[i], puzzle_group.NumberOfPuzzlesCompleted, puzzle_group.TotalNumberOfPuzzles);
                else
                    set_progress_platinum(m_puzzle_group_buttons[i], m_platinum_group_buttons[i], puzzle_group.CurrentPlatinumRecords);

                // The first match ends the search; the caller uses the true result to stop looking
                // in other rows.
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes the same three handlers init added; the static events would otherwise keep a
    /// reference to this row after it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        // Unregister events.
        PuzzleGroup.s_puzzle_group_unlocked -= puzzle_group_unlocked_listener;
        PuzzleGroupManager.s_puzzle_group_completed_event -= puzzle_group_completed_listener;
        PuzzleGroup.s_puzzle_group_timer_started -= puzzle_group_timer_started_listener;
    }

    /// <summary>
    /// Shows the gold button with fill completed / total, so 4 of 8 gives 0.5, and hides the
    /// platinum one. A finished group gets the completed banner while PuzzleGroupsUntilPlatinum is
    /// above zero, and pulses instead once that count is zero or less.
    /// </summary>
    public virtual void set_progress(UIPuzzleGroupSelectButton gold_button, UIPuzzleGroupSelectButton platinum_button, int completed, int total)
    {
        // Add the progress fill amount to the button
        gold_button.ProgressFillAmount = (float)completed / (float)total;

        if(PuzzleGroupManager.PuzzleGroupsUntilPlatinum > 0 && completed >= total)
        {
            gold_button.set_show_completed_banner();
        }

        // The active state is read before the button is forced on; if it was hidden, it is
        // switched back off afterwards with NGUITools.SetActive, so a hidden slot stays hidden.
        bool old_state = gold_button.gameObject.activeInHierarchy;
        UnityHelper.set_active_and_tag(gold_button.gameObject, true);
        UnityHelper.set_active_and_tag(platinum_button.gameObject, false);

        gold_button.set_pulsating(PuzzleGroupManager.PuzzleGroupsUntilPlatinum <= 0 && completed >= total);

        if(!old_state)
        {
            NGUITools.SetActive(gold_button.gameObject, old_state);
        }
    }

    /// <summary>
    /// Platinum mode fills both buttons completely. With zero records the gold button shows; with
    /// any other count the platinum button shows, and a positive count also gets the platinum
    /// banner.
    /// </summary>
    public virtual void set_progress_platinum(UIPuzzleGroupSelectButton gold_button, UIPuzzleGroupSelectButton platinum_button, int platinum_records)
    {
        // Add the progress fill amount to the gold and platinum buttons.
        gold_button.ProgressFillAmount = 1f;
        platinum_button.ProgressFillAmount = 1f;

        if(platinum_records > 0 && platinum_button != null)
        {
            platinum_button.set_show_completed_platinum_banner();
        }

        // Both visibility states are captured first so a slot whose buttons were all hidden is
        // turned back off after the switch.
        bool gold_state = gold_button.gameObject.activeInHierarchy;
        bool platinum_state = platinum_button.gameObject.activeInHierarchy;

        UnityHelper.set_active_and_tag(gold_button.gameObject, platinum_records == 0);
        UnityHelper.set_active_and_tag(platinum_button.gameObject, platinum_records != 0);

        if(!gold_state && !platinum_state) { NGUITools.SetActive(gold_button.gameObject, false); }
        if(!gold_state && !platinum_state) { NGUITools.SetActive(platinum_button.gameObject, false); }
    }

    /// <summary>
    /// Called by the parent after a progress update and after the completion popup; only buttons
    /// already bound to a group are touched.
    /// </summary>
    public virtual void set_show_completed_banners()
    {
        for(int i = 0; i < m_puzzle_group_buttons.Length; i++)
        {
            if(m_puzzle_group_buttons[i] != null && m_puzzle_group_buttons[i].PuzzleGroup != null)
            {
                m_puzzle_group_buttons[i].set_show_completed_banner();
            }
        }
    }

    /// <summary>
    /// Finds the button whose index equals the unlocked group's identifier and stops at the first
    /// one.
    /// </summary>
    protected void puzzle_group_unlocked_listener(PuzzleGroup puzzle_group, PuzzleGroup.GroupUnlockMethod unlock_method, int coins_spent)
    {
        if(puzzle_group == null) { return; }

        for(int i = 0; i < m_puzzle_group_buttons.Length; i++)
        {
            // The puzzle group whose button was sent can be found.
            if(m_puzzle_group_buttons[i].IntValue == puzzle_group.PuzzleGroupIdentifier)
            {
                // The effect plays only when assigned and the row is visible: it is moved under
                // the button, emits 30 particles, and clear_particles is invoked by name 3 seconds
                // later.
                if(this.m_unlock_particle_effect && this.gameObject.activeInHierarchy)
                {
                    // Parent the particle system to the button so that it newly unlocked button appears above it.
                    UnityHelper.add_child_to_parent(this.m_unlock_particle_effect.gameObject, m_puzzle_group_buttons[i].gameObject, false);
                    this.m_unlock_particle_effect.Emit(30);
                    this.Invoke("clear_particles", 3f);
                }
                
                if(m_puzzle_group_buttons[i] != null && m_puzzle_group_buttons[i].PuzzleGroup != null)
                {
                    m_puzzle_group_buttons[i].set_show_locked_banner();
                }
                // The unlock sound plays for a matching slot even when the row is hidden.
                SoundManager.play_sound_static(SoundItem.SoundEnum.UNLOCK_GROUP);
                break;
            }
        }
    }

    private void clear_particles()
    {
        this.m_unlock_particle_effect.Clear();
    }

    protected void puzzle_group_completed_listener(PuzzleGroup puzzle_group)
    {
        // Hidden rows ignore completions; the next init sets their banners from current progress
        // through set_progress.
        if(puzzle_group == null || !this.gameObject.activeInHierarchy) { return; }

        set_show_completed_banners();
    }

    protected void puzzle_group_timer_started_listener(PuzzleGroup puzzle_group)
    {
        if(puzzle_group == null) { return; }

        // Only a group whose locked timer is running changes its banner; other timer events are
        // ignored.
        if(puzzle_group.IsLockedTimerActive)
        {
            for(int i = 0; i < m_puzzle_group_buttons.Length; i++)
            {
                // The puzzle group whose button was sent can be found.
                if(m_puzzle_group_buttons[i].IntValue == puzzle_group.PuzzleGroupIdentifier)
                {
                    // Add the locked sprite to the banner if the timer started for the group.
                    m_puzzle_group_buttons[i].set_show_locked_banner();
                    break;
                }
            }
        }
    }
}
