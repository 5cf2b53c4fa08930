/*
 * Confirms buying a locked puzzle group with coins. show records the group, the coin amount,
 * whether that amount covers PuzzlePackCost and a purchase callback, and it opens only for a
 * non-null group. on_show_start writes cost, description, image, title and the internet notice
 * from the group. on_show_end then enables the confirm or cannot-afford objects from CanUnlock and
 * the affordability flag. unlock_group marks the group purchased, spends PuzzlePackCost, runs the
 * callback and dismisses.
 */
using UnityEngine;

public class PopupPurchaseSpecialPuzzlePack : PopupBase {
	private const int PRITEZA_TIMED_DESCRIPTION_LINE_WIDTH = 600;
	private const float PRITEZA_TIMED_DESCRIPTION_SIZE = 40f;
	private const string TIMED_DESCRIPTION_STRING = "Unlock this group now for {0} {1}?";
	private const string TIMED_CANNOT_AFFORD_STRING = "You need {0} {1} to unlock\nthis group now.";

	private const string DESCRIPTION_STRING = "It costs XX coins to unlock this group! Unlock Now?";
	private const string CANNOT_AFFORD_TEXT = "You need XX more coins to unlock this setlist.";
	private const string CANNOT_UNLOCK_TEXT = "Complete more puzzle groups to make this group available.";

	[SerializeField]
	private UILabel m_cost_label;
	[SerializeField]
	private UILabel m_description_label;
	[SerializeField]
	private GameObject m_cannot_afford_gameobject;
	[SerializeField]
	private GameObject m_confirm_gameobject;
	[SerializeField]
	private GameObject m_cannot_afford_gameobject_test_case;
	[SerializeField]
	private GameObject m_confirm_gameobject_test_case;
	[SerializeField]
	private GameObject[] m_not_locked_gameobjects;
	[SerializeField]
	private UITexture m_selected_pack_image;
	[SerializeField]
	private UILabel m_selected_pack_title;
	[SerializeField]
	private UILabel m_internet_required_label;
	[SerializeField]
	private GameObject m_control_case_layout;
	[SerializeField]
	private GameObject m_test_case_layout;

	private PuzzleGroup m_current_puzzle_group;
	/// <summary>
	/// Coin amount passed to show; it is read only by the affordability test.
	/// </summary>
	private int m_current_currecy_amount;
	private bool m_can_spend_currency;
	/// <summary>
	/// Cost captured in show and passed to set_special_puzzle_pack_is_purchased; spend_currency in
	/// unlock_group reads PuzzlePackCost again.
	/// </summary>
	private int m_puzzle_pack_cost = 0;
	private System.Action m_purchase_successful_event;

	public void show(PuzzleGroup current_puzzle_group, int current_currecy_amount, System.Action purchase_successful_event) {
		m_current_puzzle_group = current_puzzle_group;
		m_current_currecy_amount = current_currecy_amount;
		m_can_spend_currency = m_current_currecy_amount >= PuzzleGroupManager.Instance.PuzzlePackCost;
		m_puzzle_pack_cost = PuzzleGroupManager.Instance.PuzzlePackCost;
		m_purchase_successful_event = purchase_successful_event;

		// Unity object test: a null or destroyed group leaves the popup closed, although the
		// fields above have already been overwritten.
		if (m_current_puzzle_group) {
			show();
		}
	}

