/*
 * Controls the coin sale popup. can_show allows it only outside the first-time tutorial, with no
 * other popup active, while a coin sale runs and after a stored cooldown expires. Showing restarts
 * that cooldown, and going to the shop opens the purchase page and closes the popup.
 */
using System;
using UnityEngine;
using CyleBex;

public class PopupCoinSale : PopupBase
{
	const string DATE_UNTIL_CAN_SHOW_KEY = "PopupCoinSale::DateUntilCanShow";

	public static DateTime DateUntilCanShow { get { return TimerManager.get_target_date(DATE_UNTIL_CAN_SHOW_KEY); } }
	public static TimeSpan TimeUntilCanShow { get { return TimerManager.get_time_remaining(DATE_UNTIL_CAN_SHOW_KEY); } }

	/// <summary>
	/// Calls to it are kept only in editor or debug builds; it replaces any cooldown with one
	/// ending the given span from now.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public static void debug_set_cooldown(TimeSpan timespan)
	{
		TimerManager.clear_timer(DATE_UNTIL_CAN_SHOW_KEY);
		TimerManager.add_date_timer(DATE_UNTIL_CAN_SHOW_KEY, DateTime.UtcNow.Add(timespan));
	}

	public static bool can_show()
	{
		if(TutorialManager.need_to_show_tutorial(TutorialManager.TutorialTipCategories.FTUE))
		{
			return false;
		}

		if(PopupUIManager.Instance.is_any_active())
		{
			return false;
		}

		if(SalesManager.Instance.is_sale_active(SalesManager.SaleType.CoinSale) == false)
		{
			return false;
		}

		if(TimeUntilCanShow.TotalSeconds > 0)
		{
			return false;
		}

		return true;
	}

    protected override void on_show_end()
	{
		TimerManager.clear_timer(DATE_UNTIL_CAN_SHOW_KEY);
		// The cooldown length in seconds comes from ABVariables.COIN_SALE_POPUP_COOLDOWN and is
		// measured in UTC.
		TimerManager.add_date_timer(DATE_UNTIL_CAN_SHOW_KEY, DateTime.UtcNow.Add(TimeSpan.FromSeconds(ABVariables.COIN_SALE_POPUP_COOLDOWN.Value)));
        base.on_show_end();
    }

    private void go_to_shop_screen()
	{
		ShopScreen.ShopEntrySource = ShopScreen.EntrySource.PopupCoinSale;
		GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
		dismiss();
	}
}
