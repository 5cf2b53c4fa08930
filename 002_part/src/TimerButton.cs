/*
 * Drives the coin-regen button, showing at most one of four child objects: a countdown, a collect
 * prompt, a no-internet notice, or a spinning random number during collection. refresh_visibility
 * picks the state from puzzle progress, the collecting flag, CoinRegenManager's readiness and
 * network time. It runs on regen and network events, on enable, and from Update. A tap while a
 * reward is ready starts a coroutine chain that spins random numbers, collects the reward, then
 * clears the collecting flag after a pause.
 */
using UnityEngine;
using System.Collections;

public class TimerButton : MonoBehaviour {

	[SerializeField]
	private GameObject m_countdown_object;

	[SerializeField]
	private UILabel m_countdown_label;

	[SerializeField]
	private GameObject m_collect_object;

	[SerializeField]
	private GameObject m_internet_object;

	[SerializeField] private GameObject m_random_regen_object;

	[SerializeField] private UILabel m_random_regen_label;

	[SerializeField] private ParticleSystem m_random_regen_particles;

	[SerializeField] private float m_random_regen_spin_seconds = 3;

	[SerializeField] private float m_random_regen_number_update_seconds = 0.1f;

	private bool m_is_collecting = false;
	
	private void Awake() {

		// Events
		MonoBehaviourSingleton<CoinRegenManager>.Instance.on_coins_ready_event += on_coins_ready_listener;
		MonoBehaviourSingleton<CoinRegenManager>.Instance.on_coins_collected_event += on_coins_collected_listener;
		// The network query result arrives later through the success or failure listener, each of
		// which refreshes the state.
		NetworkTime.on_date_query_success_event += on_date_query_success_listener;
		NetworkTime.on_date_query_fail_event += on_date_query_failed_listener;
		
		// Query network time for network-dependent features
		NetworkTime.update_network_date();
		
		// Initial visibility
		refresh_visibility();
	}

