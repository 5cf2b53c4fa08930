/*
 * Power that solves a serialized number of letters, one by default, with its cost and free uses
 * taken from AB values; it succeeds when any letter was solved.
 */
using UnityEngine;

public class PowerSolveLetter : PowerBase {

	[SerializeField]
	private int m_num_letters_to_solve = 1;

	private bool m_solve_power_active = false;

	public char LastSolvedLetter { get; private set; }

	public override void init_power () {
		m_power_type = PowerType.SolveLetter;
		
		int solve_letter_cost = ABVariables.SOLVE_LETTER_COST.Value;
		if (solve_letter_cost >= 0) {
			this.currency_cost = solve_letter_cost;
		}
		
		set_up_free_uses(ABVariables.SOLVE_LETTER_FREE_USES.Value);

		base.init_power();
	}

	public override bool activate_power() {
		
		bool success = false;
		m_solve_power_active = true;

		if (PuzzleGroupManager.Instance != null) {
			// LastSolvedLetter keeps the final call's result, which can be the default char even
			// when an earlier pass succeeded.
			for (int i = 0; i < m_num_letters_to_solve && m_solve_power_active; i++) {
				LastSolvedLetter = PuzzleGroupManager.Instance.solve_letter();
				if (LastSolvedLetter != default(char)) {
					success = true;
				}		
			}
		}

		if (success) {
			m_is_power_use_half_cost = false;
			activate_power_use_event();
		}

		m_solve_power_active = false;
		return success;
	}

	private void puzzle_complete_callback(PuzzleGroup puzzle_group) {
		m_solve_power_active = false;
	}
}