	protected override void on_show_start() {
		if (m_cost_label != null) {
			// Cost text is blank for groups that cannot be unlocked yet.
			if (m_current_puzzle_group.CanUnlock) {
				m_cost_label.text = PuzzleGroupManager.Instance.PuzzlePackCost.ToString();
			}
			else {
				m_cost_label.text = string.Empty;
			}
		}

		if (m_description_label != null) {
			// Description precedence: not unlockable, then a running lock timer, then cannot
			// afford, then the plain offer.
			if(!m_current_puzzle_group.CanUnlock)
			{
				m_description_label.text = CANNOT_UNLOCK_TEXT;
			}
			else if(m_current_puzzle_group.IsLockedTimerActive)
			{
				string description;
				// While the lock timer runs, the quoted price is the group's own
				// PuzzleGroupUnlockCost, but the affordability flag still comes from the
				// PuzzlePackCost test in show; e.g. a cost of 1 gives "Unlock this group now for 1
				// coin?".
				int cost = m_current_puzzle_group.PuzzleGroupUnlockCost;

				if(m_can_spend_currency)
				{
					description = string.Format(TIMED_DESCRIPTION_STRING, cost, cost == 1 ? "coin" : "coins");
				}
				else
				{
					description = string.Format(TIMED_CANNOT_AFFORD_STRING, cost, cost == 1 ? "coin" : "coins");
				}
				m_description_label.text = description;
			}
			else if (!m_can_spend_currency) {
				// Shows the shortfall against PlayerResourceManager's current currency; e.g. a
				// cost of 100 with 60 coins gives "You need 40 more coins to unlock this
				// setlist.".
				m_description_label.text = CANNOT_AFFORD_TEXT.Replace("XX", (PuzzleGroupManager.Instance.PuzzlePackCost - MonoBehaviourSingleton<PlayerResourceManager>.Instance.CurrentCurrency).ToString());
			}
			else {
				m_description_label.text = DESCRIPTION_STRING.Replace("XX", PuzzleGroupManager.Instance.PuzzlePackCost.ToString());
			}
		}

		if (m_selected_pack_image != null) {
			m_selected_pack_image.mainTexture = m_current_puzzle_group.PuzzlePackButtonTexture;
		}

		if (m_selected_pack_title != null) {
			m_selected_pack_title.text = m_current_puzzle_group.PuzzlePackGroupName;
		}

		if (m_internet_required_label != null) {

			m_internet_required_label.gameObject.SetActive(!m_current_puzzle_group.IsAvailableWithoutDownload);
		}

		setup_case_study_info();
	}

	protected override void on_show_end() {
		if (m_confirm_gameobject) {
			// The confirm and cannot-afford objects are never active together, and both are hidden
			// when the group cannot be unlocked; the test-case copies follow the same rules.
			m_confirm_gameobject.SetActive(m_current_puzzle_group.CanUnlock && m_can_spend_currency);
		}

		if (m_cannot_afford_gameobject) {
			m_cannot_afford_gameobject.SetActive(m_current_puzzle_group.CanUnlock && !m_can_spend_currency);
		}

		if (m_confirm_gameobject_test_case) {
			m_confirm_gameobject_test_case.SetActive(m_current_puzzle_group.CanUnlock && m_can_spend_currency);
		}

		if (m_cannot_afford_gameobject_test_case) {
			m_cannot_afford_gameobject_test_case.SetActive(m_current_puzzle_group.CanUnlock && !m_can_spend_currency);
		}

		// Every non-null entry follows CanUnlock.
		for (int i = 0; i < m_not_locked_gameobjects.Length; i++) {
			
			if (m_not_locked_gameobjects[i]) {
				m_not_locked_gameobjects[i].SetActive(m_current_puzzle_group.CanUnlock);
			}
		}
	}

	protected override void on_dismiss_start() {
		base.on_dismiss_start();
	}

	public void unlock_group() {
		// Marks the purchase, then spends the coins, then runs the callback, then dismisses.
		m_current_puzzle_group.set_special_puzzle_pack_is_purchased(true, PuzzleGroup.GroupUnlockMethod.Coins, m_puzzle_pack_cost);
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.spend_currency(PuzzleGroupManager.Instance.PuzzlePackCost, true, false, PlayerResourceManager.CurrencySpendSource.SetlistGroupUnlock);

		if(m_purchase_successful_event != null)
		{
			m_purchase_successful_event();
		}
		dismiss();
	}

	private void open_shop() {
		dismiss();
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
	}


	/// <summary>
	/// Called on every show; it hides the test layout and shows the control layout.
	/// </summary>
	private void setup_case_study_info() {
		if (m_test_case_layout != null) {
			m_test_case_layout.SetActive(false);
		}

		if (m_control_case_layout != null) {
			m_control_case_layout.SetActive(true);
		}	
	}

}
