/*
 * Power that removes up to a serialized number of letters from the puzzle's letter pool, with its
 * cost and free uses taken from AB values.
 */
using UnityEngine;

public class PowerRemoveLetter : PowerBase {

	[SerializeField]
	private int m_num_letters_to_remove = 3;

	public string LastRemovedLetters { get; private set; }

	public override void init_power() {
		m_power_type = PowerType.RemoveLetter;

		// A negative AB cost keeps the serialized cost.
		int remove_letter_cost = ABVariables.REMOVE_LETTER_COST.Value;
		if (remove_letter_cost >= 0) {
			this.currency_cost = remove_letter_cost;
		}

		set_up_free_uses(ABVariables.REMOVE_LETTER_FREE_USES.Value);

		base.init_power();
	}

	public override bool can_use_power() {
		if (PuzzleGroupManager.Instance != null) {
			return PuzzleGroupManager.Instance.are_letters_available_for_removal();
		}
		return false;
	}
	
	public override bool activate_power() {

		if (PuzzleGroupManager.Instance != null && PuzzleGroupManager.Instance.are_letters_available_for_removal()) {
			
			LastRemovedLetters = string.Empty;
			// Each pass checks availability again, so with 3 letters requested and 2 removable it
			// removes 2 and still succeeds; default chars are not recorded.
			for (int i = 0; i < m_num_letters_to_remove; i++) {
				if (PuzzleGroupManager.Instance.are_letters_available_for_removal()) {
					char letter = PuzzleGroupManager.Instance.remove_letter_from_pool();
					if (letter != default(char)) {
						LastRemovedLetters += letter;	
					}
				}
			}

			m_is_power_use_half_cost = false;

			activate_power_use_event();

			return true;
		}

		return false;
	}
}
