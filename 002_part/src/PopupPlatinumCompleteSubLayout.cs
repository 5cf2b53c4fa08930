/*
 * Fills one platinum-mode panel of a completion popup from a PuzzleGroup's times and record count.
 * Its return value tells the caller whether the panel was set up as the end-of-group result. init
 * runs first: it stores the group, switches labels and buttons, and may subscribe to the static
 * PuzzleGroup retry-timer events. Those events then drive update_timer_text and
 * puzzle_retry_timer_finish, which act only for the stored group, until OnDestroy unsubscribes.
 * When the alternate map screen is on without the vertical main menu, stars wording and art
 * replace records wording and art, and get_record_array returns the matching set.
 */
using UnityEngine;

public class PopupPlatinumCompleteSubLayout : MonoBehaviour {
	private const string INSUFFICIENT_COINS = "You do not have enough coins.";
	private const string START_GROUP = "Race the clock to get Platinum Records!";
	private const string PUZZLE_MAP_START_GROUP = "Race the clock to get Stars!";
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
	private const string DOUBLE_PLATINUM = "DOUBLE PLATINUM!";
	private const string TRIPLE_PLATINUM = "TRIPLE PLATINUM!";
	private const string STARS_DESCRIPTION = "One Star!";
	private const string STARS_TWO_DESCRIPTION = "Two Stars!";
	private const string STARS_THREE_DESCRIPTION = "Three Stars!";

	[SerializeField]
	private UILabel m_button_label;
	[SerializeField]
	private UILabel m_description_label;
	[SerializeField]
	private UILabel m_best_time_label;
	[SerializeField]
	private UILabel m_your_time_label;
	[SerializeField]
	private UILabel m_retry_timer_label;
	[SerializeField]
	private UILabel m_records_label;
	[SerializeField]
	private GameObject m_records_object;
	[SerializeField]
	private GameObject m_default_button;
	[SerializeField]
	private GameObject m_retry_button;
	[SerializeField]
	private GameObject m_timer_button;
	[SerializeField]
	private GameObject m_records_parent;
	[SerializeField]
	private GameObject m_stars_parent;
	/// <summary>
	/// Art for the records layout; get_record_array picks this array or m_platinum_stars using the
	/// same flag test that switches the two parents in init.
	/// </summary>
	[SerializeField]
	private PopupPlatinumComplete.RecordDescription[] m_platinum_records;
	[SerializeField]
	private PopupPlatinumComplete.RecordDescription[] m_platinum_stars;

	/// <summary>
	/// Group passed to the last shown init; both timer callbacks compare against it, so events
	/// raised for other groups leave this panel unchanged.
	/// </summary>
	private PuzzleGroup m_puzzle_group;

