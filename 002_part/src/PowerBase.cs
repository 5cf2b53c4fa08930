/*
 * Shared base for purchasable powers. Each subclass sets its PowerType and costs in init_power,
 * then calls the base init_power to record those costs as the originals. Costs are held separately
 * for normal and platinum puzzles, and currency_cost picks between them by whether a platinum
 * puzzle is active at the moment of the call. Optional free uses are counted and saved under a key
 * built from the power type, and a successful activation calls activate_power_use_event to raise
 * s_power_used.
 */
using UnityEngine;

public abstract class PowerBase : MonoBehaviour {

	public enum PowerType {
		None = -1,
		RemoveLetter,
		SolveLetter,
		UnlockPuzzleGroup,
		ClearLetterBank,
		RevealCluePower,
		ShuffleLetters,
		SolvePuzzle
	}

	[SerializeField]
	protected int m_currency_cost;

	[SerializeField]
	protected int m_platinum_cost;

	[SerializeField]
	protected string m_cannot_use_string = "Cannot Use";

	[SerializeField]
	protected string m_power_description = "Use Power";

	/// <summary>
	/// Setting this outside a platinum puzzle changes only the normal cost, so halving and
	/// restoring act on whichever mode is current.
	/// </summary>
	public int currency_cost {
		get { return PuzzleGroupManager.Instance.IsInPlatinumPuzzle ? m_platinum_cost : m_currency_cost; }
		set {
			if (PuzzleGroupManager.Instance.IsInPlatinumPuzzle) {
				m_platinum_cost = value;
			} else {
				m_currency_cost = value;
			}
		}
	}

	protected PowerType m_power_type = PowerType.None;

	protected bool m_is_power_use_half_cost = false;

	protected int m_original_currency_cost;
	protected int m_original_platinum_cost;

	protected int m_free_uses_left;
	protected string m_free_uses_save_string = string.Empty;

	public PowerType power_type { get { return m_power_type; } }
	public string cannot_use_string { get { return m_cannot_use_string; } }
	public string power_description_string { get { return m_power_description; } }
	
	public int OriginalCurrencyCost {
		get { return PuzzleGroupManager.Instance.IsInPlatinumPuzzle ? m_original_platinum_cost : m_original_currency_cost; }
	}

	public bool PowerUseAtHalfCost {
		get { return m_is_power_use_half_cost; }
		set { m_is_power_use_half_cost = value; }
	}

	public int FreePowerUsesRemaining {
		get { return m_free_uses_left; }
	}

	public bool UsingFreePowers {
		get { return !string.IsNullOrEmpty(m_free_uses_save_string); }
	}

	public static event System.Action<PowerBase> s_power_used;

	public virtual void init_power() {
		m_original_currency_cost = m_currency_cost;
		m_original_platinum_cost = m_platinum_cost;
	}

	/// <summary>
	/// Must run after m_power_type is set, because the type name forms the key, such as
	/// RemoveLetter::FreeUsesLeft; a negative count leaves the key empty, which keeps
	/// UsingFreePowers false.
	/// </summary>
	protected void set_up_free_uses(int uses) {

		// Can't have negative amounts
		if (uses < 0) {
			return;
		}

		m_free_uses_left = uses;
		m_free_uses_save_string = m_power_type + "::FreeUsesLeft";
	}

	public void spend_free_use() {
		m_free_uses_left--;
		SaveSystem.set_int(m_free_uses_save_string, m_free_uses_left);
	}

	public abstract bool activate_power ();

	public virtual void load_instance_data() {
		if (!string.IsNullOrEmpty(m_free_uses_save_string)) {
			m_free_uses_left = SaveSystem.get_int(m_free_uses_save_string, m_free_uses_left);
		}
	}

	public virtual bool can_use_power() {
		return true;
	}

	protected void activate_power_use_event() {
		// A used power has spent its half-cost offer, so PowerManager restores the costs.
		m_is_power_use_half_cost = false;
		if (s_power_used != null) {
			s_power_used(this);
		}
	}
}
