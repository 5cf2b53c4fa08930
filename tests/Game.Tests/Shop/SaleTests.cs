using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests.Shop
{
	public class SaleTests : ShopTest
	{
		/// <summary>The network date as an NTP answer would confirm it.</summary>
		static void network_date(DateTime date)
		{
			ShopScene.set_static(typeof(NetworkTime), "LastConfirmedDate", date);
			ShopScene.set_static(typeof(NetworkTime), "TimeOfLastConfirmedDate", Time.time);
			ShopScene.set_static(typeof(NetworkTime), "IsLoginDateSet", true);
		}

		[Fact]
		public void a_coin_sale_is_active_before_its_end_date_and_ends_after_it()
		{
			ShopScene.start();
			DateTime now = DateTime.UtcNow;
			network_date(now);
			string old = ShopScene.ab(ABVariables.COIN_SALE_END_DATE, now.AddSeconds(3).ToString("yyyy-MM-dd HH:mm:ss"));
			var changes = new List<string>();
			SalesManager.on_sale_change_event += (type, active) => changes.Add(type + " " + active);
			try
			{
				SalesManager.Instance.setup();
				Assert.True(SalesManager.Instance.is_sale_active(SalesManager.SaleType.CoinSale));
				Assert.False(SalesManager.Instance.is_sale_active(SalesManager.SaleType.TapjoySale));
				Assert.Same(IAPIDs.IAPCoinsTier2SaleID, SalesManager.CurrentSaleOffer);

				EngineDriver.step_seconds(5f);
				Assert.False(SalesManager.Instance.is_sale_active(SalesManager.SaleType.CoinSale));
				Assert.Null(IAPManager.Instance.CurrentSale);
				Assert.Equal(new[] { "CoinSale True", "CoinSale False" }, changes);
			}
			finally
			{
				ShopScene.ab(ABVariables.COIN_SALE_END_DATE, old);
				ShopScene.set_static(typeof(NetworkTime), "IsLoginDateSet", false);
			}
		}
	}
}