	/// <summary>
	/// Returns true only when the panel is shown for the end of a group; a hidden panel and both
	/// mid-group paths return false. With show false only the object is deactivated, so
	/// m_puzzle_group keeps its previous value.
	/// </summary>
	public bool init(bool show, PuzzleGroup puzzle_group, bool end_of_group) {
		if(!show)
		{
			gameObject.SetActive(false);
			return false;
		}
		gameObject.SetActive(true);
		m_puzzle_group = puzzle_group;

		// End of group: the current and best times and the record wording are written, the default
		// button gives way to the timer button, and the timer handlers are always subscribed.
		if(end_of_group)
		{
			// Records show unless the alternate map is on without the vertical menu, the exact
			// complement of the stars parent below.
			m_records_parent.SetActive(!ABVariables.ALTERNATE_MAP_SCREEN.Value || ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value);
			m_stars_parent.SetActive(ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value);
			if(m_description_label != null)
			{
				m_description_label.gameObject.SetActive(false);
			}
			if(m_your_time_label != null)
			{
				// Both times are formatted by TimeHelper.format_time_without_hours before being
				// put into their templates.
				m_your_time_label.text = string.Format(YOUR_TIME, TimeHelper.format_time_without_hours(puzzle_group.CurrentPlatinumTime));
			}
			if(m_best_time_label != null)
			{
				m_best_time_label.text = string.Format(BEST_TIME, TimeHelper.format_time_without_hours(puzzle_group.BestPlatinumTime));
			}
			if(m_records_label != null)
			{
				// Any count other than 2 or 3, including 0 and 1, keeps the single-record wording;
				// e.g. a count of 3 with the stars layout gives "Three Stars!", and without it
				// "TRIPLE PLATINUM!".
				string special_text = ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value ? STARS_DESCRIPTION : PLATINUM_RECORDS;
				switch(puzzle_group.CurrentPlatinumRecords) {
					case 2:
					special_text = ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value ? STARS_TWO_DESCRIPTION : DOUBLE_PLATINUM;
					break;
					case 3:
					special_text = ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value ? STARS_THREE_DESCRIPTION : TRIPLE_PLATINUM;
					break;
				}
				m_records_label.text = special_text;
			}

			if(m_default_button != null)
			{
				m_default_button.SetActive(false);
			}
			if(m_timer_button != null)
			{
				m_timer_button.SetActive(true);
			}

			// Handlers are removed before being added on static events, so repeated init calls keep
			// a single subscription; OnDestroy removes them.
			PuzzleGroup.s_update_retry_timer -= update_timer_text;
			PuzzleGroup.s_retry_timer_finish -= puzzle_retry_timer_finish;
			PuzzleGroup.s_update_retry_timer += update_timer_text;
			PuzzleGroup.s_retry_timer_finish += puzzle_retry_timer_finish;

			return true;
		}
		else
		{
			// No records earned yet: records and times are hidden, the start prompt for the active
			// layout is shown with a PLAY button, and the timer and retry buttons are hidden.
			if(puzzle_group.CurrentPlatinumRecords == 0)
			{
				if(m_records_object != null)
				{
					m_records_object.SetActive(false);
				}
				if(m_your_time_label != null)
				{
					m_your_time_label.gameObject.SetActive(false);
				}
				if(m_best_time_label != null)
				{
					m_best_time_label.gameObject.SetActive(false);
				}
				if(m_records_label != null)
				{
					m_records_label.gameObject.SetActive(false);
				}
				if(m_description_label != null)
				{
					m_description_label.text = ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value ? PUZZLE_MAP_START_GROUP : START_GROUP;
				}
				if(m_timer_button != null)
				{
					m_timer_button.gameObject.SetActive(false);
				}
				if(m_retry_button != null)
				{
					m_retry_button.SetActive(false);
				}
				if(m_button_label != null)
				{
					m_button_label.text = PLAY;
				}
			}

			else
			{
				// Records already earned: same parent switch and wording as the end-of-group path,
				// but only the best time is written and the your-time label is left as it was.
				m_records_parent.SetActive(!ABVariables.ALTERNATE_MAP_SCREEN.Value || ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value);
				m_stars_parent.SetActive(ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value);
				if(m_description_label != null)
				{
					m_description_label.gameObject.SetActive(false);
				}
				if(m_records_label != null)
				{
					string special_text = ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value ? STARS_DESCRIPTION : PLATINUM_RECORDS;
					switch(puzzle_group.CurrentPlatinumRecords) {
						case 2:
						special_text = ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value ? STARS_TWO_DESCRIPTION : DOUBLE_PLATINUM;
						break;
						case 3:
						special_text = ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value ? STARS_THREE_DESCRIPTION : TRIPLE_PLATINUM;
						break;
					}
					m_records_label.text = special_text;
				}
				if(m_best_time_label != null)
				{
					m_best_time_label.text = string.Format(BEST_TIME, TimeHelper.format_time_without_hours(puzzle_group.BestPlatinumTime));
				}

			if(m_default_button != null)
			{
				m_default_button.SetActive(false);
			}
				// Handlers are subscribed only while the group's retry timer is running; otherwise
				// the timer button is hidden and no subscription is added here.
				if(puzzle_group.RetryTimerActive)
				{
					PuzzleGroup.s_update_retry_timer -= update_timer_text;
					PuzzleGroup.s_retry_timer_finish -= puzzle_retry_timer_finish;
					PuzzleGroup.s_update_retry_timer += update_timer_text;
					PuzzleGroup.s_retry_timer_finish += puzzle_retry_timer_finish;

					if(m_timer_button != null)
					{
						m_timer_button.SetActive(true);
					}
				}
				else if(m_timer_button != null)
				{
					m_timer_button.SetActive(false);
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Hides the timer button when the stored group's retry timer ends; before any shown init,
	/// m_puzzle_group is null and every non-null group is ignored.
	/// </summary>
	private void puzzle_retry_timer_finish(PuzzleGroup puzzle_group) {
		if(m_timer_button != null && puzzle_group == m_puzzle_group)
		{
			m_timer_button.SetActive(false);
		}
	}

	/// <summary>
	/// Called on each retry-timer update; rewrites the countdown only for the stored group.
	/// </summary>
	public void update_timer_text(float time_remaining, PuzzleGroup puzzle_group) {
		if(m_retry_timer_label != null && puzzle_group == m_puzzle_group)
		{
			m_retry_timer_label.text = TimeHelper.format_time_without_hours(time_remaining);
		}
	}

	public PopupPlatinumComplete.RecordDescription[] get_record_array() {
		return ABVariables.ALTERNATE_MAP_SCREEN.Value && !ABVariables.VERTICAL_MAIN_MENU_ENABLED.Value ? m_platinum_stars : m_platinum_records;
	}

	/// <summary>
	/// Removes both static handlers so the static events stop calling into this destroyed
	/// component.
	/// </summary>
	private void OnDestroy() {
		PuzzleGroup.s_update_retry_timer -= update_timer_text;
		PuzzleGroup.s_retry_timer_finish -= puzzle_retry_timer_finish;
	}
}
