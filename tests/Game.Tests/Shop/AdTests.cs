/*
 * Checks when the ad system is asked for banners, interstitials and rewarded videos. It reads the
 * shared AdSystem.Requests list and compares only the entries added after a noted count. Each test
 * builds the scene through ShopScene.start, seeding the save first where needed, then creates the
 * ad system as the game does and drives frames with EngineDriver. A completed group is simulated
 * by invoking a private static event through reflection. Ad removal comes either from a purchase
 * against BillingStore or from a saved flag, and paid flags are cleared in finally blocks so they
 * cannot leak into later tests.
 */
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
			// The ad system's first-start date is set two days back. The third test shows that
			// without this no interstitial follows a finished group.
			TimeUtility.save_date_with_key("ASS::m_first_start_date", DateTime.Now.AddDays(-2));
		}

		/// <summary>As PuzzleMain.instantiate_plugins creates it, then one frame for its Start.</summary>
		static void start_ads()
		{
			// The prefab must be registered and wired into the Plugins object before the singleton
			// is instantiated from PluginPrefabReferences.AdSystem.
			ShopScene.ad_system_prefab();
			UnityHelper.instantiate_singleton<AdSystem4Pics>(PluginPrefabReferences.AdSystem);
			// One step lets the new component's Start run before any event is raised.
			EngineDriver.step();
		}

		/// <summary>Starts the game over what saved writes, then the ads, a finished group and an idle spell; returns what the ad system was asked.</summary>
		static List<string> ads_asked_through_a_group_and_an_idle_spell(Action saved)
		{
			ShopScene.start(saved: saved);
			// Requests outlives scenes and tests, so only entries past this count belong to this
			// run.
			int seen = AdSystem.Requests.Count;
			start_ads();
			group_completed_and_popup_dismissed();
			EngineDriver.FrameSeconds = 1f;
			// At one second per frame, IDLE_INTERSTITIAL_TIME + 2 steps pass two seconds beyond
			// the idle time; a value of 60 would give 62 frames, or 62 seconds.
			EngineDriver.step(ABVariables.IDLE_INTERSTITIAL_TIME.Value + 2);
			return AdSystem.Requests.Skip(seen).ToList();
		}

		static void group_completed_and_popup_dismissed()
		{
			// The event is private and static, so it is read by reflection; the null-conditional
			// call does nothing when no handler is attached.
			var raise = (Action)typeof(PuzzleGroupManager).GetField("s_puzzle_group_completed_and_popup_dismissed_event", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			raise?.Invoke();
		}

		[Fact]
		public void interstitials_are_asked_for_at_the_named_placements_until_ad_removal_is_bought()
		{
			List<string> asked = ads_asked_through_a_group_and_an_idle_spell(returning_player_past_the_install_delay);
			Assert.Contains("request_profile:Priteza.GooglePlay", asked);
			Assert.Contains("enable_banner:default", asked);
			Assert.Contains("cache_interstitial:" + ABVariables.GAME_LAUNCH_PLACEMENT, asked);
			Assert.Contains("show_interstitial:" + ABVariables.GROUP_COMPLETE_PLACEMENT, asked);
			Assert.Contains("show_interstitial:" + ABVariables.IDLE_PLACEMENT, asked);
			// The quit placement is stored on the ad system rather than sent as a request, so it
			// is compared on the field.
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
			int seen = AdSystem.Requests.Count;
			group_completed_and_popup_dismissed();
			// seen is counted after the purchase, so Skip(seen - 2) keeps the purchase's last two
			// requests plus any from the group event. Equality therefore means the purchase ended
			// with hide then disable, and the finished group asked for nothing more.
			Assert.Equal(new[] { "hide_banner", "disable_banner" }, AdSystem.Requests.Skip(seen - 2));
		}

		[Fact]
		public void a_granted_video_reward_gives_coins_and_an_offer_wall_gives_what_it_reports()
		{
			ShopScene.start();
			PopupCoinReward popup = ShopScene.popup<PopupCoinReward>("m_coin_reward_popup", PopupBase.PopupType.CoinRewardMessage);
			// The popup prefab gets a label so the reward text can be read at the end.
			TestScene.set(popup, "m_label", TestScene.make<UILabel>("Label", popup.gameObject));
			SongAdLogic.initialize();
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			int seen = AdSystem.Requests.Count;

			SongAdLogic.on_free_coins_button_click("FreeCoins");
			// A granted Video reward of 1 adds COINS_REWARDED_PER_VIDEO_AD coins. The amount
			// reported by the ad system is not what is added.
			AdSystem.test_grant_reward("Video", 1);
			Assert.Equal(coins + ABVariables.COINS_REWARDED_PER_VIDEO_AD.Value, PlayerResourceManager.Instance.CurrentCurrency);

			SongAdLogic.show_tapjoy("OfferWallShopScreen");
			// For the offer wall the reported amount is added as is: 40 here, which also sets the
			// popup text to "+40 coins!".
			AdSystem.test_grant_reward("Tapjoy", 40);
			Assert.Equal(coins + ABVariables.COINS_REWARDED_PER_VIDEO_AD.Value + 40, PlayerResourceManager.Instance.CurrentCurrency);
			Assert.Equal(new[] { "show_incentivized:Video_Coins", "show_incentivized:OfferWallShopScreen" }, AdSystem.Requests.Skip(seen));
			Assert.Equal("+40 coins!", TestScene.get<UILabel>(PopupUIManager.Instance.get_popup(PopupBase.PopupType.CoinRewardMessage), "m_label").text);
		}

		[Fact]
		public void no_interstitial_before_the_install_delay_nor_within_the_cooldown_after_one_was_shown()
		{
			ShopScene.start();
			int seen = AdSystem.Requests.Count;
			start_ads();
			group_completed_and_popup_dismissed();
			// A first-time player gets neither a shown interstitial nor a cached launch placement.
			Assert.DoesNotContain(AdSystem.Requests.Skip(seen), r => r.StartsWith("show_interstitial") || r.StartsWith("cache_interstitial:" + ABVariables.GAME_LAUNCH_PLACEMENT));

			ShopScene.start(saved: returning_player_past_the_install_delay);
			start_ads();
			// Filling ads makes a show possible. Two finished groups in a row then yield one show,
			// because the second falls inside the cooldown. The fill is reset in finally.
			AdSystem.test_fill_ads("Network");
			try
			{
				seen = AdSystem.Requests.Count;
				group_completed_and_popup_dismissed();
				group_completed_and_popup_dismissed();
			}
			finally
			{
				AdSystem.test_fill_ads(null);
			}
			Assert.Equal(1, AdSystem.Requests.Skip(seen).Count(r => r.StartsWith("show_interstitial")));
		}

		[Fact]
		public void a_saved_ad_removal_keeps_banners_and_regular_interstitials_off_at_the_next_start()
		{
			List<string> asked = ads_asked_through_a_group_and_an_idle_spell(() =>
			{
				returning_player_past_the_install_delay();
				SaveSystem.set_bool(IAPOfferRemoveAds.AD_DISABLER_PURCHASED, true);
			});
			// && binds tighter than ||, so any banner request other than a hide fails the test, as
			// does any shown interstitial.
			Assert.DoesNotContain(asked, r => r.Contains("banner") && !r.StartsWith("hide") || r.StartsWith("show_interstitial"));
			// Caching for the more-games placement still goes ahead with ad removal saved.
			Assert.Contains("cache_interstitial:" + AdSystem4Pics.MORE_GAMES_SETTINGS, asked);
		}

		[Fact]
		public void an_unlock_video_that_does_not_fill_says_so_and_a_granted_reward_unlocks_the_group()
		{
			ShopScene.start();
			PopupError error = ShopScene.popup<PopupError>("m_error_message", PopupBase.PopupType.ErrorMessage);
			TestScene.set(error, "m_error_label", TestScene.make<UILabel>("Label", error.gameObject));
			PuzzleGroup group = TestScene.make<PuzzleGroup>("Group");
			// Identifier 5 produces the save key "PG_5::is_locked" checked below.
			TestScene.set(group, "m_puzzle_group_identifier", 5);
			TestScene.set(group, "m_is_locked", true);
			SongAdLogic.initialize();
			int coins = PlayerResourceManager.Instance.CurrentCurrency;

			SongAdLogic.show_group_unlock_video(group);
			// No filled video leads to the error popup text instead of a video.
			Assert.Equal("No videos currently available.", TestScene.get<UILabel>(PopupUIManager.Instance.get_popup(PopupBase.PopupType.ErrorMessage), "m_error_label").text);
			// A reward of 0 leaves the group locked; only the later reward of 1 unlocks it, saves
			// 0 and leaves coins unchanged.
			AdSystem.test_grant_reward("Video", 0);
			Assert.True(group.IsPuzzleGroupLocked);

			AdSystem.test_grant_reward("Video", 1);
			Assert.False(group.IsPuzzleGroupLocked);
			Assert.Equal(0, SaveSystem.get_int("PG_5::is_locked", 1));
			Assert.Equal(coins, PlayerResourceManager.Instance.CurrentCurrency);
		}
	}
}
