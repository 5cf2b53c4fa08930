/*
 * Keeps the player's coin, hint and platinum record balances, saves them on every change, and
 * moves a separate float display value for each toward its integer target. Every change goes
 * through a change_* method, which updates the balance, saves, sets the target, then either snaps
 * the display or starts change_currency_display_amount. The public gain and spend methods wrap
 * those changes and raise static events that carry the balance from before the change. Saves only
 * take effect after load_instance_data has run. Completed non-platinum puzzles add coins through
 * puzzle_completed_callback, and infinite-coin mode pins the coin balance at int.MaxValue and
 * blocks coin changes.
 */
using UnityEngine;
using System.Collections;

public class PlayerResourceManager : MonoBehaviourSingleton<PlayerResourceManager> {

	/// <summary>
	/// Written into the coin display value in place of a count while infinite coins are on.
	/// </summary>
	private const int INFINITY_SIDEWAYS = 8;

	public enum CurrencyGainSource {
		PuzzleSolved,
		IAP,
		Video,
		Offerwall,
		CrossPromo,
		NotificationReward,
		HintReward,
		Regen,
		Debug
	}

	public enum CurrencySpendSource
	{
		GroupUnlock,
		SetlistGroupUnlock,
		Power,
		Theme,
		PlatinumImageUnlock,
		PlatinumRetry,
		BuyHints
	}

	public enum CurrencyType {
		Currency,
		PlatinumRecords,
		Hints
	}

	public enum HintGainSource {
		InGameStore,
		IAP,
		Video,
		NotificationReward,
		HintReward,
		Debug
	}

	public enum HintSpendSource {
		Power,
		PlatinumImageUnlock
	}

	/// <summary>
	/// Raised by the InfiniteCoinsEnabled setter on every assignment, and by load_instance_data
	/// only when the loaded flag is true.
	/// </summary>
	public static event System.Action<bool> s_infinite_coins_changed;
	
	/// <summary>
	/// Handlers receive the balance from before the change, not the delta; under infinite coins
	/// these events still fire even though the balance did not move.
	/// </summary>
	public static event System.Action<int, CurrencyGainSource>	s_coins_gained_event;
	public static event System.Action<int, CurrencySpendSource>	s_coins_spent_event;
	public static event System.Action<int, HintGainSource>		s_hints_gained_event;
	public static event System.Action<int, HintSpendSource>		s_hints_spent_event;

	private bool m_has_loaded;

	/// <summary>
	/// Each float display value trails its int balance and is rounded by the get_display_* methods;
	/// the *_target_val field is what the display coroutine moves toward, and the m_changing_* flag
	/// marks a running coroutine for that type.
	/// </summary>
	private int m_currency_amount;
	private float m_currency_display;
	private int m_currency_target_val;

	private bool m_changing_currency;

	private int m_current_platinum_records;
	private float m_platinum_records_display;
	private int m_platinum_records_target_val;

	private bool m_changing_platinum_records;

	private int m_hints_amount;
	private float m_hints_display;
	private int m_hints_target_val;

	private bool m_changing_hints;

	/// <summary>
	/// Fraction of the remaining gap the display closes on each fixed step; at 0.05 a gap of 100
	/// shrinks by 5, then by 4.75, and so on.
	/// </summary>
	[SerializeField]
	private float m_currency_frame_delta = 0.05f;
	[SerializeField]
    private float m_currency_update_delay = 1.0f;

	/// <summary>
	/// Default only; init replaces it with the AB reward value.
	/// </summary>
	private int m_currency_value_per_puzzle = 5;
	public int CurrencyValuePerPuzzle { get { return m_currency_value_per_puzzle; } }

	private bool m_infinite_coins_enabled;

	public int CurrentCurrency { get { return m_currency_amount; } }
	public int CurrentPlatinumRecords { get { return m_current_platinum_records; } }
	public int CurrentHints { get { return m_hints_amount; } }

