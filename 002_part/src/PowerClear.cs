/*
 * Power that clears the player's letters from the solution area, succeeding only when some
 * non-permanent letter is there to remove.
 */
using UnityEngine;

public class PowerClear : PowerBase {

	public override void init_power() {
		m_power_type = PowerType.ClearLetterBank;

		base.init_power();
	}

	public override bool activate_power() {

		if (SolutionUIManager.Instance != null && SolutionUIManager.Instance.are_there_non_permanent_letters_in_solution_area()) {
			SolutionUIManager.Instance.clear_solution_letters();

			activate_power_use_event();

			return true;
		}

		return false;
	}

}
