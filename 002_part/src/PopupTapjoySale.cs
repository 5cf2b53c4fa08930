/*
 * Decides whether the sale popup may appear, and starts a cooldown under one timer key after each
 * show. can_show reads that same key through TimeUntilCanShow, so each completed show blocks the
 * next one until the cooldown runs out. The popup's offer action opens the offerwall and dismisses
 * the popup when online. When offline, it shows an error through the error popup that it gets from
 * PopupUIManager.
 */
using System;
using CyleBex;
using UnityEngine;


public class PopupTapjoySale : PopupBase
{
	/// <summary>
	/// Single key shared by both getters, the debug setter and on_show_end, so every cooldown read
	/// and write goes to the same timer.
	/// </summary>
	private const string DATE_UNTIL_CAN_SHOW_KEY = "PopupTapjoySale::DateUntilCanShow";

	public static DateTime DateUntilCanShow
	{
		get
		{
			return CyleBex.TimerManager.get_target_date(DATE_UNTIL_CAN_SHOW_KEY);
		}
	}

	public static TimeSpan TimeUntilCanShow
	{
		get
		{
			return CyleBex.TimerManager.get_time_remaining(DATE_UNTIL_CAN_SHOW_KEY);
		}
	}

	/// <summary>
	/// Calls to this method are removed at compile time unless UNITY_EDITOR or DEBUG is defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
	public static void debug_set_cooldown(TimeSpan timespan)
	{
		TimerManager.clear_timer(DATE_UNTIL_CAN_SHOW_KEY);
		TimerManager.add_date_timer(DATE_UNTIL_CAN_SHOW_KEY, DateTime.UtcNow.Add(timespan));
	}

	public static bool can_show()
	{
		//don't show if the tutorial is going
		if (TutorialManager.need_to_show_tutorial(TutorialManager.TutorialTipCategories.FTUE))
		{
			return false;
		}

		//don't show if any other popups are active
		if (PopupUIManager.Instance.is_any_active())
		{
			return false;
		}

		//don't show if not available from CF
		if (!MonoBehaviourSingleton<SalesManager>.Instance.is_sale_active(SalesManager.SaleType.TapjoySale))
		{
			return false;
		}

		// A positive remaining time means the cooldown from the last show has not run out; zero or
		// negative lets the popup through.
		if (TimeUntilCanShow.TotalSeconds > 0)
		{
			return false;
		}

		//alright, come on down!
		return true;
	}

	protected override void on_show_end()
	{
		TimerManager.clear_timer(DATE_UNTIL_CAN_SHOW_KEY);
		// The cooldown length is read in seconds; e.g. a value of 3600 makes can_show return false
		// for an hour after the show ends.
		TimerManager.add_date_timer(DATE_UNTIL_CAN_SHOW_KEY, DateTime.UtcNow.Add(TimeSpan.FromSeconds(ABVariables.TAPJOY_SALE_POPUP_COOLDOWN.Value)));

		base.on_show_end();
	}

	private void show_tapjoy_offerwall()
	{
		if(!is_internet_available())
		{
			show_no_internet_dialog();
		}
		else
		{
			SongAdLogic.show_tapjoy("OfferWallPopupTapjoy");
			// Dismisses only on the online path; the offline path leaves this popup open under the
			// error message.
			dismiss();
		}
	}

	public bool is_internet_available()
	{
		return NetworkStateManager.isConnected;
	}

	public void show_no_internet_dialog()
	{
		show_error_message("Internet Connection Required");
	}

	public void show_error_message(string error_message)
	{
		if (PopupUIManager.Instance != null)
		{
			PopupError error_popup = PopupUIManager.Instance.get_popup(PopupType.ErrorMessage) as PopupError;
			if (error_popup != null)
			{
				error_popup.show(error_message);
			}
		}
	}
}
