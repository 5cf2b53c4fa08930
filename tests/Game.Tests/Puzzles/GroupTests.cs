/*
 * Drives the puzzle scene that PuzzleScene builds through four flows: unlocking groups, the
 * out-of-puzzles popup, buying a premium pack and buying hints. Each test checks both the
 * in-memory state and the values written through SaveSystem. Every test opens a fresh scene, and
 * the PuzzleTest base tears it down afterwards, so save data and static state do not carry from
 * one test to the next. Coin checks compare against the balance read just before the action, so
 * they hold for any starting balance.
 */
using System.Collections;
using UnityEngine;
using Xunit;

namespace Game.Tests.Puzzles
{
	/// <summary>Unlocking groups, the out-of-puzzles notice, premium packs, hints bought with coins.</summary>
	public class GroupTests : PuzzleTest
	{
		[Fact]
		public void a_group_unlocks_when_its_timer_runs_out_and_when_paid_with_coins()
		{
			// Opening group 0 leaves group 1 locked at first. Groups are fetched by zero-based
			// index, so second and fourth are groups 1 and 3.
			PuzzleGroupManager manager = PuzzleScene.open(0);
			PuzzleGroup second = manager.get_puzzle_group(1);
			PuzzleGroup fourth = manager.get_puzzle_group(3);
			Assert.True(second.IsPuzzleGroupLocked);

			// Solving every puzzle of group 0 completes it. The five extra frames give the
			// completion handling time to run before the checks.
			PuzzleScene.solve(PuzzleGroup.NUM_PUZZLES_IN_GROUP);
			EngineDriver.step(5);
			Assert.True(manager.get_puzzle_group(0).IsPuzzleGroupComplete);
			Assert.False(second.IsPuzzleGroupLocked);
			// The unlock is saved under the group's key. The default of 1 means a missing key
			// would read as still locked.
			Assert.Equal(0, SaveSystem.get_int("PG_1::is_locked", 1));
			Assert.True(second.IsLoadedInMemory);

			Assert.True(fourth.IsPuzzleGroupLocked);
			// Clicking a locked group opens the locked popup, and that popup's unlock_group then
			// pays for the group.
			manager.puzzle_group_click_failed(3);
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			// Balance and cost are both read before unlocking, so the expected balance afterwards
			// is exactly coins minus cost.
			int cost = fourth.PuzzleGroupUnlockCost;
			((PopupLockedGroup)PopupUIManager.Instance.get_popup(PopupBase.PopupType.LockedGroupVideoNoTimers)).unlock_group();
			Assert.False(fourth.IsPuzzleGroupLocked);
			Assert.Equal(0, SaveSystem.get_int("PG_3::is_locked", 1));
			Assert.Equal(coins - cost, PlayerResourceManager.Instance.CurrentCurrency);
			// Paying also closes the locked popup.
			Assert.False(PuzzleScene.showing(PopupBase.PopupType.LockedGroupVideoNoTimers));
		}

		[Fact]
		public void finishing_the_last_puzzle_shows_the_out_of_puzzles_notice()
		{
			PuzzleGroupManager manager = PuzzleScene.open(0, () =>
			{
				// Before the scene loads, every packaged group except group 0 is saved with all of
				// its puzzles solved, so group 0 is the only work left.
				for (int i = 1; i < PuzzleGroupManager.NUM_PACKAGED_PUZZLE_GROUPS_PRITEZA; i++)
					SaveSystem.set_bit_array("PG_" + i + "::puzzle_status", new BitArray(PuzzleGroup.NUM_PUZZLES_IN_GROUP, true));
			});
			// Solving all but the last puzzle must not show the notice. The final solve shows it,
			// because nothing unsolved remains.
			PuzzleScene.solve(PuzzleGroup.NUM_PUZZLES_IN_GROUP - 1);
			Assert.False(PuzzleScene.showing(PopupBase.PopupType.OutOfPuzzles));
			PuzzleScene.solve();
			Assert.True(PuzzleScene.showing(PopupBase.PopupType.OutOfPuzzles));
		}

