/*
 * Rate-us prompt whose title, message and optional don't-ask checkbox come from AB variables.
 * can_show_rate_us decides from internet access, three saved keys and the show limit, and
 * on_show_end counts each show. The buttons raise static events, save keys and dismiss.
 */
using System;
using UnityEngine;

public class PopupRateUs : PopupBase {

	private const string TIMES_SHOWN_KEY = "RateUs::TimesShown";
	private const string POPUP_CLICKED_KEY = "RateUs::PopupClicked";
	private const string DONT_ASK_AGAIN_KEY = "RateUs::DontAskClicked";

	public static event System.Action s_rate_us_dismissed_event;
	public static event System.Action s_rate_us_clicked_event;
	public static event System.Action s_rate_us_dont_ask_clicked_event;

	[SerializeField] 
	private UILabel m_popup_title;

	[SerializeField] 
	private UILabel m_popup_message;

	[SerializeField] 
	private GameObject m_default_layout;

	[SerializeField]
	private GameObject m_dont_ask_again_checkbox;
	[SerializeField]
	private GameObject m_dont_ask_again_checkmark;

	/// <summary>
	/// Toggled by the checkbox button; starts false and nothing in this class resets it between
	/// shows.
	/// </summary>
	private bool m_dont_ask_again_enabled;

	public override void init() {
		if (m_popup_title != null) {
			m_popup_title.text = ABVariables.RATE_US_TITLE.Value;
		}

		if (m_popup_message != null) {
			m_popup_message.text = ABVariables.RATE_US_MESSAGE.Value;
		}

		if (m_default_layout != null) {
			m_default_layout.SetActive(!ABVariables.RATE_US_DONT_ASK_ENABLED.Value);
		}

		if (m_dont_ask_again_checkbox != null) {
			m_dont_ask_again_checkbox.SetActive(ABVariables.RATE_US_DONT_ASK_ENABLED.Value);
		}
	}

	public static bool can_show_rate_us() {
		if (!GameUIManager.Instance.is_internet_available()) {
			return false;
		}

		if (SaveSystem.get_bool(POPUP_CLICKED_KEY, false)) {
			return false;
		}
		// A saved don't-ask choice blocks the prompt only while RATE_US_DONT_ASK_ENABLED is on.
		if (ABVariables.RATE_US_DONT_ASK_ENABLED.Value && SaveSystem.get_bool(DONT_ASK_AGAIN_KEY, false)) {
			return false;
		}
		// A negative RATE_US_TIMES_TO_SHOW removes the limit; e.g. a limit of 3 blocks the prompt
		// once the saved count reaches 3.
		if (ABVariables.RATE_US_TIMES_TO_SHOW.Value >= 0 &&
			ABVariables.RATE_US_TIMES_TO_SHOW.Value <= SaveSystem.get_int(TIMES_SHOWN_KEY, 0)) {
			return false;
		}
		return true;
	}


	protected override void on_show_end() {
		// Raises the saved count that can_show_rate_us compares with the limit.
		int times_shown = SaveSystem.get_int(TIMES_SHOWN_KEY, 0);
		SaveSystem.set_int(TIMES_SHOWN_KEY, times_shown + 1);
	}

	// Method is on a button
	public void dismiss_clicked() {
		// With the checkbox ticked, the don't-ask event fires instead of the dismissed event and
		// the choice is saved.
		if (!m_dont_ask_again_enabled) {
			if (s_rate_us_dismissed_event != null) {
				s_rate_us_dismissed_event();
			}
		} else {
			if (s_rate_us_dont_ask_clicked_event != null) {
				s_rate_us_dont_ask_clicked_event();
			}
			SaveSystem.set_bool(DONT_ASK_AGAIN_KEY, true);
		}
		dismiss();
	}

	// Method is on a button
	public void rate_us_clicked() {
		// Without internet nothing is saved, so the prompt can still appear later.
		if (!GameUIManager.Instance.is_internet_available()) {
			dismiss();
			GameUIManager.Instance.show_no_internet_dialog();
			return;
		}

		if (s_rate_us_clicked_event != null) {
			s_rate_us_clicked_event();
		}
		Application.OpenURL(URLData.Instance.get_url_by_app_type(AppType.RateUsButton));
		// Once this key is saved, can_show_rate_us returns false from then on.
		SaveSystem.set_bool(POPUP_CLICKED_KEY, true);

		dismiss();
	}

	// Method is on a button
	public void dont_ask_again_clicked() {
		m_dont_ask_again_enabled = !m_dont_ask_again_enabled;

		if (m_dont_ask_again_checkmark != null) {
			m_dont_ask_again_checkmark.SetActive(m_dont_ask_again_enabled);
		}
	}
}
