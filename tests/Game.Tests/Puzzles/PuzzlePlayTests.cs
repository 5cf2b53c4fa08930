/*
 * Tests core play in the built scene. Opening group 0 lays out its first answer and letters.
 * Correct letters earn the success popup, coins and a saved solved bit, while wrong letters bring
 * a try-again popup. Tapping a placed letter returns it, and progress reloads after a restart.
 * Answers follow the groups made in PuzzleScene.open, so group 0's puzzles read CATA, CATB and so
 * on.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests.Puzzles
{
	/// <summary>Choosing a group and playing its puzzles, through the game scene as the program builds it.</summary>
	public class PuzzlePlayTests : PuzzleTest
	{
		[Fact]
		public void choosing_an_unlocked_group_opens_its_puzzle_and_a_locked_one_the_locked_popup()
		{
			PuzzleGroupManager manager = PuzzleScene.open(0);
			Assert.Equal("CATA", SolutionUIManager.Instance.SolutionNoSpaces);
			// Fourteen active letter buttons make up the pool for the four-letter answer.
			Assert.Equal(14, SolutionUIManager.Instance.UILetterButtonPool.FindAll(b => b.gameObject.activeInHierarchy).Count);

			// Group 2 is locked, so clicking it opens the locked popup.
			manager.puzzle_group_click_failed(2);
			Assert.True(PuzzleScene.showing(PopupBase.PopupType.LockedGroupVideoNoTimers));
		}

		[Fact]
		public void right_letters_solve_the_puzzle_and_wrong_ones_give_try_again()
		{
			PuzzleGroupManager manager = PuzzleScene.open(0);
			int coins = PlayerResourceManager.Instance.CurrentCurrency;

			PuzzleScene.tap("CATA");
			EngineDriver.step(60);
			Assert.True(PuzzleScene.showing(PopupBase.PopupType.Success));
			Assert.Equal(coins + ABVariables.PUZZLE_COMPLETE_COIN_REWARD.Value, PlayerResourceManager.Instance.CurrentCurrency);
			// The solved bit is read at the index that was saved as current.
			Assert.True(SaveSystem.get_bit_array("PG_0::puzzle_status", PuzzleGroup.NUM_PUZZLES_IN_GROUP)[SaveSystem.get_int("PG_0::current_index", -1)]);

			PopupUIManager.Instance.dismiss_top_popup();
			EngineDriver.step(10);
			string answer = SolutionUIManager.Instance.SolutionNoSpaces;
			// Once the success popup closes, the group's second puzzle comes up.
			Assert.Equal("CATB", answer);
			// The right letters in the wrong order count as one wrong guess.
			PuzzleScene.tap("BTAC");
			Assert.True(PuzzleScene.showing(PopupBase.PopupType.TryAgain));
			Assert.Equal(1, manager.CurrentPuzzle.WrongGuessCount);
		}

		[Fact]
		public void a_placed_letter_tapped_again_goes_back_and_no_answer_is_checked_while_blanks_remain()
		{
			PuzzleScene.open(0);
			PuzzleScene.tap("CAT");
			Assert.Equal(1, SolutionUIManager.Instance.NumSolutionBlanks);
			// The T button that has left the jumbled state is the one that was just placed.
			UILetterButton placed = SolutionUIManager.Instance.UILetterButtonPool.Find(b => b.CharacterOnButton == 'T' && b.CurrentState != UILetterButton.State.Jumbled);
			placed.SendMessage("OnClick");
			EngineDriver.step();
			Assert.Equal(UILetterButton.State.Jumbled, placed.CurrentState);
			Assert.Equal(2, SolutionUIManager.Instance.NumSolutionBlanks);
			// While a blank is still open no answer is checked, so there is no try-again popup and
			// no wrong guess.
			Assert.False(PuzzleScene.showing(PopupBase.PopupType.TryAgain));
			Assert.Equal(0, PuzzleGroupManager.Instance.CurrentPuzzle.WrongGuessCount);
		}

		[Fact]
		public void progress_and_coins_survive_a_restart()
		{
			PuzzleScene.open(0);
			PuzzleScene.solve();
			string pool = PuzzleScene.pool();
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			// Reopening with keep_data resets only the engine and keeps the save folder, so the
			// scene loads from what was saved.
			EngineDriver.quit_application();

			PuzzleGroupManager manager = PuzzleScene.open(0, null, true);
			Assert.Equal(1, manager.get_puzzle_group(0).NumberOfPuzzlesCompleted);
			Assert.Equal(coins, PlayerResourceManager.Instance.CurrentCurrency);
			Assert.Equal("CATB", SolutionUIManager.Instance.SolutionNoSpaces);
			// The second puzzle comes back, and so does its exact jumbled pool.
			Assert.Equal(pool, PuzzleScene.pool());
		}
	}
}