	/// <summary>
	/// Calls to this method are compiled out unless DEBUG is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	private void validity_checks() {
		ABVariables.check_type<bool>(ABVariables.COIN_REGEN_REQUIRE_NETWORK);
		ABVariables.check_type<int>(ABVariables.COIN_REGEN_NUM_PUZZLES_COMPLETED);
	}

	private void on_coins_ready_listener(int amount) {
		refresh_visibility();
	}

	private void on_coins_collected_listener(int amount) {
		refresh_visibility();
	}

	private void on_date_query_success_listener(System.DateTime date) {
		refresh_visibility();
	}
	
	private void on_date_query_failed_listener() {
		refresh_visibility();
	}

	private void OnEnable() {
		refresh_visibility();
	}

	private void OnDisable() {
		// Clearing the flag lets the button leave the spinner state on its next refresh and accept
		// a new tap.
		if (m_is_collecting) {
			// Just disable, but let the regen process complete as normal
			m_is_collecting = false;
		}
	}

	/// <summary>
	/// States are checked in this order: locked until enough puzzle groups are complete, then the
	/// spinner while collecting, then collect when a reward is ready. Otherwise the countdown
	/// shows, replaced by the no-internet notice when the AB flag requires network and no login
	/// date is set.
	/// </summary>
	private void refresh_visibility() {

		// Regen unlock condition
		if (PuzzleGroupManager.PuzzleGroupsCompleted < ABVariables.COIN_REGEN_NUM_PUZZLES_COMPLETED.Value) {
			m_countdown_object.SetActive(false);
			m_collect_object.SetActive(false);
			m_internet_object.SetActive(false);
			m_random_regen_object.SetActive(false);
			
		} else if (m_is_collecting) {
			m_countdown_object.SetActive(false);
			m_collect_object.SetActive(false);
			m_internet_object.SetActive(false);
			m_random_regen_object.SetActive(true);
			
		} else if (MonoBehaviourSingleton<CoinRegenManager>.Instance.can_collect_reward()) {
			
			m_countdown_object.SetActive(false);
			m_internet_object.SetActive(false);
			m_random_regen_object.SetActive(false);
			m_collect_object.SetActive(true);
			
		} else {
			
			m_collect_object.SetActive(false);
			m_random_regen_object.SetActive(false);
			
			bool must_require_network_for_coin_regen = ABVariables.COIN_REGEN_REQUIRE_NETWORK.Value;
			bool can_access_network = NetworkTime.IsLoginDateSet;

			if (must_require_network_for_coin_regen && !can_access_network) {
				m_countdown_object.SetActive(false);
				m_internet_object.SetActive(true);
			} else {
				m_internet_object.SetActive(false);
				m_countdown_object.SetActive(true);	
			}
		}

		// Hidden objects are tagged Keep Off and shown ones Untagged, so each tag matches its
		// object's visibility after every refresh.
		m_collect_object.tag = m_collect_object.activeSelf ? "Untagged" : "Keep Off";
		m_countdown_object.tag = m_countdown_object.activeSelf ? "Untagged" : "Keep Off";
		m_internet_object.tag = m_internet_object.activeSelf ? "Untagged" : "Keep Off";
		m_random_regen_object.tag = m_random_regen_object.activeSelf ? "Untagged" : "Keep Off";
	}

	private void Update() {
		
		if (m_countdown_object.activeInHierarchy) {
			
			// Update the time remaining
			if (!MonoBehaviourSingleton<CoinRegenManager>.Instance.can_collect_reward()) {
				m_countdown_label.text = TimeHelper.format_time_variable_format(MonoBehaviourSingleton<CoinRegenManager>.Instance.get_time_remaining());
			}
		} else {
			// Every state other than the countdown and the no-internet notice is checked again
			// each frame, which is how the button leaves the spinner once collection ends.
			if (!m_internet_object.activeSelf) {
				refresh_visibility();
			}
		}
	}

	// main button event listener
	public void try_to_collect() {
		// The m_is_collecting guard makes repeated taps during a spin do nothing; the amount shown
		// is read before the reward is collected.
		if (MonoBehaviourSingleton<CoinRegenManager>.Instance.can_collect_reward()) {
			if (!m_is_collecting) {
				m_is_collecting = true;
				StartCoroutine(display_random_regen_coroutine(MonoBehaviourSingleton<CoinRegenManager>.Instance.get_current_award_amount()));
			}
		} else {
			
			if (ABVariables.COIN_REGEN_REQUIRE_NETWORK.Value && !NetworkTime.IsLoginDateSet) {
				// Show helpful feedback if we don't have network date
				GameUIManager.Instance.show_no_internet_coin_regen_dialog();	
			}
		}
	}

	/// <summary>
	/// The steps run in order: the spin finishes, a half-second pause follows, the reward is
	/// collected, and the flag stays set for two more seconds so the final number stays on screen.
	/// </summary>
	private IEnumerator display_random_regen_coroutine(int target_amount) {
		
		refresh_visibility();

		yield return StartCoroutine(cycle_random_numbers_coroutine(target_amount));
		
		yield return new WaitForSeconds(0.5f);

		MonoBehaviourSingleton<CoinRegenManager>.Instance.collect_reward();
		
		yield return new WaitForSeconds(2);

		m_is_collecting = false;
	}
	
	private IEnumerator cycle_random_numbers_coroutine(int target_amount) {

		// The bounds reach half the target either way using integer division. For 10 they are 5
		// and 15, and Random.Range on ints excludes the upper bound, so values 5 to 14 show. For 7
		// they are 4 and 10.
		int lower_bounds = target_amount - target_amount / 2;
		int upper_bounds = target_amount + target_amount / 2;
		
		m_random_regen_label.text = Random.Range(lower_bounds, upper_bounds).ToString();
		m_random_regen_particles.Play();
		
		float time_counter = 0f;
		float previous_time = Time.time;

		while (true) {
			
			yield return StartCoroutine(wait_for_update_time_counter());

			// Elapsed time comes from Time.time, so with the defaults of 3 seconds and 0.1 seconds
			// per update about 30 numbers show before the label settles on the real amount.
			time_counter += Time.time - previous_time;
			previous_time = Time.time;
			
			m_random_regen_label.text = Random.Range(lower_bounds, upper_bounds).ToString();

			if (time_counter >= m_random_regen_spin_seconds) {
				break;
			}
		}

		m_random_regen_label.text = target_amount.ToString();
		m_random_regen_particles.Stop();
	}

	/// <summary>
	/// Waits at least the update interval, adding Time.deltaTime after each end of frame.
	/// </summary>
	private IEnumerator wait_for_update_time_counter() {
		
		float time_counter = 0f;
		
		while (true) {

			yield return new WaitForEndOfFrame();
			
			time_counter += Time.deltaTime;
			
			if (time_counter >= m_random_regen_number_update_seconds) {
				break;
			}
		}
	}
}
