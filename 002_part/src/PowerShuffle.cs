/// <summary>
/// Power that reshuffles the jumbled letters; it succeeds whenever a PuzzleGroupManager instance
/// exists.
/// </summary>
public class PowerShuffle : PowerBase {

	public override void init_power() {
		m_power_type = PowerType.ShuffleLetters;

		base.init_power();
	}

	public override bool activate_power() {

		if (PuzzleGroupManager.Instance != null) {
			PuzzleGroupManager.Instance.shuffle_jumbled_letters();

			activate_power_use_event();

			return true;
		}

		return false;
	}

}
