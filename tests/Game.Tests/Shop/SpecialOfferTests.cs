/*
 * Checks the gating of the special offer popup at game start: over repeated starts it shows at
 * most once, and it never shows within a player's first day or while the first tutorial is
 * unfinished.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests.Shop
{
	public class SpecialOfferTests : ShopTest
	{
		[Fact]
		public void the_game_start_placement_shows_at_most_one_special_offer_a_day()
		{
			ShopScene.start(saved: ShopScene.returning_player);
			ShopScene.special_iap_prefab();
			int shown = 0;
			// Counts every showing over the thirty starts.
			PopupSpecialIAP.on_popup_shown_event += name => shown++;

			PuzzleMain puzzle_main = GameObject.Find("PuzzleMain").GetComponent<PuzzleMain>();
			for (int i = 0; i < 30; i++)
			{
				puzzle_main.on_iap_manager_initialized_listener();
				// Dismissing keeps a shown popup from blocking later calls.
				if (PopupUIManager.Instance.is_popup_active(PopupBase.PopupType.SpecialIAP))
					PopupUIManager.Instance.get_popup(PopupBase.PopupType.SpecialIAP).dismiss();
			}

			Assert.Equal(1, shown);
		}

		[Fact]
		public void no_special_offer_in_the_first_day_or_while_the_first_tutorial_is_pending()
		{
			// All bits false marks no tutorial tip as completed.
			var tutorial_pending = new System.Collections.BitArray((int)TutorialManager.TutorialTipCategories.SIZE, false);
			foreach (System.Action saved in new System.Action[]
			{
				() => { ShopScene.returning_player(); TimeUtility.save_date_with_key("PuzzleMain::FirstRunTime", System.DateTime.Now.AddHours(-20)); },
				() => { ShopScene.returning_player(); SaveSystem.set_bit_array("Tutorial::CS", tutorial_pending); },
			})
			{
				ShopScene.start(saved: saved);
				// Each of the two saves is checked thirty times in a row.
				for (int i = 0; i < 30; i++)
					Assert.False(PopupSpecialIAP.can_show_popup(PopupSpecialIAP.PopupPlacement.GameStart));
			}
		}
	}
}