	public bool InfiniteCoinsEnabled {
		get { return m_infinite_coins_enabled; }
		set {
			// Assigning true forces the balance to int.MaxValue; assigning false resets the
			// balance to 200 and saves the flag only in debug builds, and in other builds it
			// clears the flag and leaves the balance untouched.
			m_infinite_coins_enabled = value;

			if (m_infinite_coins_enabled) {
				// Force the max amount of coins and lock it in
				m_currency_amount = int.MaxValue;
				m_currency_display = INFINITY_SIDEWAYS;
			} else {
				// Reset to some happy amount if we all of a sudden disable infinite coins
				if (Debug.isDebugBuild) {
					m_currency_amount = 200;
					m_currency_display = m_currency_amount;
					
					// Save to normal values
					SaveSystem.set_bool("PM::infinite_coins", m_infinite_coins_enabled);	
				}
			}

			if (s_infinite_coins_changed != null) {
				s_infinite_coins_changed(m_infinite_coins_enabled);
			}
		}
	}

	private void Awake() {
		// Registers this component as the shared instance before init runs.
		MonoBehaviourSingleton<PlayerResourceManager>.Instance = this;
		init();
	}

	private void init() {

		// Set up currency per puzzle from AB
		m_currency_value_per_puzzle = ABVariables.PUZZLE_COMPLETE_COIN_REWARD.Value;
		
		// Register with the appropriate events
		PuzzleGroupManager.s_puzzle_completed_event += puzzle_completed_callback;
	}

	/// <summary>
	/// Pays the per-puzzle reward with the delay and the animated display; wrong_guess_count does
	/// not affect the amount.
	/// </summary>
	private void puzzle_completed_callback(PuzzleGroup puzzle_group, int wrong_guess_count) {
		
		// Don't grant coins for platinum results - just ignore them!
		if (!puzzle_group.IsPlatinumMode) {
			gain_currency(m_currency_value_per_puzzle, true, false, CurrencyGainSource.PuzzleSolved);
		}
	}

	// Used as validity checks before allowing action
	public bool can_spend_currency_amount(int delta) {
		// True when infinite coins are on or the cost does not exceed the balance; with 10 coins a
		// cost of 10 passes and a cost of 11 fails.
		return InfiniteCoinsEnabled || !(delta > m_currency_amount);
	}

	public bool can_spend_hint() {
		// At least one hint must be held; spend_hint makes the same test before spending.
		return m_hints_amount > 0;
	}

	/// <summary>
	/// The delta may have any sign; spend_currency negates its delta and takes this same path.
	/// </summary>
	public void gain_currency(int delta, bool use_delay, bool update_display_immediately, CurrencyGainSource currency_gain_source) {
		int orig_amount = m_currency_amount;
		change_currency_amount(delta, use_delay, update_display_immediately);

		if (s_coins_gained_event != null) {
			s_coins_gained_event(orig_amount, currency_gain_source);
		}
	}

	public void spend_currency(int delta, bool use_delay, bool update_display_immediately, CurrencySpendSource currency_spend_source) {
		int orig_amount = m_currency_amount;
		change_currency_amount(-delta, use_delay, update_display_immediately);

		if (s_coins_spent_event != null) {
			s_coins_spent_event(orig_amount, currency_spend_source);
		}
	}

	/// <summary>
	/// Under infinite coins this returns before touching the balance, the save or the display.
	/// Otherwise it saves before the display work, so the stored balance is current even if the
	/// animation is cut short. Snapping the display also clears the running flag, so a running
	/// coroutine exits at its next check and sets the display to the target.
	/// </summary>
	private void change_currency_amount(int delta, bool use_delay, bool update_display_immediately) {

		if (InfiniteCoinsEnabled) {
			return;
		}

		m_currency_amount += delta;

		// Save immediately!
		save_instance_data();

		set_target_amount(CurrencyType.Currency, m_currency_amount);

		if (update_display_immediately) {
			m_currency_display = m_currency_amount;
			m_changing_currency = false;
		} else {
			// If a coroutine is already running for this type, the new one exits at once, but the
			// running one reads the new target on each step, so calls made close together merge
			// into one animation.
			StartCoroutine(change_currency_display_amount(CurrencyType.Currency, m_currency_amount, use_delay));				
		}
	}

	public void gain_hints(int delta, bool use_delay, bool update_display_immediately, HintGainSource hint_gain_source) {

		int orig_amount = m_hints_amount;
		change_hints_amount(delta, use_delay, update_display_immediately);

		if (s_hints_gained_event != null) {
			s_hints_gained_event(orig_amount, hint_gain_source);
		}
	}

