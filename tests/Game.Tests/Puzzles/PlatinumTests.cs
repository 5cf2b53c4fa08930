using System.Collections;
using UnityEngine;
using Xunit;

namespace Game.Tests.Puzzles
{
	/// <summary>J14: a timed replay of a completed group earns records and a best time, saved.</summary>
	public class PlatinumTests : PuzzleTest
	{
		[Fact]
		public void a_platinum_run_under_the_time_earns_its_records_and_best_time()
		{
			PuzzleGroupManager manager = PuzzleScene.open(1, () => SaveSystem.set_bit_array("PG_0::puzzle_status", new BitArray(PuzzleGroup.NUM_PUZZLES_IN_GROUP, true)));
			PuzzleGroup group = manager.get_puzzle_group(0);
			Assert.True(group.IsPuzzleGroupComplete);
			PopupPlatinumComplete popup = (PopupPlatinumComplete)PopupUIManager.Instance.get_popup(PopupBase.PopupType.PlatinumStartOrFinish);
			popup.show(group, false);
			popup.dismiss_popup();
			EngineDriver.step(10);
			Assert.True(group.IsPlatinumMode);
			Assert.Same(group, manager.CurrentPuzzleGroup);

			PuzzleScene.solve(PuzzleGroup.NUM_PUZZLES_IN_GROUP - 1);
			Assert.False(group.IsPuzzleGroupComplete);
			PuzzleScene.tap(SolutionUIManager.Instance.SolutionNoSpaces);
			Assert.True(PuzzleScene.showing(PopupBase.PopupType.PlatinumStartOrFinish));
			Assert.True(popup.ShowingCompletionPopup);
			Assert.Equal(PuzzleGroup.MAX_PLATINUM_RECORDS_PER_GROUP, group.CurrentPlatinumRecords);
			Assert.Equal(3, SaveSystem.get_int("PG_0::platinum_records", -1));
			float best = SaveSystem.get_float("PG_0::best_time", -1f);
			Assert.InRange(best, 0.01f, PuzzleGroup.PLATINUM_TIME_RANGES[1]);
			Assert.Equal(group.BestPlatinumTime, best);
			Assert.Equal(3, PlayerResourceManager.Instance.CurrentPlatinumRecords);
		}
	}
}
