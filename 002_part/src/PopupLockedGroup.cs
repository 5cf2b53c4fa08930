/*
 * Popup for a locked puzzle group. show(group, currency) takes a snapshot of the unlock cost and
 * of whether the player can afford it, listens for group unlocks, then opens. On show it chooses
 * cost, description and button states by three checks: whether the group can be unlocked at all,
 * whether it is on a timer, and whether it is affordable. Update refreshes the countdown text and
 * re-checks the video-unlock cap. Two saved values rate-limit video unlocks: the time of the
 * latest rewarded video and the count in the current window. The static ad callbacks write both.
 */
using UnityEngine;
using System;

public class PopupLockedGroup : PopupBase
{
    private const int PRITEZA_TIMED_DESCRIPTION_LINE_WIDTH = 600;
    private const float PRITEZA_TIMED_DESCRIPTION_SIZE = 40f;

    /// <summary>
    /// Persisted save keys; renaming them orphans values already stored on devices.
    /// </summary>
    private const string PRITEZA_FIRST_VIDEO_WATCHED_DATE_SAVE_KEY = "PL::FirstUnlockVideoWatchedDate";
    private const string PRITEZA_VIDEO_UNLOCKS_SINCE_DATE_SAVE_KEY = "PL::TotalUnlockVideosSinceFirst";

    [SerializeField] private UILabel m_cost_label = null;
    [SerializeField] private UILabel m_description_label = null;
    [SerializeField] private GameObject m_cannot_afford_gameobject = null;
    [SerializeField] private GameObject m_confirm_gameobject = null;
    [SerializeField] private GameObject m_watch_video_gameobject = null;
    [SerializeField] private GameObject m_watch_video_limit_reached_gameobject = null;
    [SerializeField] private UILabel m_watch_video_limit_reached_text = null;
    [SerializeField] private GameObject[] m_not_locked_gameobjects = null;
    [SerializeField] private GameObject[] m_locked_gameobjects = null;

    PuzzleGroup m_current_puzzle_group = null;
    /// <summary>
    /// Snapshot of the player's currency taken in show; nothing here refreshes it while the popup
    /// is open.
    /// </summary>
    int m_current_currecy_amount = 0;
    bool m_can_spend_currency = false;
    /// <summary>
    /// Seconds until Update next rewrites the timed description; counts down by frame time.
    /// </summary>
    float m_next_update_time = 0f;
    /// <summary>
    /// Cost captured at show time; unlock_group charges this value.
    /// </summary>
    private int m_puzzle_pack_cost = 0;

    public void show(PuzzleGroup current_puzzle_group, int current_currecy_amount)
    {
        m_current_puzzle_group = current_puzzle_group;
        m_current_currecy_amount = current_currecy_amount;
        // Example: currency 50 and cost 75 give false, so the cannot-afford text and button are
        // used.
        m_can_spend_currency = m_current_currecy_amount >= m_current_puzzle_group.PuzzleGroupUnlockCost;
        m_puzzle_pack_cost = m_current_puzzle_group.PuzzleGroupUnlockCost;

        // Subscribed before showing, so an unlock while the popup is open dismisses it; removed in
        // on_dismiss_start.
        PuzzleGroup.s_puzzle_group_unlocked += puzzle_group_unlocked;

        if (m_current_puzzle_group)
        {
            show();
        }
    }

    protected override void on_show_start()
    {
        if (m_cost_label != null)
        {
            if (m_current_puzzle_group.CanUnlock)
            {
                m_cost_label.text = m_current_puzzle_group.PuzzleGroupUnlockCost.ToString();
            }
            else
            {
                // A group that cannot be unlocked shows no cost.
                m_cost_label.text = string.Empty;
            }
        }

        if (!ABVariables.VIDEO_ADS_ENABLED.Value)
        {
            if (m_watch_video_gameobject != null)
                m_watch_video_gameobject.SetActive(false);
        }
        else
        {
            // Runs before the description block, which hides both video objects again for groups
            // that cannot be unlocked.
            update_video_unlock_limit();
        }

        if (m_description_label != null)
        {
            if (!m_current_puzzle_group.CanUnlock)
            {
                m_description_label.text = ABVariables.POPUP_LOCKED_CANNOT_UNLOCK_TEXT.Value;
                if(m_watch_video_gameobject != null)
                    m_watch_video_gameobject.SetActive(false);
                if (m_watch_video_limit_reached_gameobject != null)
                    m_watch_video_limit_reached_gameobject.SetActive(false);
            }
            else
            {
                //The song is on time lock. 
                if (m_current_puzzle_group.IsLockedTimerActive)
                {
                    TimeSpan time_left = m_current_puzzle_group.TimeLeftToUnlock;
                    string new_text;
                    int cost = m_current_puzzle_group.PuzzleGroupUnlockCost;
                    // The template's {0} gets the cost and {1} gets "coin" or "coins".
                    // set_display_text then fills its HH, MM and SS placeholders.
                    new_text = string.Format(ABVariables.POPUP_LOCKED_TIMED_DESCRIPTION_STRING.Value,
                                                          cost,
                                                          (cost == 1) ? "coin" : "coins");
                    new_text = set_display_text(time_left, new_text);
                    m_description_label.text = new_text;
                }
                else if (!m_can_spend_currency)
                {
                    // "XX" in the template is the placeholder for the unlock cost.
                    m_description_label.text = ABVariables.POPUP_LOCKED_CANNOT_AFFORD_TEXT.Value.Replace("XX", m_current_puzzle_group.PuzzleGroupUnlockCost.ToString());
                }
                else
                {
                    m_description_label.text = ABVariables.POPUP_LOCKED_DESCRIPTION_STRING.Value.Replace("XX", m_current_puzzle_group.PuzzleGroupUnlockCost.ToString());
                }
            }
        }
    }

