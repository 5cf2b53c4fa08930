/*
 * Manages a timed hint popup that an owner shows once an injected condition predicate is true.
 * Call init first: it stores where the popup goes after dismissal and deactivates it. On show, the
 * popup raises s_hint_shown_event, lines its arrow up with a target button, and listens for puzzle
 * completion and application quit. Two paths close it: desired_action_was_performed, or either of
 * those events. Both paths dismiss, unsubscribe, run the injected unregister action and report
 * through s_hint_performed_desired_action_event whether the player did the action.
 */
using UnityEngine;

//this class exists only because it's easier to add a bunch of these in parallel with the popups currently in existence than it is to
//change the popups and all associated prefabs
public class PopupHint : PopupTimed
{
    /// <summary>
    /// None is -1, so the real types run from 0 and SIZE equals their count (8).
    /// </summary>
    public enum HintType
    {
        None = -1,
        SwitchGroup,
        UsePower,
        UsePowerSpecialOffer,
        AskFriendNotLoggedIn,
        AskFriend,
        VisitShop,
        UseHints,
        UseHintsSpecialOffer,

        SIZE
    }

    static PopupHint()
    {
    }

    public static event System.Action<HintType> s_hint_shown_event;
    public static event System.Action<HintType, bool> s_hint_performed_desired_action_event;

    [SerializeField] protected bool m_show_once_per_session = false;
    [SerializeField] protected GameObject m_object_to_attach_to_when_showing = null;    
    [SerializeField] protected HintType m_hint_type = HintType.None;
    [SerializeField] protected PuzzleUIManager.PuzzleScreenButtonTypes m_target_button;
    [SerializeField] protected GameObject m_arrow;

    /// <summary>
    /// Set in on_show_start and never cleared here, so after one show this instance never reports
    /// its conditions as met again.
    /// </summary>
    protected bool m_shown = false;
    protected GameObject m_object_to_attach_to_after_dismissal = null;
    /// <summary>
    /// Injected with the unregister action through set_conditions_and_unregister_action; while it
    /// is null the hint never reports itself ready.
    /// </summary>
    System.Func<bool> m_are_conditions_met = null;
    System.Action m_unregister_action = null;

    public HintType Type { get { return m_hint_type; } }
    public GameObject ObjectToAttachToWhenShowing { get { return m_object_to_attach_to_when_showing; } }
    public bool ShowOncePerSession { get { return m_show_once_per_session; } }

    /// <summary>
    /// Call before the hint is used: it deactivates the object until a show activates it.
    /// </summary>
    public void init(GameObject object_to_attach_to_after_dismissal)
    {
        m_object_to_attach_to_after_dismissal = object_to_attach_to_after_dismissal;
        gameObject.SetActive(false);
    }

    public void set_conditions_and_unregister_action(System.Func<bool> conditions, System.Action unregister_action)
    {
        m_are_conditions_met = conditions;
        m_unregister_action = unregister_action;
    }

    /// <summary>
    /// Returns false if already shown or if no predicate is set; otherwise returns the predicate's
    /// answer.
    /// </summary>
    public bool are_conditions_met()
    {        
        if (m_shown)
            return false;

        return m_are_conditions_met != null ? m_are_conditions_met() : false;
    }

    /// <summary>
    /// The owner calls this when the player did what the hint suggested; it reports true to
    /// listeners.
    /// </summary>
    public void desired_action_was_performed()
    {
        dismiss_if_not_already_dismissed_and_perform_cleanup(true);
    }

    /// <summary>
    /// Handles the puzzle-completed event; the overload below handles the quit event. Both
    /// arguments are ignored.
    /// </summary>
    void desired_action_not_performed_before_completing_puzzle_or_quitting(PuzzleGroup unused = null, int wrong_guess_count = 0)
    {
        dismiss_if_not_already_dismissed_and_perform_cleanup(false);
    }

    void desired_action_not_performed_before_completing_puzzle_or_quitting()
    {
        desired_action_not_performed_before_completing_puzzle_or_quitting(null, 0);
    }

    /// <summary>
    /// Both the success path and the completion/quit path end here, so cleanup and the report
    /// happen once per path. dismiss is skipped if the popup is already down. Removing the handlers
    /// is harmless even if they were never added.
    /// </summary>
    private void dismiss_if_not_already_dismissed_and_perform_cleanup(bool did_desired_action)
    {
        if (!IsDismissed)
            dismiss();

        PuzzleGroupManager.s_puzzle_completed_event -= desired_action_not_performed_before_completing_puzzle_or_quitting;
        SessionManager.OnApplicationQuitEvent       -= desired_action_not_performed_before_completing_puzzle_or_quitting;
        if (m_unregister_action != null) m_unregister_action();

        // Listeners get the hint type and whether the desired action happened, e.g. (UseHints,
        // false) when the puzzle ends first.
        if (s_hint_performed_desired_action_event != null)
            s_hint_performed_desired_action_event(m_hint_type, did_desired_action);
    }

    protected override void on_show_start()
    {
        // Marking shown first makes are_conditions_met return false from now on.
        m_shown = true;
        if (s_hint_shown_event != null)
            s_hint_shown_event(m_hint_type);
        if (m_arrow != null)
        {
            // Only x is taken from the target button, so the arrow keeps its own height and depth.
            Vector3 new_position = m_arrow.transform.position;
            new_position.x = PuzzleUIManager.Instance.get_button_location(m_target_button).x;
            m_arrow.transform.position = new_position;
        }

        // Paired with the removals in dismiss_if_not_already_dismissed_and_perform_cleanup, so the
        // handlers live only while a shown hint is pending.
        PuzzleGroupManager.s_puzzle_completed_event += desired_action_not_performed_before_completing_puzzle_or_quitting;
        SessionManager.OnApplicationQuitEvent       += desired_action_not_performed_before_completing_puzzle_or_quitting;

    }

    protected override void on_dismiss_start()
    {
        // Moves the popup under the object given to init as dismissal starts.
        UnityHelper.add_child_to_parent(gameObject, m_object_to_attach_to_after_dismissal, false);
    }
}