	public void spend_hint(HintSpendSource source) {

		// With no hints this returns without changing anything or raising the spent event.
		if (m_hints_amount <= 0) {
			return;
		}

		int orig_amount = m_hints_amount;
		// A spend always takes exactly one hint and snaps the display without a delay.
		change_hints_amount(-1, false, true);

		if (s_hints_spent_event != null) {
			s_hints_spent_event(orig_amount, source);
		}
	}
	
	private void change_hints_amount(int delta, bool use_delay, bool update_display_immediately) {
		m_hints_amount += delta;

		// Save immediately!
		save_instance_data();

		set_target_amount(CurrencyType.Hints, m_hints_amount);
		
		if (update_display_immediately) {
			m_hints_display = m_hints_amount;
			m_changing_hints = false;
		} else {
			StartCoroutine(change_currency_display_amount(CurrencyType.Hints, m_hints_amount, use_delay));
		}
	}

	/// <summary>
	/// Public path for platinum records; it raises no event, and the delta may be negative.
	/// </summary>
	public void change_platinum_record_amount(int delta, bool use_delay, bool update_display_immediately) {
		m_current_platinum_records += delta;

		// Save immediately!
		save_instance_data();

		set_target_amount(CurrencyType.PlatinumRecords, m_current_platinum_records);

		// Change the display only
		if (update_display_immediately) {
			m_platinum_records_display = m_current_platinum_records;
			m_changing_platinum_records = false;
		} else {
			StartCoroutine(change_currency_display_amount(CurrencyType.PlatinumRecords, m_current_platinum_records, use_delay));
		}
	}

	/// <summary>
	/// Moves one display value toward its target in eased steps. The lock check at the start lets
	/// only one coroutine per type run. After the optional delay, each fixed-update step closes
	/// m_currency_frame_delta of the remaining gap, capped at the gap itself. The loop stops when
	/// the lock is cleared elsewhere or when rounding the display toward the target reaches it,
	/// using floor going down and ceiling going up. It then sets the display to the exact target
	/// and releases the lock.
	/// </summary>
	private IEnumerator change_currency_display_amount(CurrencyType currency_type, int target_amount, bool use_delay) {

		if (get_changing_coroutine_lock(currency_type)) {
			yield break;
		}

		set_changing_coroutine_lock(currency_type, true);

		if (use_delay) {
			yield return new WaitForSeconds(m_currency_update_delay);
		}
		
		while (true) {

			float delta = get_target_amount(currency_type) - get_display_amount(currency_type);

			// Mathf.Sign returns 1 for zero, so a display already at its target passes the ceiling
			// test and exits at once; a display of 99.6 heading up to 100 also stops, since its
			// ceiling is 100.
			if (!get_changing_coroutine_lock(currency_type) || 
			    (Mathf.Sign(delta) < 0 && Mathf.FloorToInt(get_display_amount(currency_type)) == get_target_amount(currency_type)) ||
			    (Mathf.Sign(delta) > 0 && Mathf.CeilToInt(get_display_amount(currency_type)) == get_target_amount(currency_type))) {
				break;
			}
			
			// From a display of 100 toward a target of 200 with a factor of 0.05, the steps are 5,
			// then 4.75, then about 4.51.
			set_display_amount(currency_type, get_display_amount(currency_type) + Mathf.Sign(delta) * Mathf.Min(m_currency_frame_delta * Mathf.Abs(delta), Mathf.Abs(delta)));

			yield return new WaitForFixedUpdate();
		}

		// Ensure exact amount!
		set_display_amount(currency_type, get_target_amount(currency_type));

		set_changing_coroutine_lock(currency_type, false);
	}

	/// <summary>
	/// These accessors map a CurrencyType to its field; a value outside the three is ignored on set
	/// and reads back as 0 or false.
	/// </summary>
	private void set_target_amount(CurrencyType currency_type, int target_amount) {
		if (currency_type == CurrencyType.Currency) {
			m_currency_target_val = target_amount;
		} else if (currency_type == CurrencyType.PlatinumRecords) {
			m_platinum_records_target_val = target_amount;
		} else if (currency_type == CurrencyType.Hints) {
			m_hints_target_val = target_amount;
		}
	}

