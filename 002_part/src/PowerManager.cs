using UnityEngine;

/// <summary>
/// Finds powers by type and charges for them. Coins or free uses pay under the old flow; under the
/// new hint flow one hint pays for any power with a positive cost.
/// </summary>
public class PowerManager : MonoBehaviour {

	[SerializeField]
	private PowerBase[] m_power_scripts;

	private static PowerManager s_instance = null;

	public static event System.Action<PowerBase.PowerType> on_power_used_event;

	private void Awake() {
		if (s_instance == null) {
			s_instance = this;
			init();
		}
	}

	public static PowerManager Instance {
		get {
			if (s_instance == null) {
				// Lazy lookup for callers that run before Awake. It relies on an object named
				// "PowerManager" being in the scene.
				s_instance = GameObject.Find("PowerManager").GetComponent<PowerManager>();
				s_instance.init();
			}
			return s_instance;
		}
	}

	private void init() {

		for (int i = 0; i < m_power_scripts.Length; i++) {
			if (m_power_scripts[i]) {
				m_power_scripts[i].init_power();
			}
		}
	}

	public bool use_power(PowerBase.PowerType power_type) {
		return use_power(get_power(power_type));
	}

	public bool use_power(PowerBase power_script) {

		// Bail if not valid
		if (power_script == null) {
			return false;
		}

		// If new hint flow is NOT enabled, just start power as normal
		if (!ABVariables.NEW_HINT_FLOW_ENABLED.Value) {

			// Double check cost
			if (!(MonoBehaviourSingleton<PlayerResourceManager>.Instance.can_spend_currency_amount(power_script.currency_cost)
			      || power_script.FreePowerUsesRemaining > 0)) {
				return false;
			}

			// Run power
			if (power_script.activate_power()) {

				// Remove currency by cost!
				if (power_script.FreePowerUsesRemaining > 0) {
					power_script.spend_free_use();
				} else {
					MonoBehaviourSingleton<PlayerResourceManager>.Instance.spend_currency(power_script.currency_cost, false, false, PlayerResourceManager.CurrencySpendSource.Power);
				}

				// Power is used at normal price, set back to original if it was at half cost
				if (!power_script.PowerUseAtHalfCost) {
					set_power_use_cost_back_to_original();
				}
				
				// Broadcast new power used
				if (on_power_used_event != null) {
					on_power_used_event(power_script.power_type);
				}

				return true;
			}

			return false;
		}
		
		// New Hint Flow enabled - always 0 cost for every power, just decrease user's current hint cost
		else {

			// If item has a cost of 0, just activate
			if (power_script.currency_cost <= 0) {
				// The result of activation is ignored: a zero-cost power reports success and fires
				// the event even when it did nothing.
				power_script.activate_power();
				if (on_power_used_event != null) {
					on_power_used_event(power_script.power_type);
				}
				
				// No hint cost!
				return true;
			}

			// If we can afford the power, activate power
			if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.can_spend_hint()) {
				if (power_script.activate_power()) {
					if (on_power_used_event != null) {
						on_power_used_event(power_script.power_type);
					}
					// The event fires before the hint is spent, so listeners still see the old
					// hint count.
					MonoBehaviourSingleton<PlayerResourceManager>.Instance.spend_hint(PlayerResourceManager.HintSpendSource.Power);
					return true;
				}
			}
			
			return false;
		}
	}

	public PowerBase get_power(PowerBase.PowerType power_type) {
		if (power_type != PowerBase.PowerType.None) {
			for (int i = 0; i < m_power_scripts.Length; i++) {
				if (m_power_scripts [i] && m_power_scripts [i].power_type == power_type) {
					return m_power_scripts [i];
				}
			}
		}
		return null;
	}

	// This puts the power costs in half for the next power use only.
	public void set_next_power_use_cost_in_half() {
		
		// Reduce power cost
		for (int i = 0; i < m_power_scripts.Length; i++) {
			PowerBase power = m_power_scripts[i];
			if (power != null) {
				power.PowerUseAtHalfCost = true;
				// Integer halving rounds down, e.g. 5 becomes 2. Only the cost for the current
				// mode is halved.
				power.currency_cost = power.currency_cost / 2;
			}
		}
	}

	// Put the power cost back to it's original
	private void set_power_use_cost_back_to_original() {	

		// Restore power cost
		for (int i = 0; i < m_power_scripts.Length; i++) {
			PowerBase power = m_power_scripts[i];
			if (power != null) {
				power.currency_cost = power.OriginalCurrencyCost;
			}
		}
	}

	public bool can_purchase_power(PowerBase.PowerType power_type) {
		
		PowerBase power = get_power(power_type);
		
		if (power) {

			if (!ABVariables.NEW_HINT_FLOW_ENABLED.Value)  {
				return power.FreePowerUsesRemaining > 0 || MonoBehaviourSingleton<PlayerResourceManager>.Instance.can_spend_currency_amount(power.currency_cost);
				
			} else {
				// Free if cost is 0 (which it always is), OR if we can spend hint on the power (new AB way)
				return (power.currency_cost <= 0) || (MonoBehaviourSingleton<PlayerResourceManager>.Instance.can_spend_hint());
			}
		}
		
		return false;
	}

	public bool UsingFreePowers {
		get {

			// IF new hint flow enabled, we don't need this any more
			if (ABVariables.NEW_HINT_FLOW_ENABLED.Value) {
				return false;
			}

			for (int i = 0; i < m_power_scripts.Length; i++) {
				// Like init, this loop skips null entries.
				if (m_power_scripts[i] && m_power_scripts[i].UsingFreePowers) {
					return true;
				}
			}
			return false;
		}
	}

	public void load_instance_data() {
		for (int i = 0; i < m_power_scripts.Length; i++) {
			if (m_power_scripts[i]) {
				m_power_scripts[i].load_instance_data();
			}
		}
	}
}