    /// <summary>
    /// Acts only with the vertical menu flag on, an unlockable group and a network connection;
    /// otherwise it leaves the video objects as they are. The window is measured from the latest
    /// rewarded video. With cap 3, duration 86400 and a video 3600 s ago, a count of 3 hides the
    /// watch button and shows "23:00:00". A count below the cap changes nothing. If no video was
    /// ever saved, the default date makes watched_ago huge, so the else branch runs.
    /// </summary>
    private void update_video_unlock_limit()
    {
        if (ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value &&
            m_current_puzzle_group.CanUnlock &&
            NetworkStateManager.isConnected)
        {
            DateTime last_watched = SaveSystem.get_date(PRITEZA_FIRST_VIDEO_WATCHED_DATE_SAVE_KEY, default(DateTime));
            TimeSpan watched_ago = DateTime.Now - last_watched;

            // A cap of -1 switches the limit off; every call then takes the else branch and resets
            // the count to 0.
            if (ABVariables.VIDEO_UNLOCK_TIMED_CAP.Value != -1 &&
                watched_ago.TotalSeconds < ABVariables.VIDEO_UNLOCK_TIMED_CAP_DURATION.Value)
            {
                int count = SaveSystem.get_int(PRITEZA_VIDEO_UNLOCKS_SINCE_DATE_SAVE_KEY);

                if (count >= ABVariables.VIDEO_UNLOCK_TIMED_CAP.Value)
                {
                    if (m_watch_video_gameobject != null)
                        m_watch_video_gameobject.SetActive(false);

                    if (null != m_watch_video_limit_reached_gameobject)
                    {
                        m_watch_video_limit_reached_gameobject.SetActive(true);

                        if (null != m_watch_video_limit_reached_text)
                        {
                            TimeSpan timeleft = TimeSpan.FromSeconds(ABVariables.VIDEO_UNLOCK_TIMED_CAP_DURATION.Value - watched_ago.TotalSeconds);
                            // TotalHours is cast rather than Hours, so a remaining time over a day
                            // prints as e.g. "30:15:00".
                            string timestring = string.Format("{0:00}:{1:00}:{2:00}", (int)timeleft.TotalHours, timeleft.Minutes, timeleft.Seconds);
                            m_watch_video_limit_reached_text.text = timestring;
                        }
                    }
                }
            }
            else
            {
                // Once the window has passed, the count restarts at 0 and the watch button is
                // offered again.
                SaveSystem.set_int(PRITEZA_VIDEO_UNLOCKS_SINCE_DATE_SAVE_KEY, 0);

                if (m_watch_video_gameobject != null)
                    m_watch_video_gameobject.SetActive(true);
                if (m_watch_video_limit_reached_gameobject != null)
                    m_watch_video_limit_reached_gameobject.SetActive(false);
            }
        }
    }

    protected override void on_show_end()
    {
        // Confirm appears only for an unlockable, affordable group and cannot-afford only for an
        // unlockable, unaffordable one; a group that cannot be unlocked shows neither.
        if (m_confirm_gameobject)
            m_confirm_gameobject.SetActive(m_current_puzzle_group.CanUnlock && m_can_spend_currency);
        if (m_cannot_afford_gameobject)
            m_cannot_afford_gameobject.SetActive(m_current_puzzle_group.CanUnlock && !m_can_spend_currency);

        // Length is read directly, so both arrays must be assigned; null entries are skipped.
        for (int i = 0; i < m_not_locked_gameobjects.Length; ++i)
        {
            if(m_not_locked_gameobjects[i])
                m_not_locked_gameobjects[i].SetActive(m_current_puzzle_group.CanUnlock);
        }
        for (int i = 0; i < m_locked_gameobjects.Length; ++i)
        {
            if (m_locked_gameobjects[i])
                m_locked_gameobjects[i].SetActive(!m_current_puzzle_group.CanUnlock);
        }
    }

