/*
 * Sales are driven by end dates given as A/B values and by a network date planted in NetworkTime's
 * statics, so SalesManager.setup can judge whether a sale is running. The tests check sale state,
 * the change event, the current sale offer, the coin sale popup after an offline restart, and the
 * offer wall placement during a Tapjoy sale. Each test restores the end date and clears
 * IsLoginDateSet in finally, since those statics outlive the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Tests.Framework;
using UnityEngine;
using Xunit;

namespace Game.Tests.Shop
{
	public class SaleTests : ShopTest
	{
		/// <summary>The network date as an NTP answer would confirm it.</summary>
		static void network_date(DateTime date)
		{
			Loopback.set_static(typeof(NetworkTime), "LastConfirmedDate", date);
			// The confirmation is pinned to the current game time, so elapsed game time moves the
			// network date forward.
			Loopback.set_static(typeof(NetworkTime), "TimeOfLastConfirmedDate", Time.time);
			Loopback.set_static(typeof(NetworkTime), "IsLoginDateSet", true);
		}

		[Fact]
		public void a_coin_sale_is_active_before_its_end_date_and_ends_after_it()
		{
			ShopScene.start();
			DateTime now = DateTime.UtcNow;
			network_date(now);
			// The end date is three seconds ahead, written to the second.
			string old = ShopScene.ab(ABVariables.COIN_SALE_END_DATE, now.AddSeconds(3).ToString("yyyy-MM-dd HH:mm:ss"));
			var changes = new List<string>();
			SalesManager.on_sale_change_event += (type, active) => changes.Add(type + " " + active);
			try
			{
				SalesManager.Instance.setup();
				Assert.True(SalesManager.Instance.is_sale_active(SalesManager.SaleType.CoinSale));
				Assert.False(SalesManager.Instance.is_sale_active(SalesManager.SaleType.TapjoySale));
				Assert.Same(IAPIDs.IAPCoinsTier2SaleID, SalesManager.CurrentSaleOffer);

				// Five seconds of frames pass the end date, ending the sale and clearing
				// IAPManager's current sale.
				EngineDriver.step_seconds(5f);
				Assert.False(SalesManager.Instance.is_sale_active(SalesManager.SaleType.CoinSale));
				Assert.Null(IAPManager.Instance.CurrentSale);
				// The change event fires once on start and once on end.
				Assert.Equal(new[] { "CoinSale True", "CoinSale False" }, changes);
			}
			finally
			{
				ShopScene.ab(ABVariables.COIN_SALE_END_DATE, old);
				Loopback.set_static(typeof(NetworkTime), "IsLoginDateSet", false);
			}
		}

		[Fact]
		public void offline_a_sale_runs_to_the_saved_end_date_and_its_popup_then_waits_its_cooldown()
		{
			string data_path = ShopScene.start(saved: ShopScene.returning_player);
			network_date(DateTime.UtcNow);
			string old = ShopScene.ab(ABVariables.COIN_SALE_END_DATE, DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
			try
			{
				SalesManager.Instance.setup();
				// The running sale is saved so the restart can read its end date.
				SaveSystem.save_game_state();
			}
			finally
			{
				ShopScene.ab(ABVariables.COIN_SALE_END_DATE, old);
				Loopback.set_static(typeof(NetworkTime), "IsLoginDateSet", false);
			}

			ShopScene.start(data_path);
			Loopback.set_static(typeof(NetworkStateManager), "s_currently_connected", false);
			ShopScene.popup<PopupCoinSale>("m_coin_sale_popup", PopupBase.PopupType.CoinSale);
			// Offline and with no network date, setup still finds the sale active from the saved
			// end date.
			SalesManager.Instance.setup();
			Assert.True(SalesManager.Instance.is_sale_active(SalesManager.SaleType.CoinSale));
			PuzzleMain puzzle_main = GameObject.Find("PuzzleMain").GetComponent<PuzzleMain>();
			// The IAP-ready listener is what opens the coin sale popup.
			puzzle_main.on_iap_manager_initialized_listener();
			Assert.True(PopupUIManager.Instance.is_popup_active(PopupBase.PopupType.CoinSale));

			PopupUIManager.Instance.get_popup(PopupBase.PopupType.CoinSale).dismiss();
			// Dismissing starts a wait before the popup may show again; its timer is cleared so it
			// does not outlive the test.
			Assert.False(PopupCoinSale.can_show());
			CyleBex.TimerManager.clear_timer("PopupCoinSale::DateUntilCanShow");
		}

		[Fact]
		public void during_a_tapjoy_sale_the_offer_wall_opens_its_sale_placement()
		{
			ShopScene.start();
			network_date(DateTime.UtcNow);
			string old = ShopScene.ab(ABVariables.TAPJOY_SALE_END_DATE, DateTime.UtcNow.AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
			int seen = AdSystem.Requests.Count;
			try
			{
				SalesManager.Instance.setup();
				SongAdLogic.show_tapjoy("FreeCoins");
			}
			finally
			{
				ShopScene.ab(ABVariables.TAPJOY_SALE_END_DATE, old);
				Loopback.set_static(typeof(NetworkTime), "IsLoginDateSet", false);
			}

			// During a Tapjoy sale the FreeCoins placement is opened as FreeCoinsSale, and no sale
			// offer is set.
			Assert.Equal(new[] { "show_incentivized:FreeCoinsSale" }, AdSystem.Requests.Skip(seen));
			Assert.Null(SalesManager.CurrentSaleOffer);
		}
	}
}
