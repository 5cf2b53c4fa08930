/*
 * Power that solves the whole current puzzle, with its cost and free uses taken from AB values;
 * init_power also subscribes it to puzzle completion.
 */
using UnityEngine;

public class PowerSolvePuzzle : PowerBase {

	private bool m_solve_power_active = false;

	public override void init_power () {
		PuzzleGroupManager.s_puzzle_completed_event += puzzle_complete_callback;

		m_power_type = PowerType.SolvePuzzle;
		
		int solve_puzzle_cost = ABVariables.SOLVE_PUZZLE_COST.Value;
		if (solve_puzzle_cost >= 0) {
			this.currency_cost = solve_puzzle_cost;
		}
		
		set_up_free_uses(ABVariables.SOLVE_PUZZLE_FREE_USES.Value);

		base.init_power();
	}

	public override bool activate_power() {
		
		// Only the puzzle-completed callback clears this flag, so further uses before completion
		// return false.
		if (m_solve_power_active) {
			return false;
		}

		bool success = false;
		m_solve_power_active = true;
		
		if (PuzzleGroupManager.Instance != null) {
			if (PuzzleGroupManager.Instance.solve_puzzle()) {
				success = true;
			}
		}

		if (success) {
			m_is_power_use_half_cost = false;
			activate_power_use_event();
		}

		return success;
	}

	private void puzzle_complete_callback(PuzzleGroup puzzle_group, int wrong_guess_count) {
		m_solve_power_active = false;
	}
}
