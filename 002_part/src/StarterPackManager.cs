/**
* @file StarterPackManager.cs
*/
using System;
using UnityEngine;




/**
* StarterPackManager is used to determine when a Starter Pack is available along with which
* Starter Pack name should be used.  Instead of rules that only revolve around progression,
* as was used for IAP_WordPackManager (i.e. QuestMap levels, PuzzleGroups unlocked, etc),
* Starter Packs use a combination of these two as well as the amount of time spent playing
* the game.  In addition, Starter Packs wait until later in the player's progression so that the 
* players that might chose to spend money on packs see the most benefit and value possible.
*/
static public class StarterPackManager
{
	/// <summary>
	/// Once set, the starter pack is never offered again.
	/// </summary>
	public const string SAVE_STRING_HAS_EVER_MADE_IAP = "IAP::HasEverMadePurchase"; //if we have purchased any Word Pack (this will not get reset via welcome back)

	#region PROPERTIES
	static public bool IsStarterPackAvailable
	{
		get
		{
			// First, we check to see if the player has ever made an IAP; this determines whether the
			// starter packs view, etc is accessible (it shows up until the first purchase, and
			// never shows up again).
			if (!SaveSystem.get_bool(SAVE_STRING_HAS_EVER_MADE_IAP, false))
			{
				//full game version 1.3 fixed a bug where the highest puzzle completed would not reflect
				//properly in the players save file.  since welcome back just updates your unlocked puzzles
				//the player might have multible starter packs high up in the list. to avoid that, we will
				//use the max of puzzle groups unlocked and completed to ensure the true level is designated
				int puzzle_group_level = Math.Max(PuzzleGroupManager.PuzzleGroupsUnlocked,PuzzleGroupManager.PuzzleGroupsCompleted);
				// Uses the larger of unlocked and completed groups. With 4 unlocked and 6
				// completed, 6 is compared with the threshold.
				if (puzzle_group_level >= ABVariables.STARTER_PACK_UNLOCK_LEVEL.Value)
				{
					//if that passes,
					return true; //the pack is available, dont do any more checks
				}
			}
			//its not available
			return false;
		}
	}
	
	static public string StarterPackName
	{
		get
		{
			// determine what pack to show (starting with one without penalty and increasing actual cost of the pack to the player)
			float seconds_since_install = (float)PuzzleMain.TimeSinceFirstLaunch.TotalSeconds;

			// Elapsed time is divided by the interval and truncated. With an interval of 86400 s,
			// 1.5 days gives 1 (second name). Two days or more gives the third.
			int pack_number = (int)(seconds_since_install / ABVariables.STARTER_PACK_CONVERSION_INTERVAL.Value);
			switch (pack_number)
			{
				case 0	:	return ABVariables.STARTER_PACK_IAP_NAME_ONE.Value;
				case 1	:	return ABVariables.STARTER_PACK_IAP_NAME_TWO.Value;
				default:	return ABVariables.STARTER_PACK_IAP_NAME_THREE.Value;
			}
		}
	}
	/// <summary>
	/// The name is recomputed on each read, so the offer can change as play time grows.
	/// </summary>
	static public IAPOffer StarterPackIAPOffer
	{
		get
		{
			return IAPManager.Instance.get_offer_by_name(StarterPackName);
		}
	}
	#endregion
}
