using UnityEngine;

// This is a misnomnomer. This is a collection of static manager-like functions that can be
// called directly by the plugin to hook into various areas of the game.
public class SongPluginHookups : MonoBehaviour {
	/// <summary>
	/// Stores the completed-puzzle count at which the next rate prompt is attempted.
	/// </summary>
	private const string RATE_US_PLAYER_PREF = "RateUs::NextAttempt";

	private int m_next_rate_us_attempt;

	public static SongPluginHookups s_instance = null;


	private void Awake() {
		// The most recent Awake replaces any earlier instance.
		s_instance = this;
		init();
	}


	private void init() {
		m_next_rate_us_attempt = PlayerPrefs.GetInt(RATE_US_PLAYER_PREF);

		PuzzleGroupManager.s_puzzle_completed_event += puzzle_completed_event;

		// GetInt returns 0 when the key is unset, so 0 means no schedule yet. Example: 10
		// completed plus a first-attempt value of 5 gives 15.
		if (m_next_rate_us_attempt == 0) {
			m_next_rate_us_attempt = PuzzleGroupManager.PuzzlesCompleted + ABVariables.PUZZLES_BEFORE_FIRST_RATE_ATTEMPT.Value;
			PlayerPrefs.SetInt(RATE_US_PLAYER_PREF, m_next_rate_us_attempt);
		}
	} // init()


	private void puzzle_completed_event(PuzzleGroup puzzle_group, int wrong_guess_count) {
		// The dismiss listener is added once each time the scheduled count is reached, and the
		// next threshold is saved right away.
		if (PuzzleGroupManager.PuzzlesCompleted == m_next_rate_us_attempt) {
			PopupUIManager.s_popup_dismiss_event += on_popup_dismiss_event_listener;

			m_next_rate_us_attempt = PuzzleGroupManager.PuzzlesCompleted + ABVariables.PUZZLES_BETWEEN_RATE_ATTEMPT.Value;
			PlayerPrefs.SetInt(RATE_US_PLAYER_PREF, m_next_rate_us_attempt);
		}
	} // puzzle_comnpleted_event()


	// Is there a better way to do this?
	private void on_popup_dismiss_event_listener(PopupBase dismissed_popup) {
		// Other popups are ignored, and the listener stays subscribed until a success popup is
		// dismissed.
		if (dismissed_popup.popup_type != PopupBase.PopupType.Success && dismissed_popup.popup_type != PopupBase.PopupType.PlatinumSuccess) {
			return;
		}

		// Unsubscribing here limits the prompt attempt to one per threshold.
		PopupUIManager.s_popup_dismiss_event -= on_popup_dismiss_event_listener;

		if (PopupRateUs.can_show_rate_us()) {
			PopupRateUs rate_us = PopupUIManager.Instance.get_popup(PopupBase.PopupType.RateUs) as PopupRateUs;
			if (rate_us != null) {
				rate_us.show();
			} // rate_us != null
		} // can_show_rate_us()
	} // on_popup_dismiss_event_listener()
} // SongPluginHookups
