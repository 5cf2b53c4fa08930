/*
 * Drives purchases through shop buttons against a fake BillingStore whose per-product paid flags
 * decide whether a purchase succeeds. It then checks coins, entitlements, saved flags, cooldown
 * timers, and which product IDs reached IAPManager's purchase-initiated event. shop_for builds a
 * PurchaseUX with one button and initialises it with an offer; clicks are delivered as Unity
 * OnClick messages. Paid flags and A/B values are restored in finally blocks. Cooldown timers are
 * cleared at the end, because TimerManager state outlives the scene.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Framework;
using UnityEngine;
using Xunit;

namespace Game.Tests.Shop
{
	public class PurchaseTests : ShopTest
	{
		static UIShopButton shop_for(IAPOffer offer)
		{
			PurchaseUX ux = TestScene.make<PurchaseUX>("PurchaseUX");
			UIShopButton button = TestScene.make<UIShopButton>("ShopButton", ux.gameObject);
			// The button array is set before init, so init has a button to bind the offer to.
			TestScene.set(ux, "m_shop_buttons", new[] { button });
			ux.init(offer);
			return button;
		}

		[Fact]
		public void the_shop_hides_the_setlists_offer_alone()
		{
			ShopScene.start();
			IAPOffer[] offers = IAPManager.Instance.ToArray();
			PurchaseUX ux = TestScene.make<PurchaseUX>("PurchaseUX");
			// One button per catalogue offer, so every offer is placed.
			UIShopButton[] buttons = System.Array.ConvertAll(offers, offer => TestScene.make<UIShopButton>("ShopButton", ux.gameObject));
			TestScene.set(ux, "m_shop_buttons", buttons);
			ux.init(offers);

			// Exactly one button ends up inactive, and it holds the unlock_all_setlists offer.
			Assert.Equal(new[] { "unlock_all_setlists" }, buttons.Where(button => !button.gameObject.activeSelf).Select(button => button.Offer.OfferID));
		}

		[Fact]
		public void a_paid_purchase_grants_coins_and_ad_removal_and_is_saved()
		{
			// The save folder is kept so the later restart reads the same save.
			string data_path = ShopScene.start();
			// Without initialize, clicks do not reach the store; see the online and billing test
			// below.
			IAPManager.Instance.initialize();
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			BillingStore.test_set_paid("coins_tier2");
			BillingStore.test_set_paid("ad_disabler");
			try
			{
				shop_for(IAPManager.Instance.get_offer_by_name("Coins Tier2")).SendMessage("OnClick");
				shop_for(IAPIDs.IAPAdDisabler).SendMessage("OnClick");
			}
			finally
			{
				BillingStore.test_set_paid("coins_tier2", false);
				BillingStore.test_set_paid("ad_disabler", false);
			}

			// The Coins Tier2 purchase adds 600 coins here; ad removal adds none.
			Assert.Equal(coins + 600, PlayerResourceManager.Instance.CurrentCurrency);
			Assert.True(AdSystem4Pics.is_ad_disabler_purchased());
			// Restarting over the same folder resets statics as a new process would, so the flags
			// below can only come from the save.
			ShopScene.start(data_path);
			Assert.True(SaveSystem.get_bool(IAPOfferRemoveAds.AD_DISABLER_PURCHASED));
			Assert.True(SaveSystem.get_bool(StarterPackManager.SAVE_STRING_HAS_EVER_MADE_IAP));
		}

		[Fact]
		public void an_unpaid_purchase_grants_nothing_and_frees_the_purchase_lock()
		{
			ShopScene.start();
			IAPManager.Instance.initialize();
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			string failure = null;
			IAPManager.Instance.on_purchase_failed_event += error => failure = error;
			UIShopButton button = shop_for(IAPIDs.IAPAdDisabler);

			button.SendMessage("OnClick");
			// The failure event receives BillingStore's unpaid error, and nothing is granted or
			// saved.
			Assert.Equal(BillingStore.UNPAID_ERROR, failure);
			Assert.False(AdSystem4Pics.is_ad_disabler_purchased());
			Assert.False(SaveSystem.get_bool(StarterPackManager.SAVE_STRING_HAS_EVER_MADE_IAP));
			Assert.Equal(coins, PlayerResourceManager.Instance.CurrentCurrency);

			BillingStore.test_set_paid("ad_disabler");
			try
			{
				// The same button succeeds once paid, so the failed attempt did not leave the
				// purchase blocked.
				button.SendMessage("OnClick");
			}
			finally
			{
				BillingStore.test_set_paid("ad_disabler", false);
			}
			Assert.True(AdSystem4Pics.is_ad_disabler_purchased());
		}

		[Fact]
		public void restore_grants_again_the_entitlements_the_store_lists_but_no_coins()
		{
			ShopScene.start();
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			PurchaseUX ux = TestScene.make<PurchaseUX>("PurchaseUX");
			BillingStore.test_set_paid("wait_disabler");
			BillingStore.test_set_paid("coins_tier4");
			try
			{
				// Restore is given one entitlement and one coin pack. The entitlement is granted
				// again in memory and in the save, while coins stay unchanged.
				ux.restore_transactions();
			}
			finally
			{
				BillingStore.test_set_paid("wait_disabler", false);
				BillingStore.test_set_paid("coins_tier4", false);
			}

			Assert.True(IAPOfferRemoveWait.HasPurchased);
			Assert.True(PuzzleMain.IsWaitDisablerPurchased);
			Assert.True(SaveSystem.get_bool(IAPOfferRemoveWait.WAIT_DISABLER_PURCHASED));
			Assert.Equal(coins, PlayerResourceManager.Instance.CurrentCurrency);
		}

		[Fact]
		public void a_bought_offer_is_on_cooldown_and_a_repeat_click_does_not_reach_the_store()
		{
			ShopScene.start();
			IAPManager.Instance.initialize();
			var cooldown = (ABVariable<float>)ABVariableBase.find("IAPCooldown.Ad Disabler");
			// The cooldown is set to 600 seconds through the A/B override; the old value is
			// returned for the finally block.
			float old = ShopScene.ab(cooldown, 600f);
			var asked = new List<string>();
			IAPManager.Instance.on_purchase_initiated_event += id => asked.Add(id);
			UIShopButton button = shop_for(IAPIDs.IAPAdDisabler);
			BillingStore.test_set_paid("ad_disabler");
			try
			{
				button.SendMessage("OnClick");
				button.SendMessage("OnClick");
			}
			finally
			{
				BillingStore.test_set_paid("ad_disabler", false);
				ShopScene.ab(cooldown, old);
			}

			// Only the first click reaches the store; the second falls in the cooldown the
			// purchase started.
			Assert.Equal(new[] { "ad_disabler" }, asked);
			// Above 590 of 600 seconds left shows the timer was started by this purchase.
			Assert.True(CyleBex.TimerManager.get_time_remaining("Ad Disabler_Cooldown").TotalSeconds > 590);
			CyleBex.TimerManager.clear_timer("Ad Disabler_Cooldown");
		}

		[Fact]
		public void clicks_reach_the_store_only_when_online_and_billing_is_ready()
		{
			ShopScene.start();
			var asked = new List<string>();
			IAPManager.Instance.on_purchase_initiated_event += id => asked.Add(id);
			UIShopButton button = shop_for(IAPIDs.IAPAdDisabler);
			// The error popup prefab lets refused clicks show their message.
			ShopScene.popup<PopupError>("m_error_message", PopupBase.PopupType.ErrorMessage);

			button.SendMessage("OnClick");
			IAPManager.Instance.initialize();
			Loopback.set_static(typeof(NetworkStateManager), "s_currently_connected", false);
			// A click before initialize and a click while offline both stop short of the store.
			button.SendMessage("OnClick");
			Assert.Empty(asked);

			Loopback.set_static(typeof(NetworkStateManager), "s_currently_connected", true);
			button.SendMessage("OnClick");
			Assert.Equal(new[] { "ad_disabler" }, asked);
		}

		[Fact]
		public void the_new_buyer_pack_gives_its_coins_once_and_ends_the_starter_pack_offer()
		{
			ShopScene.start(saved: ShopScene.returning_player);
			IAPManager.Instance.initialize();
			// An unlock level of 0 makes the starter pack available to the returning player.
			int level = ShopScene.ab(ABVariables.STARTER_PACK_UNLOCK_LEVEL, 0);
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			BillingStore.test_set_paid("starterpack_b");
			try
			{
				Assert.True(StarterPackManager.IsStarterPackAvailable);
				// The pack reported as available is StarterPackC, while the button buys the
				// StarterPackB offer.
				Assert.Equal("StarterPackC", StarterPackManager.StarterPackName);
				UIShopButton button = shop_for(IAPManager.Instance.get_offer_by_name("StarterPackB"));
				button.SendMessage("OnClick");
				// The second click does not add coins again: the total rises by 2000 only once.
				button.SendMessage("OnClick");
				Assert.False(StarterPackManager.IsStarterPackAvailable);
			}
			finally
			{
				BillingStore.test_set_paid("starterpack_b", false);
				ShopScene.ab(ABVariables.STARTER_PACK_UNLOCK_LEVEL, level);
			}

			Assert.Equal(coins + 2000, PlayerResourceManager.Instance.CurrentCurrency);
			// The pack also grants unlock-all-groups and ad removal.
			Assert.True(IAPOfferNewBuyer.HasPurchased && IAPOfferUnlockAllGroups.HasPurchased && AdSystem4Pics.is_ad_disabler_purchased());
		}

		[Fact]
		public void on_the_first_run_offers_marked_for_it_start_on_cooldown()
		{
			ShopScene.start();
			var marked = (ABVariable<bool>)ABVariableBase.find("IAPCooldown.Wait Disabler.EnabledAtStart");
			var cooldown = (ABVariable<float>)ABVariableBase.find("IAPCooldown.Wait Disabler");
			bool old_marked = ShopScene.ab(marked, true);
			// The Wait Disabler offer is marked to start on cooldown at the first run, with a 60
			// second cooldown.
			float old_cooldown = ShopScene.ab(cooldown, 60f);
			try
			{
				// Building the button for the marked offer is enough to start its timer.
				shop_for(IAPIDs.IAPWaitDisabler);
			}
			finally
			{
				ShopScene.ab(marked, old_marked);
				ShopScene.ab(cooldown, old_cooldown);
			}

			Assert.True(CyleBex.TimerManager.get_time_remaining("Wait Disabler_Cooldown").TotalSeconds > 50);
			// An unmarked offer gets no timer.
			Assert.True(CyleBex.TimerManager.get_time_remaining("Ad Disabler_Cooldown").TotalSeconds <= 0);
			CyleBex.TimerManager.clear_timer("Wait Disabler_Cooldown");
		}
	}
}
