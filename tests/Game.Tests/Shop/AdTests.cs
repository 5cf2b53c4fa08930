using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests.Shop
{
	public class AdTests : ShopTest
	{
		static void returning_player_past_the_install_delay()
		{
			ShopScene.returning_player();
			TimeUtility.save_date_with_key("ASS::m_first_start_date", DateTime.Now.AddDays(-2));
		}

		/// <summary>As PuzzleMain.instantiate_plugins creates it, then one frame for its Start.</summary>
		static void start_ads()
		{
			ShopScene.ad_system_prefab();
			UnityHelper.instantiate_singleton<AdSystem4Pics>(PluginPrefabReferences.AdSystem);
			EngineDriver.step();
		}

		static void group_completed_and_popup_dismissed()
		{
			var raise = (Action)typeof(PuzzleGroupManager).GetField("s_puzzle_group_completed_and_popup_dismissed_event", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			raise();
		}

		[Fact]
		public void interstitials_are_asked_for_at_the_named_placements_until_ad_removal_is_bought()
		{
			ShopScene.start(saved: returning_player_past_the_install_delay);
			int seen = AdSystem.Requests.Count;
			start_ads();
			group_completed_and_popup_dismissed();
			EngineDriver.FrameSeconds = 1f;
			EngineDriver.step(ABVariables.IDLE_INTERSTITIAL_TIME.Value + 2);

			List<string> asked = AdSystem.Requests.Skip(seen).ToList();
			Assert.Contains("request_profile:Priteza.GooglePlay", asked);
			Assert.Contains("enable_banner:default", asked);
			Assert.Contains("cache_interstitial:" + ABVariables.GAME_LAUNCH_PLACEMENT, asked);
			Assert.Contains("show_interstitial:" + ABVariables.GROUP_COMPLETE_PLACEMENT, asked);
			Assert.Contains("show_interstitial:" + ABVariables.IDLE_PLACEMENT, asked);
			Assert.Equal(ABVariables.GAME_QUIT_PLACEMENT, AdSystem.quit_interstitial_placement);

			BillingStore.test_set_paid("ad_disabler");
			try
			{
				IAPIDs.IAPAdDisabler.purchase(new Dictionary<string, string>());
			}
			finally
			{
				BillingStore.test_set_paid("ad_disabler", false);
			}
			seen = AdSystem.Requests.Count;
			group_completed_and_popup_dismissed();
			Assert.Equal(new[] { "hide_banner", "disable_banner" }, AdSystem.Requests.Skip(seen - 2));
		}

		[Fact]
		public void a_granted_video_reward_gives_coins_and_an_offer_wall_gives_what_it_reports()
		{
			ShopScene.start();
			PopupCoinReward popup = ShopScene.popup<PopupCoinReward>("m_coin_reward_popup", PopupBase.PopupType.CoinRewardMessage);
			TestScene.set(popup, "m_label", TestScene.make<UILabel>("Label", popup.gameObject));
			SongAdLogic.initialize();
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			int seen = AdSystem.Requests.Count;

			SongAdLogic.on_free_coins_button_click("FreeCoins");
			AdSystem.test_grant_reward("Video", 1);
			Assert.Equal(coins + ABVariables.COINS_REWARDED_PER_VIDEO_AD.Value, PlayerResourceManager.Instance.CurrentCurrency);

			SongAdLogic.show_tapjoy("OfferWallShopScreen");
			AdSystem.test_grant_reward("Tapjoy", 40);
			Assert.Equal(coins + ABVariables.COINS_REWARDED_PER_VIDEO_AD.Value + 40, PlayerResourceManager.Instance.CurrentCurrency);
			Assert.Equal(new[] { "show_incentivized:Video_Coins", "show_incentivized:OfferWallShopScreen" }, AdSystem.Requests.Skip(seen));
			Assert.Equal("+40 coins!", TestScene.get<UILabel>(PopupUIManager.Instance.get_popup(PopupBase.PopupType.CoinRewardMessage), "m_label").text);
		}
	}
}
