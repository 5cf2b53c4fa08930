/*
 * Tests each coin-costed power against the scene. A power must change the puzzle as its kind says,
 * use up a free use before spending coins, and be refused with no effect when the balance is one
 * coin short of its cost. changed_as_said holds the check for each power. The last test checks
 * that a halved cost applies to one use only.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Puzzles
{
	/// <summary>Each power changes the letters as it says, spends a free use or coins, and is refused when unaffordable.</summary>
	public class PowerTests : PuzzleTest
	{
		/// <summary>
		/// Checks the given power's effect on the opening puzzle, which has a four-letter answer
		/// and a fourteen-letter pool. Remove must mark three pool letters as removed. Solve-letter
		/// must fill one of the four blanks. Shuffle must reorder the pool while keeping its
		/// letters. Clear must empty all four blanks. Any other power must lead to the success
		/// popup.
		/// </summary>
		static bool changed_as_said(PowerBase.PowerType type, string before)
		{
			SolutionUIManager solution = SolutionUIManager.Instance;
			switch (type)
			{
				case PowerBase.PowerType.RemoveLetter:
					return PuzzleScene.pool().Count(c => c == Puzzle.REMOVED_LETTER_SYMBOL) == 3;
				case PowerBase.PowerType.SolveLetter:
					return solution.NumSolutionBlanks == 3;
				case PowerBase.PowerType.ShuffleLetters:
					// A shuffled pool must differ from the old one yet hold the same letters,
					// which is checked by sorting both.
					return PuzzleScene.pool() != before && string.Concat(PuzzleScene.pool().OrderBy(c => c)) == string.Concat(before.OrderBy(c => c));
				case PowerBase.PowerType.ClearLetterBank:
					return solution.NumSolutionBlanks == 4;
				default:
					EngineDriver.step(30);
					return PuzzleScene.showing(PopupBase.PopupType.Success);
			}
		}

		[Theory]
		[InlineData(PowerBase.PowerType.RemoveLetter, 1)]
		[InlineData(PowerBase.PowerType.SolveLetter, 1)]
		[InlineData(PowerBase.PowerType.ShuffleLetters, 0)]
		[InlineData(PowerBase.PowerType.ClearLetterBank, 0)]
		[InlineData(PowerBase.PowerType.SolvePuzzle, 1)]
		public void a_power_changes_the_letters_and_spends_a_free_use_or_coins(PowerBase.PowerType type, int free_uses)
		{
			PuzzleScene.open(0);
			PowerManager powers = PuzzleScene.add_powers(40);
			PlayerResourceManager wallet = PlayerResourceManager.Instance;
			// Spends down to exactly 50 coins before the power is used.
			wallet.spend_currency(wallet.CurrentCurrency - 50, false, true, PlayerResourceManager.CurrencySpendSource.Power);
			// Clear needs letters already placed, so two letters are tapped in first.
			if (type == PowerBase.PowerType.ClearLetterBank)
				PuzzleScene.tap("CA");
			string before = PuzzleScene.pool();

			Assert.True(powers.use_power(type));
			EngineDriver.step();
			Assert.True(changed_as_said(type, before));
			int reward = type == PowerBase.PowerType.SolvePuzzle ? ABVariables.PUZZLE_COMPLETE_COIN_REWARD.Value : 0;
			// With a free use the 50 coins remain. Otherwise the 40-coin cost leaves 10. Solving
			// the puzzle adds the completion reward on top, and the used free use is saved as zero
			// left.
			Assert.Equal((free_uses == 1 ? 50 : 10) + reward, wallet.CurrentCurrency);
			if (free_uses == 1)
				Assert.Equal(0, SaveSystem.get_int(type + "::FreeUsesLeft", -1));

			if (type == PowerBase.PowerType.ClearLetterBank)
				PuzzleScene.tap("CA");
			// The balance is set one coin below the cost, so the power must be refused and the
			// pool left unchanged.
			wallet.spend_currency(wallet.CurrentCurrency - powers.get_power(type).currency_cost + 1, false, true, PlayerResourceManager.CurrencySpendSource.Power);
			before = PuzzleScene.pool();
			Assert.False(powers.use_power(type));
			Assert.Equal(before, PuzzleScene.pool());
		}

		[Fact]
		public void a_halved_cost_holds_for_the_next_power_used_alone()
		{
			PuzzleScene.open(0);
			PowerManager powers = PuzzleScene.add_powers(40);
			foreach (PowerBase.PowerType type in new[] { PowerBase.PowerType.ClearLetterBank, PowerBase.PowerType.SolveLetter })
			{
				// Halving makes the quoted cost 20 instead of 40, as ShuffleLetters shows, until
				// any one power is used; after that it is back to 40. The loop checks this twice,
				// with two different powers.
				powers.set_next_power_use_cost_in_half();
				Assert.Equal(20, powers.get_power(PowerBase.PowerType.ShuffleLetters).currency_cost);
				if (type == PowerBase.PowerType.ClearLetterBank)
					PuzzleScene.tap("CA");
				Assert.True(powers.use_power(type));
				Assert.Equal(40, powers.get_power(PowerBase.PowerType.ShuffleLetters).currency_cost);
			}
		}
	}
}