		[Fact]
		public void with_every_group_and_pack_done_the_notice_shows_ten_seconds_after_the_start()
		{
			PuzzleScene.open(0, () =>
			{
				// Both normal groups and premium pack groups are marked fully solved. Packs use
				// the _special status key.
				for (int i = 0; i < PuzzleGroupManager.NUM_PACKAGED_PUZZLE_GROUPS_PRITEZA; i++)
					SaveSystem.set_bit_array("PG_" + i + "::puzzle_status", new BitArray(PuzzleGroup.NUM_PUZZLES_IN_GROUP, true));
				for (int i = 0; i < PuzzleGroupManager.NUM_PACKAGED_PUZZLE_PACK_GROUPS_PRITEZA; i++)
					SaveSystem.set_bit_array("PG_" + i + "::puzzle_status_special", new BitArray(PuzzleGroup.NUM_PUZZLES_IN_GROUP, true));
			});
			// Nothing shows right at start. The notice appears only after ten seconds of engine
			// time.
			Assert.False(PuzzleScene.showing(PopupBase.PopupType.OutOfPuzzles));
			EngineDriver.step_seconds(10f);
			Assert.True(PuzzleScene.showing(PopupBase.PopupType.OutOfPuzzles));
		}

		[Fact]
		public void a_premium_pack_bought_with_coins_is_saved_as_bought()
		{
			PuzzleGroupManager manager = PuzzleScene.open(0);
			// Premium pack 0 starts out not bought.
			PuzzleGroup pack = manager.get_puzzle_pack_group(0);
			Assert.False(pack.SpecialPackIsPurchased);
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			PopupPurchaseSpecialPuzzlePack popup = (PopupPurchaseSpecialPuzzlePack)PopupUIManager.Instance.get_popup(PopupBase.PopupType.PurchaseSpecialPuzzlePack);
			// The popup is shown with the current balance, and unlock_group buys the pack. Thirty
			// frames let the purchase finish.
			popup.show(pack, coins, null);
			popup.unlock_group();
			EngineDriver.step(30);

			Assert.True(pack.SpecialPackIsPurchased);
			// The purchase is saved under the pack's key with the _special suffix, and it costs
			// the manager's PuzzlePackCost.
			Assert.True(SaveSystem.get_bool("PG_0::special_is_purchased_special"));
			Assert.Equal(coins - manager.PuzzlePackCost, PlayerResourceManager.Instance.CurrentCurrency);
			Assert.False(PuzzleScene.showing(PopupBase.PopupType.PurchaseSpecialPuzzlePack));
		}

		[Fact]
		public void hints_are_bought_with_coins_and_not_without_them()
		{
			PuzzleScene.open(0);
			PlayerResourceManager wallet = PlayerResourceManager.Instance;
			int coins = wallet.CurrentCurrency;
			int hints = wallet.CurrentHints;
			// The hints button is made on its own and clicked by message, the way the UI would
			// click it.
			UIPurchaseHintsButton button = TestScene.make<UIPurchaseHintsButton>("BuyHints");
			button.SendMessage("OnClick");
			EngineDriver.step(30);
			// Cost and amount come from ABVariables package 1, so the test follows whatever values
			// those hold. The new hint total must also be saved under RM::hints_amount.
			Assert.Equal(coins - ABVariables.get_int("HintPackages.Package1.Cost"), wallet.CurrentCurrency);
			Assert.Equal(hints + ABVariables.get_int("HintPackages.Package1.Amount"), wallet.CurrentHints);
			Assert.Equal(wallet.CurrentHints, SaveSystem.get_int("RM::hints_amount", -1));

			// After spending down to a single coin, the second click must leave that one coin and
			// the hint count unchanged.
			wallet.spend_currency(wallet.CurrentCurrency - 1, false, true, PlayerResourceManager.CurrencySpendSource.BuyHints);
			hints = wallet.CurrentHints;
			button.SendMessage("OnClick");
			Assert.Equal(1, wallet.CurrentCurrency);
			Assert.Equal(hints, wallet.CurrentHints);
		}
	}
}