    void Update()
    {
        //The song is on time lock.  Update the timer and text.
        if (m_current_puzzle_group.IsLockedTimerActive)
        {
            // Throttles the text refresh rather than doing it every frame.
            if ((m_next_update_time -= Time.deltaTime) <= 0f)
            {
                TimeSpan time_left = m_current_puzzle_group.TimeLeftToUnlock;
                // Waits out only the sub-second part of the remaining time, so the next refresh
                // lands near the next whole second. Example: 5:12.300 left gives a 0.3 s wait.
                m_next_update_time = time_left.Milliseconds / 1000f;

                int cost = m_current_puzzle_group.PuzzleGroupUnlockCost;
                if (m_cost_label)
                {
                    m_cost_label.text = cost.ToString();
                }

                if (m_description_label)
                {                    
                    string new_text;
                    int popup_cost = m_current_puzzle_group.PuzzleGroupUnlockCost;

                    // Fires when the popup opened as unaffordable but the cost has since dropped
                    // to within the snapshot amount. Example: 40 coins, cost 60 at show, now 30,
                    // so the popup dismisses.
                    if (!m_can_spend_currency && m_current_currecy_amount >= cost)    //Popup is timer rebuy popup, hide popup and return
                    {
                        dismiss();
                        return;
                    }
                    else
                    {
                        new_text = string.Format(ABVariables.POPUP_LOCKED_TIMED_DESCRIPTION_STRING.Value,
                                            popup_cost,
                                            (popup_cost == 1) ? "coin" : "coins");
                        new_text = set_display_text(time_left, new_text);
                    }

                    m_description_label.text = new_text;
                }
            }
        }

        // The video cap is re-checked every frame, so the limit text counts down and the button
        // comes back when the window ends.
        if (ABVariables.VIDEO_ADS_ENABLED.Value)
            update_video_unlock_limit();
    }

    /// <summary>
    /// Fills HH, MM and SS with two-digit parts of the remaining time, e.g. 1:05:09 gives "01",
    /// "05" and "09". Hours is the 0–23 part, so whole days are not shown. Zero or negative time
    /// gives all "00".
    /// </summary>
    private string set_display_text(TimeSpan time_left, string description_text) {
        if (time_left.TotalSeconds > 0f)
        {
            description_text = description_text.Replace("HH", time_left.Hours.ToString("00"));
            description_text = description_text.Replace("MM", time_left.Minutes.ToString("00"));
            description_text = description_text.Replace("SS", time_left.Seconds.ToString("00"));
        }
        else
        {
            description_text = description_text.Replace("HH", "00");
            description_text = description_text.Replace("MM", "00");
            description_text = description_text.Replace("SS", "00");
        }
        return description_text;
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();
        PuzzleGroup.s_puzzle_group_unlocked -= puzzle_group_unlocked;
    }

    /// <summary>
    /// Charges the cost captured in show. If the unlock raises s_puzzle_group_unlocked,
    /// puzzle_group_unlocked closes this popup.
    /// </summary>
    public void unlock_group()
    {
        if (PuzzleGroupManager.Instance != null)
        {
            PuzzleGroupManager.Instance.unlock_puzzle_group(m_current_puzzle_group, PuzzleGroup.GroupUnlockMethod.Coins, m_puzzle_pack_cost);
        }
    }

    /// <summary>
    /// Without a connection it shows the no-internet dialog and subscribes nothing.
    /// </summary>
    public void watch_video()
    {
        if (!NetworkStateManager.isConnected)
        {
            GameUIManager.Instance.show_no_internet_dialog();
        }
        else
        {
            // The listeners are static, so they still run if the popup is gone when the ad ends.
            // Each one removes both, so whichever fires first clears the pair.
            AdSystem.OnRewardGrantedEvent += on_incentivized_reward_granted_listener;
            AdSystem.OnIncentivizedFailedEvent += on_incentivized_display_failed_listener;

            SongAdLogic.show_group_unlock_video(m_current_puzzle_group);
        }
    }

    private static void on_incentivized_display_failed_listener(string provider, string placement)
    {
        AdSystem.OnRewardGrantedEvent -= on_incentivized_reward_granted_listener;
        AdSystem.OnIncentivizedFailedEvent -= on_incentivized_display_failed_listener;
    }

    /// <summary>
    /// Saves the current time as the start of the window and adds one to the count, e.g. 2 becomes
    /// 3. update_video_unlock_limit compares these values against the cap.
    /// </summary>
    private static void on_incentivized_reward_granted_listener(ref RewardInfo reward_info)
    {
        AdSystem.OnRewardGrantedEvent -= on_incentivized_reward_granted_listener;
        AdSystem.OnIncentivizedFailedEvent -= on_incentivized_display_failed_listener;

        SaveSystem.set_date(PRITEZA_FIRST_VIDEO_WATCHED_DATE_SAVE_KEY, DateTime.Now);
        SaveSystem.set_int(PRITEZA_VIDEO_UNLOCKS_SINCE_DATE_SAVE_KEY, SaveSystem.get_int(PRITEZA_VIDEO_UNLOCKS_SINCE_DATE_SAVE_KEY) + 1);
    }

    /// <summary>
    /// Dismisses on any group unlock, not only the group this popup shows.
    /// </summary>
    private void puzzle_group_unlocked(PuzzleGroup puzzle_group, PuzzleGroup.GroupUnlockMethod unlock_method, int coins_spent)
    {
        dismiss();
    }

    private void open_shop()
    {
        dismiss();

        ShopScreen.ShopEntrySource = ShopScreen.EntrySource.PopupLockedGroup;
        GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
    }
}
