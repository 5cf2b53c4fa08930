/*
 * Platinum popup with three sub-layouts: start, retry and complete. show(group, end_of_group)
 * stops the group's platinum timer and calls init(true) on one layout and init(false) on the
 * others. It then fills and animates as many of that layout's record slots as the group has
 * platinum records. end_of_group picks complete; otherwise a nonzero record count picks retry, and
 * zero picks start. Dismissing with intent to play either starts platinum mode directly or first
 * charges the retry cost, unless the retry is free. Starting then waits for the group to finish
 * initializing before switching to the puzzle screen.
 */
using UnityEngine;

public class PopupPlatinumComplete : PopupBase
{
    /// <summary>
    /// Shown by dismiss_popup when the player cannot pay for a retry; the popup then stays open.
    /// </summary>
    private const string INSUFFICIENT_COINS = "You do not have enough coins.";
    private const string START_GROUP = "Race the clock to get Platinum Records!";
    private const string RETRY_GROUP = "Try again for {0} coins?";
    private const string YOUR_TIME = "Your Time: {0}";
    private const string BEST_TIME = "Best Time: {0}";
    private const string EARNED = "You have earned";
    private const string PLATINUM_RECORDS = "Platinum Records!";
    private const string PLAY = "PLAY";
    private const string RETRY = "RETRY";
    private const string NEXT = "NEXT";
    private const string OKAY = "OKAY";
    private const string GROUP_LABEL_PREFIX = "Group ";

    [SerializeField] private UILabel m_group_label = null;
    [SerializeField] private GameObject[] m_social_gameobjects = null;

    /// <summary>
    /// One record slot: the empty and filled sprites are toggled against each other, and the tween
    /// animates the filled one.
    /// </summary>
    [System.Serializable]
    public class RecordDescription
    {
        public UISprite m_empty_record;
        public UISprite m_filled_record;
        public TweenScale m_tween;
    }

    /// <summary>
    /// Not serialized; show assigns it from the complete or retry layout, and the start branch
    /// leaves it as it was.
    /// </summary>
    private RecordDescription[] m_platinum_records;

    [SerializeField] private GameObject m_retry_purchase_popup;

    [SerializeField] private PopupPlatinumCompleteSubLayout m_group_start_layout;

    [SerializeField] private PopupPlatinumCompleteSubLayout m_group_complete_layout;
    [SerializeField] private PopupPlatinumCompleteSubLayout m_group_retry_layout;

    private int m_records_to_show;
    private PuzzleGroup m_current_puzzle_group;

    /// <summary>
    /// A public static field rather than an event, so any assignment replaces earlier listeners. It
    /// receives the group and the coins charged: 0 for a free retry.
    /// </summary>
    public static System.Action<PuzzleGroup, int> s_platinum_retry_event = null;

    /// <summary>
    /// Holds the init result of whichever layout was made active, and dismiss_popup clears it when
    /// a retry starts.
    /// </summary>
    public bool ShowingCompletionPopup { get; private set; } 

    public void show(PuzzleGroup puzzle_group, bool end_of_group)
    {
        m_current_puzzle_group = puzzle_group;

        // A null group does nothing: no show, no timer stop.
        if (puzzle_group != null)
        {
            show();

            //stop the platinum timer
            puzzle_group.stop_platinum_timer();

            // Social buttons are enabled here, and the start branch below turns them off again.
            for (int i = 0; i < m_social_gameobjects.Length; ++i)
            {
                if (m_social_gameobjects[i] != null)
                {
                    NGUITools.SetActive(m_social_gameobjects[i], true);
                }
            }

            if (end_of_group)
            {
                // Only the active layout gets true; the others are initialised with false so they
                // stay out of view.
                ShowingCompletionPopup = m_group_complete_layout.init(true, puzzle_group, end_of_group);
                m_platinum_records = m_group_complete_layout.get_record_array();

                m_group_start_layout.init(false, puzzle_group, end_of_group);
                m_group_retry_layout.init(false, puzzle_group, end_of_group);
            }
            else
            {
                if(m_current_puzzle_group != null && m_current_puzzle_group.CurrentPlatinumRecords != 0)
                {
                    ShowingCompletionPopup = m_group_retry_layout.init(true, puzzle_group, end_of_group);
                    m_platinum_records = m_group_retry_layout.get_record_array();
                    // Only the retry layout listens for the retry timer; the listener hides the
                    // retry-now popup and unsubscribes itself.
                    PuzzleGroup.s_retry_timer_finish += puzzle_retry_timer_finish_listener;     

                    m_group_start_layout.init(false, puzzle_group, end_of_group);
                }
                else
                {
                    for (int i = 0; i < m_social_gameobjects.Length; ++i)
                    {
                        if (m_social_gameobjects[i] != null)
                        {
                            NGUITools.SetActive(m_social_gameobjects[i], false);
                        }
                    }
                    ShowingCompletionPopup = m_group_start_layout.init(true, puzzle_group, end_of_group);
                    m_group_retry_layout.init(false, puzzle_group, end_of_group);
                }
                m_group_complete_layout.init(false, puzzle_group, end_of_group);
            }
            
            m_group_label.text = GROUP_LABEL_PREFIX + m_current_puzzle_group.GroupName;
            // Slots with an index below this count are filled. Example: 3 slots and 2 records fill
            // and animate slots 0 and 1 and leave slot 2 empty.
            m_records_to_show = m_current_puzzle_group.CurrentPlatinumRecords;

            //Handle individual record animations and timings
            float total_time = 0;
            if (m_platinum_records != null)
            {
                for (int i = 0; i < m_platinum_records.Length; ++i)
                {
                    bool show_filled = i < m_records_to_show;
                    NGUITools.SetActive(m_platinum_records[i].m_empty_record.gameObject, !show_filled);
                    NGUITools.SetActive(m_platinum_records[i].m_filled_record.gameObject, show_filled);

                    if (show_filled)
                    {
                        m_platinum_records[i].m_tween.ResetToBeginning();
                        m_platinum_records[i].m_tween.enabled = true;
                        // The sound is delayed by the tween's own delay so each sound starts with
                        // its record's animation.
                        SoundManager.play_sound_static(SoundItem.SoundEnum.TUTORIAL_TIP_APPEAR, m_platinum_records[i].m_tween.delay);
                        total_time += m_platinum_records[i].m_tween.delay;

                        // Last one should play for full duration including tween animation
                        if (i == m_platinum_records.Length - 1)
                        {
                            total_time += m_platinum_records[i].m_tween.duration;
                        }
                    }
                }
            }
            // Each show starts with the retry-now popup hidden; only attempt_free_retry brings it
            // up.
            hide_retry_now_popup();
        }
    }

