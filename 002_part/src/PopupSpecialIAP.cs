/*
 * Decides whether to offer a special in-app purchase and shows it. can_show_popup turns away
 * Amazon-unlocked builds, players in their first day and players who still need the first-time
 * tutorial, then picks an offer into the static s_iap_offer. That field must be set before the
 * popup shows, because on_show_start and on_show_end read it. Showing saves the time, which holds
 * off further offers for a day, and bumps a per-offer PlayerPrefs counter. While open, the popup
 * listens for a successful purchase, pauses the platinum timer and hides the banner ad, and it
 * undoes each of these when dismissed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PopupSpecialIAP : PopupBase
{
	public enum PopupPlacement
	{
		GameStart,
		PuzzleGroupComplete
	}

	[SerializeField]
	private GameObject m_ad_remover_display;

	[SerializeField]
	private GameObject m_wait_remover_display;

	[SerializeField]
	private GameObject m_starter_pack_display;

	[SerializeField]
	private PurchaseUX m_purchase_ux;

	[SerializeField]
	private UILabel[] m_price_labels;

	// Timed popup PlayerPrefs counters
	private const string TIMES_AD_POPUP_SHOWN = "SpecialIAP::TimesPopupShown";
	private const string TIMES_WAIT_POPUP_SHOWN = "SpecialIAP::TimesPopupShownWait";
	private const string TIMES_NEW_BUYER_SHOWN = "SpecialIAP::TimesNewBuyerWait";
	private const string TIMES_STARTER_PACK_SHOWN = "SpecialIAP::TimesStarterPackWait";
	private const string LAST_TIME_POPUP_SHOWN = "SpecialIAP::LastTimePopupShown";

    private const string TIMES_UNLOCK_SETLISTS_SHOWN = "SpecialIAP::TimesUnlockSetlists";

	public static event Action<string> on_popup_shown_event;
    public static event Action<string> on_popup_dismissed_event;

	private const int STARTER_PACK_WEIGHT = 3;
	private const int WAIT_DISABLE_WEIGHT = 1;
	private const int AD_DISABLE_WEIGHT = 1;

	/// <summary>
	/// Maps offer names to indexes into m_price_labels. Every Wait Disabler variant shares label 1
	/// and every starter pack uses label 2. An offer whose name is missing here makes the
	/// dictionary lookup in fill_in_price_information throw.
	/// </summary>
	private static readonly Dictionary<string, int> IAP_TO_PRICE_LABEL_MAPPINGS = new Dictionary<string, int>(){{"Ad Disabler", 0},
																													   {"Wait Disabler", 1},
																													   {"Wait Disabler2", 1},
																													   {"Wait Disabler3", 1},
																													   {"Wait Disabler4", 1},
																													   {"StarterPackA", 2},
																													   {"StarterPackB", 2},
                                                                                                                       {"StarterPackC", 2}};
	/// <summary>
	/// Shared between the static checks and the instance: the offer chosen by can_show_popup or
	/// set_debug_iap_offer, read when the popup shows.
	/// </summary>
	private static IAPOffer s_iap_offer = null;

	public static void set_debug_iap_offer(IAPOffer offer)
	{
		if(Debug.isDebugBuild)
		{
			s_iap_offer = offer;
		}
	}

	public static bool can_show_popup(PopupPlacement placement)
	{
		if(Platforms.IsAmazonUnlocked)
		{
			return false;
		}
		
        if((PuzzleMain.TimeSinceFirstLaunch.TotalDays < 1))
        {
            return false;
        }
		
        if(TutorialManager.need_to_show_tutorial(TutorialManager.TutorialTipCategories.FTUE))
        {
            return false;
        }
        
        int random_threshold = AD_DISABLE_WEIGHT + WAIT_DISABLE_WEIGHT + STARTER_PACK_WEIGHT;
        // The integer Range excludes its maximum, so with weights 1+1+3 the roll is 1 to 5. The
        // checks below fall through in order: a roll of 1 or 2 tries the starter pack, 3 or lower
        // the ad disabler, 4 or lower the wait disabler, and 5 offers nothing.
        int random_value = UnityEngine.Random.Range(1, random_threshold+1);

        if( random_value < 3 && PuzzleMain.StarterPackIAPAvailable && placement == PuzzleMain.StarterPackIAPPopupPlacement )
		{
			s_iap_offer = StarterPackManager.StarterPackIAPOffer;
			return is_time_to_show();
		}
			
		if(random_value < 4 && !AdSystem4Pics.is_ad_disabler_purchased() && placement == PopupPlacement.GameStart)
		{
			s_iap_offer = IAPIDs.IAPAdDisabler;
			return is_time_to_show();
		}
		
		// The wait disabler is only offered once at least one puzzle group is completed.
		if(random_value < 5 && !PuzzleMain.IsWaitDisablerPurchased && PuzzleGroupManager.PuzzleGroupsCompleted > 0 && placement == PopupPlacement.GameStart)
		{
			s_iap_offer = IAPIDs.IAPWaitDisabler;
			return is_time_to_show();
		}
		
		return false;
	}

	/// <summary>
	/// Anything other than the ad or wait disabler is read from the starter pack key, the same way
	/// on_show_end increments it.
	/// </summary>
	public static int get_times_popup_shown(IAPOffer iap_offer)
	{
		string pref_string = string.Empty;

		if(iap_offer == IAPIDs.IAPAdDisabler)
		{
			pref_string = TIMES_AD_POPUP_SHOWN;
		}
		else if(iap_offer == IAPIDs.IAPWaitDisabler)
		{
			pref_string = TIMES_WAIT_POPUP_SHOWN;
		}
		else
		{
			pref_string = TIMES_STARTER_PACK_SHOWN;
		}

		return PlayerPrefs.GetInt(pref_string, 0);
	}

	private static bool is_time_to_show()
	{
		// With no saved date, the default DateTime.MinValue plus a day is in the past, so the
		// first offer passes. After that, each offer waits until 24 hours after the last show.
		if(TimeUtility.get_date_from_key(LAST_TIME_POPUP_SHOWN, DateTime.MinValue).AddDays(1) < DateTime.Now && s_iap_offer != null)
		{
			return true;
		}
		return false;
	}

	private void purchase_successful(IAPOffer offer)
	{
		dismiss();
	}

	private void fill_in_price_information()
	{
		// Appends an exclamation mark to the offer's price string in the label its name maps to.
		m_price_labels[IAP_TO_PRICE_LABEL_MAPPINGS[s_iap_offer.Name]].text = s_iap_offer.Price + "!";
	}

	protected override void on_show_start ()
	{
		m_purchase_ux.init(s_iap_offer);
		fill_in_price_information();

		// Unsubscribed in on_dismiss_start, so only a purchase made while the popup is open closes
		// it through purchase_successful.
		IAPManager.Instance.on_purchase_successful_event += purchase_successful;
		
		if(PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode)
		{
			// Paused while the offer is up and restarted in on_dismiss_end under the same
			// platinum-mode check.
			PuzzleGroupManager.Instance.stop_platinum_timer();
		}
		
		if(!AdSystem4Pics.is_ad_disabler_purchased())
		{
			AdSystem.hide_banner();
		}
	}

	protected override void on_show_end ()
	{
		if(s_iap_offer != null)
		{
			NGUITools.SetActive(m_ad_remover_display, s_iap_offer == IAPIDs.IAPAdDisabler);
			NGUITools.SetActive(m_wait_remover_display, s_iap_offer == IAPIDs.IAPWaitDisabler);
			if(m_starter_pack_display != null)
			{
				NGUITools.SetActive(m_starter_pack_display, s_iap_offer == StarterPackManager.StarterPackIAPOffer);
			}

			TimeUtility.save_date_with_key(LAST_TIME_POPUP_SHOWN, DateTime.Now);

			string pref_string = string.Empty;

			if(s_iap_offer == IAPIDs.IAPAdDisabler)
			{
				pref_string = TIMES_AD_POPUP_SHOWN;
			}
			else if(s_iap_offer == IAPIDs.IAPWaitDisabler)
			{
				pref_string = TIMES_WAIT_POPUP_SHOWN;
			}
			else
			{
				pref_string = TIMES_STARTER_PACK_SHOWN;
			}

			int num_times_popup_shown = PlayerPrefs.GetInt(pref_string, 0);
			PlayerPrefs.SetInt(pref_string, num_times_popup_shown+1);

			// Callback to whoever's listening
			if (on_popup_shown_event != null)
				on_popup_shown_event(s_iap_offer.Name);
		}
		else
		{
			// No offer was chosen, so the popup closes at once without touching the counters or
			// the saved time.
			dismiss();
		}
	}

	protected override void on_dismiss_start ()
	{
		IAPManager.Instance.on_purchase_successful_event -= purchase_successful;
	}

	protected override void on_dismiss_end ()
	{		
		if(PuzzleGroupManager.Instance.CurrentPuzzleGroup != null && PuzzleGroupManager.Instance.CurrentPuzzleGroup.IsPlatinumMode)
		{
			PuzzleGroupManager.Instance.start_platinum_timer();
		}
		
		if(!AdSystem4Pics.is_ad_disabler_purchased() && GameUIManager.MainScreen.gameObject.activeInHierarchy)
		{
			AdSystem.show_banner();
		}

		// Callback to whoever's listening
		if (on_popup_dismissed_event != null)
			on_popup_dismissed_event(s_iap_offer.Name);
	}
}
