/*
 * Tests platinum mode, the timed replay of a group that is already complete. One test runs a full
 * replay that earns records and a saved best time. The other reveals the run's pictures by paying
 * coins, by using a power and by waiting. Both start from start_platinum, which seeds group 0 as
 * complete and begins its run through the start popup. Each test reads the balance before an
 * action and expects the exact difference after it.
 */
using System.Collections;
using UnityEngine;
using Xunit;

namespace Game.Tests.Puzzles
{
	/// <summary>A timed replay of a completed group earns records and a best time, saved.</summary>
	public class PlatinumTests : PuzzleTest
	{
		/// <summary>Group 1 saved as completed, its platinum run started from the start popup.</summary>
		static PopupPlatinumComplete start_platinum()
		{
			// The scene opens on group 1, while group 0 is saved as fully solved beforehand, so
			// group 0 is complete as soon as it loads.
			PuzzleGroupManager manager = PuzzleScene.open(1, () => SaveSystem.set_bit_array("PG_0::puzzle_status", new BitArray(PuzzleGroup.NUM_PUZZLES_IN_GROUP, true)));
			PuzzleGroup group = manager.get_puzzle_group(0);
			Assert.True(group.IsPuzzleGroupComplete);
			PopupPlatinumComplete popup = (PopupPlatinumComplete)PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumStartOrFinish);
			// Showing the start popup for the group and then dismissing it begins the run. Ten
			// frames let the group enter platinum mode and become the current group.
			popup.show(group, false);
			popup.dismiss_popup();
			EngineDriver.step(10);
			Assert.True(group.IsPlatinumMode);
			Assert.Same(group, manager.CurrentPuzzleGroup);
			return popup;
		}

		[Fact]
		public void a_platinum_run_under_the_time_earns_its_records_and_best_time()
		{
			PopupPlatinumComplete popup = start_platinum();
			PuzzleGroup group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;

			// Solving all but the last puzzle leaves the run unfinished. The final answer is
			// tapped directly rather than through solve, so the completion popup stays open for
			// the checks.
			PuzzleScene.solve(PuzzleGroup.NUM_PUZZLES_IN_GROUP - 1);
			Assert.False(group.IsPuzzleGroupComplete);
			PuzzleScene.tap(SolutionUIManager.Instance.SolutionNoSpaces);
			Assert.True(PuzzleScene.showing(PopupBase.PopupType.PlatinumStartOrFinish));
			Assert.True(popup.ShowingCompletionPopup);
			Assert.Equal(PuzzleGroup.MAX_PLATINUM_RECORDS_PER_GROUP, group.CurrentPlatinumRecords);
			// A fast run earns the maximum number of records, which the test expects to be three.
			// The count is saved per group and also added to the player's total.
			Assert.Equal(3, SaveSystem.get_int("PG_0::platinum_records", -1));
			float best = SaveSystem.get_float("PG_0::best_time", -1f);
			// The best time must be positive, no larger than the second time-range bound, and
			// equal to the group's in-memory value.
			Assert.InRange(best, 0.01f, PuzzleGroup.PLATINUM_TIME_RANGES[1]);
			Assert.Equal(group.BestPlatinumTime, best);
			Assert.Equal(3, PlayerResourceManager.Instance.CurrentPlatinumRecords);
		}

		[Fact]
		public void platinum_pictures_are_revealed_by_time_bought_with_coins_or_a_power_and_refused_when_poor()
		{
			start_platinum();
			PuzzleGroupManager manager = PuzzleGroupManager.Instance;
			// Powers are added at 40 coins each, so the reveal power has a known cost.
			PowerManager powers = PuzzleScene.add_powers(40);
			PlayerResourceManager wallet = PlayerResourceManager.Instance;
			int coins = wallet.CurrentCurrency;
			Assert.Equal(0, manager.CurrentPuzzle.CurrentPlatinumImage);

			// Images unlock in order. Asking for image 1 while image 0 is next does nothing, and
			// image 0 costs its entry in PLATINUM_COST_TO_UNLOCK_IMAGE.
			manager.platinum_unlock_image(1);
			Assert.Equal(0, manager.CurrentPuzzle.CurrentPlatinumImage);
			manager.platinum_unlock_image(0);
			Assert.Equal(1, manager.CurrentPuzzle.CurrentPlatinumImage);
			Assert.Equal(coins - PuzzleGroup.PLATINUM_COST_TO_UNLOCK_IMAGE[0], wallet.CurrentCurrency);

			int power_cost = powers.get_power(PowerBase.PowerType.RevealCluePower).currency_cost;
			// In platinum mode the reveal-clue power reveals the next picture and charges its own
			// coin cost on top.
			Assert.True(powers.use_power(PowerBase.PowerType.RevealCluePower));
			Assert.Equal(2, manager.CurrentPuzzle.CurrentPlatinumImage);
			Assert.Equal(coins - PuzzleGroup.PLATINUM_COST_TO_UNLOCK_IMAGE[0] - power_cost, wallet.CurrentCurrency);

			// With only one coin left, neither the coin unlock of image 2 nor the power succeeds.
			wallet.spend_currency(wallet.CurrentCurrency - 1, false, true, PlayerResourceManager.CurrencySpendSource.PlatinumImageUnlock);
			manager.platinum_unlock_image(2);
			Assert.False(powers.use_power(PowerBase.PowerType.RevealCluePower));
			Assert.Equal(2, manager.CurrentPuzzle.CurrentPlatinumImage);

			// Waiting one second past image 2's reveal time opens it for free, so the balance
			// stays at one coin.
			EngineDriver.step_seconds(PuzzleGroup.PLATINUM_IMAGE_REVEAL_TIMES[2] + 1);
			Assert.Equal(3, manager.CurrentPuzzle.CurrentPlatinumImage);
			Assert.Equal(1, wallet.CurrentCurrency);
		}
	}
}