    /// <summary>
    /// While the retry timer runs, the player is offered a paid retry; otherwise the retry proceeds
    /// free.
    /// </summary>
    void attempt_free_retry()
    {
        // If the retry timer is active, show the option to pay to retry.
        if (m_current_puzzle_group != null && m_current_puzzle_group.RetryTimerActive)
        {
            show_retry_now_popup();
        }
        else
        {
            dismiss_popup(true);
        }
    }

    public void dismiss_popup()
    {
        dismiss_popup(false);
    }

    public void dismiss_popup(bool free_retry)
    {
        //IMPORTANT: Order of actions is important as there exists different results if the order
        //is changed
        if (m_current_puzzle_group != null)
        {
            // No records yet means the first platinum attempt, which costs nothing.
            if (m_current_puzzle_group.CurrentPlatinumRecords == 0)
            {
                begin_puzzle();
            }
            else if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.can_spend_currency_amount(ABVariables.PLATINUM_RETRY_COST.Value) || free_retry)
            {
                SoundManager.play_sound_static(SoundItem.SoundEnum.IAP_SUCCESSFUL);

                if (!free_retry)
                {
                    // The charge is made before the retry event is raised and before platinum mode
                    // starts.
                    MonoBehaviourSingleton<PlayerResourceManager>.Instance.spend_currency(ABVariables.PLATINUM_RETRY_COST.Value, false, false, PlayerResourceManager.CurrencySpendSource.PlatinumRetry);
                }

                ShowingCompletionPopup = false; //Clear ShowingCompletionPopup for first retry.

                if (s_platinum_retry_event != null)
                {
                    s_platinum_retry_event(m_current_puzzle_group, free_retry ? 0 : ABVariables.PLATINUM_RETRY_COST.Value);
                }
                begin_puzzle();
            }
            else
            {
                GameUIManager.Instance.show_error_message(INSUFFICIENT_COINS);
                // Returning skips dismiss, so the popup stays open after the error.
                return;
            }
        }
        dismiss();
    }

    void begin_puzzle()
    {
        // Subscribed before platinum mode is switched on, so an initialising event raised during
        // set_platinum_mode_active reaches the listener.
        PuzzleGroup.s_finished_initializing_event += finished_initializing_puzzle_group_listener;        
        m_current_puzzle_group.RetryTimerActive = false;    //Kill the retry timer, we're doing platinum now. (looks weird to have a retry timer pop up when you're doing platinum)
        m_current_puzzle_group.set_platinum_mode_active();
    }

    void finished_initializing_puzzle_group_listener(PuzzleGroup puzzle_group)
    {
        // Unsubscribes on the first event of any group; if that event is for another group,
        // nothing switches and it stops listening.
        PuzzleGroup.s_finished_initializing_event -= finished_initializing_puzzle_group_listener;

        if (puzzle_group == m_current_puzzle_group)
        {
            PuzzleGroupManager.Instance.switch_to_puzzle_group(m_current_puzzle_group.PuzzleGroupIdentifier);
            GameUIManager.Instance.switch_to_core_screen(GameUIManager.PanelScreenTypes.PuzzleScreen);
            // The tutorial category depends on the new-hint-flow flag.
            if (!ABVariables.NEW_HINT_FLOW_ENABLED.Value)
            {
                PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.Platinum);
            }
            else
            {
                PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.NewHintsLayoutPlatinum);
            }
        }
    }

    void post_to_facebook()
    {
        SocialNetworkingManager.Instance.post_to_facebook(false, m_current_puzzle_group);
    }

    void post_to_twitter()
    {
        SocialNetworkingManager.Instance.post_to_twitter(false, m_current_puzzle_group);
    }

    void show_help()
    {
        // The help set shown depends on the alternate map screen flag.
        if (ABVariables.ALTERNATE_MAP_SCREEN.Value)
        {
            TutorialManager.Instance.play_next_tutorial_tip_in_set(TutorialManager.TutorialTipCategories.PuzzleMapStarFeatureHelp);
        }
        else
        {
            TutorialManager.Instance.play_next_tutorial_tip_in_set(TutorialManager.TutorialTipCategories.PlatinumFeaturePopup);
        }
    }

    /// <summary>
    /// Fires when the retry timer ends, which removes the paid-retry offer.
    /// </summary>
    public void puzzle_retry_timer_finish_listener(PuzzleGroup puzzle_group)
    {
        PuzzleGroup.s_retry_timer_finish -= puzzle_retry_timer_finish_listener;
        hide_retry_now_popup();
    }

    void show_retry_now_popup()
    {
        m_retry_purchase_popup.SetActive(true);
    }

    void hide_retry_now_popup()
    {
        m_retry_purchase_popup.SetActive(false);
    }
}