	private int get_target_amount(CurrencyType currency_type) {
		if (currency_type == CurrencyType.Currency) {
			return m_currency_target_val;
		} else if (currency_type == CurrencyType.PlatinumRecords) {
			return m_platinum_records_target_val;
		} else if (currency_type == CurrencyType.Hints) {
			return m_hints_target_val;
		}
		return 0;
	}

	private void set_changing_coroutine_lock(CurrencyType currency_type, bool coroutine_lock) {
		if (currency_type == CurrencyType.Currency) {
			m_changing_currency = coroutine_lock;
		} else if (currency_type == CurrencyType.PlatinumRecords) {
			m_changing_platinum_records = coroutine_lock;
		} else if (currency_type == CurrencyType.Hints) {
			m_changing_hints = coroutine_lock;
		}
	}

	private bool get_changing_coroutine_lock(CurrencyType currency_type) {
		if (currency_type == CurrencyType.Currency) {
			return m_changing_currency;
		} else if (currency_type == CurrencyType.PlatinumRecords) {
			return m_changing_platinum_records;
		}  else if (currency_type == CurrencyType.Hints) {
			return m_changing_hints;
		} else {
			return false;
		}
	}

	private void set_display_amount(CurrencyType currency_type, float display_amount) {
		if (currency_type == CurrencyType.Currency) {
			m_currency_display = display_amount;
		} else if (currency_type == CurrencyType.PlatinumRecords) {
			m_platinum_records_display = display_amount;
		} else if (currency_type == CurrencyType.Hints) {
			m_hints_display = display_amount;
		}
	}

	private float get_display_amount(CurrencyType currency_type) {
		if (currency_type == CurrencyType.Currency) {
			return m_currency_display;
		} else if (currency_type == CurrencyType.PlatinumRecords) {
			return m_platinum_records_display;
		} else if (currency_type == CurrencyType.Hints) {
			return m_hints_display;
		} else {
			return 0.0f;
		}
	}
	
	/// <summary>
	/// Rounded to the nearest whole number for display; while infinite coins are on this returns
	/// the constant, not the balance.
	/// </summary>
	public int get_display_currency() {
		return Mathf.RoundToInt(m_currency_display);
	}

	public int get_display_platinum_records() {
		return Mathf.RoundToInt(m_platinum_records_display);
	}

	public int get_display_hints() {
		return Mathf.RoundToInt(m_hints_display);
	}
	
	/// <summary>
	/// Writes nothing until load_instance_data has run, so changes made before loading cannot
	/// overwrite the stored balances; the keys must match those read in load_instance_data.
	/// </summary>
	public void save_instance_data() {
		if (m_has_loaded) {
			SaveSystem.set_int("PM::currency_amount", m_currency_amount);
			SaveSystem.set_int("RM::hints_amount", m_hints_amount);
			SaveSystem.set_int("PM::platinum_records", m_current_platinum_records);
		}
	}

	/// <summary>
	/// Reads the balances with the AB starting values as defaults, snaps every display value to its
	/// balance, and only then sets m_has_loaded so that saves begin working; the infinite flag is
	/// read only in debug builds.
	/// </summary>
	public void load_instance_data () {

		m_currency_amount = SaveSystem.get_int("PM::currency_amount", ABVariables.STARTING_COINS.Value);
		m_hints_amount = SaveSystem.get_int("RM::hints_amount", ABVariables.STARTING_HINTS.Value);

		if (Debug.isDebugBuild) {
			m_infinite_coins_enabled = SaveSystem.get_bool("PM::infinite_coins", false);
		}

		// Set immediately to current amount
		m_currency_display = m_infinite_coins_enabled ? INFINITY_SIDEWAYS : m_currency_amount;

		// Force refresh infinity status
		if (m_infinite_coins_enabled && s_infinite_coins_changed != null) {
			s_infinite_coins_changed(m_infinite_coins_enabled);
		}

		// Set immediately to current amount
		m_hints_display = m_hints_amount;

		// Defaults to the current field, so with no saved value the field keeps what it already
		// holds, which is 0 unless it was changed before loading.
		m_current_platinum_records = SaveSystem.get_int("PM::platinum_records", m_current_platinum_records);

		// Set immediately to current amount
		m_platinum_records_display = m_current_platinum_records;

		m_has_loaded = true;
	}

}
