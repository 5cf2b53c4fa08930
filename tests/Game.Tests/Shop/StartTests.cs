/*
 * Runs the game start path up to PuzzleMain's finished-initializing event. It then checks that the
 * ad system was created, that IAP is ready for purchases, that the starter pack is available, and
 * that the ad system was asked for its profile and then the launch interstitial in that order.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Shop
{
	public class StartTests : ShopTest
	{
		[Fact]
		public void the_start_creates_the_ad_system_and_initialises_iap_which_runs_the_game_start_placement()
		{
			// An unlock level of 0 makes the starter pack available; the old value is restored in
			// finally.
			int unlock_level = ShopScene.ab(ABVariables.STARTER_PACK_UNLOCK_LEVEL, 0);
			int seen = AdSystem.Requests.Count;
			bool finished = false;
			PuzzleMain.on_game_finished_initializing_event += () => finished = true;
			ShopScene.start(saved: () =>
			{
				ShopScene.returning_player();
				TimeUtility.save_date_with_key("ASS::m_first_start_date", DateTime.Now.AddDays(-2));
			});
			ShopScene.ad_system_prefab();
			ShopScene.special_iap_prefab();
			try
			{
				EngineDriver.step();
				// The start's own late_init stops earlier, at the UI screens (not scene data here); its next step is this one.
				GameObject.Find("PuzzleMain").GetComponent<PuzzleMain>().StartCoroutine("instantiate_plugins");
				// Up to 600 frames are allowed for the plugins and IAP to finish.
				Assert.True(EngineDriver.run_until(() => finished, 600));
			}
			finally
			{
				ShopScene.ab(ABVariables.STARTER_PACK_UNLOCK_LEVEL, unlock_level);
			}

			Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(AdSystemPriteza)));
			Assert.True(IAPManager.Instance.ReadyForPurchases);
			Assert.True(PuzzleMain.StarterPackIAPAvailable);
			// Only profile and interstitial requests are compared, in the order they were made.
			Assert.Equal(new[] { "request_profile:Priteza.GooglePlay", "show_interstitial:" + ABVariables.GAME_LAUNCH_PLACEMENT },
				AdSystem.Requests.Skip(seen).Where(r => r.StartsWith("request_profile") || r.StartsWith("show_interstitial")));
		}
	}
}
