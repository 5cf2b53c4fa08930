/*
 * A purchasable power that reveals the current puzzle's next platinum picture, records its use,
 * and keeps the configured cost when that cost is not negative.
 */
using UnityEngine;

public class PowerUnlockPlatinumPicture : PowerBase
{
	public PowerUnlockPlatinumPicture()
	{
	}
	
	public override void init_power()
	{
		m_power_type = PowerType.RevealCluePower;
		
		int actualCost = ABVariables.NEXT_PIC_COST.Value;
		// A negative NEXT_PIC_COST leaves the existing currency_cost in place.
		if (actualCost >= 0)
		{
			currency_cost = actualCost;
		}
		
		base.init_power();
	}
	
	public override bool can_use_power()
	{
		// Usable only while fewer than three platinum images have been revealed.
		if (PuzzleGroupManager.Instance != null &&
		    PuzzleGroupManager.Instance.CurrentPuzzle.CurrentPlatinumImage < 3)
		{
			return true;
		}
		
		return false;
	}
	
	public override bool activate_power()
	{
		if (can_use_power())
		{
			PuzzleGroupManager.Instance.CurrentPuzzle.fire_platinum_event(PuzzleGroupManager.Instance.CurrentPuzzle.CurrentPlatinumImage);
			activate_power_use_event();
			
			return true;
		}
		return false;
	}
}
