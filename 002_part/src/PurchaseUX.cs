/*
 * Wires a set of shop buttons to IAP offers and starts purchases through IAPManager. init
 * subscribes to the purchase result events and to each button's click, fills the buttons from one
 * offer or several, and sets the visibility of special-offer buttons. A static field records the
 * instance whose purchase is in flight. While it is set, clicks on any instance are ignored. It is
 * cleared on success, on failure, or after 45 seconds. Per-offer cooldown timers keyed by offer
 * name plus "_Cooldown" block clicks. They are set after a purchase, and at init on the first run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PurchaseUX : MonoBehaviour
{
	/// <summary>
	/// Raised with the parsed dollar price, only by the instance that started the purchase, only
	/// for positive prices and only outside debug builds.
	/// </summary>
	public static event Action<float> on_purchase_complete_with_price;
	
	[SerializeField] private UIShopButton[] m_shop_buttons;

	private List<UIExternalIAPButton> m_external_iap_buttons = new List<UIExternalIAPButton>();
	
	/// <summary>
	/// Shared by all instances: non-null means a purchase started from that instance is still
	/// awaiting a result or timeout.
	/// </summary>
	private static PurchaseUX s_purchasing_ux = null;

	// how long a punter has to wait until we let them have another crack at buying something
	private const float TIME_BEFORE_PURCHASE_LOCK_TIMEOUT = 45.0f;

	/// <summary>
	/// Wraps one offer in an array, which init routes to populate_single so every button gets that
	/// offer.
	/// </summary>
	public void init(IAPOffer offer)
	{
		this.init(new IAPOffer[] { offer });
	}
	
	public void init(IAPOffer[] offers)
	{
		// Every subscribed instance receives results; purchase_successful and
		// purchase_cancelled_or_failed compare against s_purchasing_ux before touching the lock or
		// buttons.
		IAPManager.Instance.on_purchase_successful_event += purchase_successful;
		IAPManager.Instance.on_purchase_failed_event += purchase_cancelled_or_failed;

		for(int i = 0; i < m_shop_buttons.Length; i++)
		{
			m_shop_buttons[i].m_button_clicked_event += purchase_iap;
		}
		
		// One offer fills every button; several are matched to buttons by position.
		if(offers.Length > 1)
		{
			this.populate(offers);	
		}
		else
		{
			this.populate_single(offers[0]);
		}

		// The special offers buttons need to be activated/deactivated with a delay based on when specific popups are scheduled to be delivered to the user
		bool specialOfferVisible = PuzzleMain.StarterPackIAPAvailable && PopupSpecialIAP.get_times_popup_shown(IAPIDs.IAPNewBuyerIAP) != 0;

		// PremiumBundle buttons show only when the starter pack IAP is available and the new-buyer
		// popup has been shown at least once; otherwise they stay hidden until iap_popup_shown
		// turns them on.
		for(int i = 0; i < m_shop_buttons.Length; i++)
		{			
			// This is a BAD way to find the special offers buttons. If the name of these buttons changes, this will stop working.
			if(m_shop_buttons[i].name.Contains("PremiumBundle"))
			{
				m_shop_buttons[i].gameObject.SetActive(specialOfferVisible);
				PopupSpecialIAP.on_popup_shown_event += iap_popup_shown;
			}
			
			// Currently, in the shop, unlocking all set lists is not allowed.
			if(m_shop_buttons[i].name.Contains("UnlockAllSetlists"))
			{
				m_shop_buttons[i].gameObject.SetActive(false);
			}
		}

		//runs at start
		if(PuzzleMain.NumberOfRuns == 0)
		{
			// On the first run, offers flagged to start on cooldown get their timers now, so
			// purchase_iap blocks them until it ends; e.g. a cooldown of 600 blocks the offer for
			// ten minutes from init.
			foreach (string iap_ids in IAPManager.Instance.all_offer_ids)
			{
				if (string.IsNullOrEmpty(iap_ids) == false)
				{
					IAPOffer offer = IAPManager.Instance.get_offer_by_offer_id(iap_ids);
					if (offer != null)
					{
						//grab conditions for activate at startup
						bool property = ABVariables.get_iap_cooldown_enabled_at_start(offer.Name);
						if (property == true) 
						{
							//only enable cooldown if iap has property set
							float cooldown = ABVariables.get_iap_cooldown(offer.Name);
							if (cooldown > 0)
							{
								CyleBex.TimerManager.clear_timer(offer.Name + "_Cooldown");
								CyleBex.TimerManager.add_date_timer(offer.Name + "_Cooldown", System.DateTime.UtcNow.AddSeconds(cooldown));
							}
						}
					}
				}
			}
		}
	}

	private void iap_popup_shown(string offer_name)
	{
		// Matches by substring, so any offer name containing the new-buyer name counts; removing
		// the handler again on later buttons has no effect on a C# event.
		if(offer_name.Contains(IAPIDs.IAPNewBuyerIAP.Name))
		{
			for(int i = 0; i < m_shop_buttons.Length; i++)
			{
				if(m_shop_buttons[i].name.Contains("PremiumBundle"))
				{
					PopupSpecialIAP.on_popup_shown_event -= iap_popup_shown;
					m_shop_buttons[i].gameObject.SetActive(true);
				}
			}
		}
		
	}

	public void refresh()
	{
		foreach(UIShopButton button in m_shop_buttons)
		{
			if(button != null)
			{
				button.refresh();
			}
		}
	}
	
	public void populate(IAPOffer[] offers)
	{
		// i and j advance together, so the loop stops at the shorter array; extra offers or extra
		// buttons are left untouched.
		for(int i = 0, j = 0; j < offers.Length && i < m_shop_buttons.Length; i++, j++)
		{
			// While the starter pack is available, any starter-pack slot gets the offer whose name
			// equals StarterPackName instead; Array.Find gives null when none matches.
			if((offers[j].OfferID.Contains("starterpack_") || offers[j].Name.Contains("StarterPack")) && StarterPackManager.IsStarterPackAvailable)
			{
				init_button(m_shop_buttons[i], System.Array.Find(offers, x => x.Name == StarterPackManager.StarterPackName));
				continue;
			}
			
			init_button(m_shop_buttons[i], offers[j]);
		}
	}
	
	public void populate_single(IAPOffer offer)
	{
		for(int i = 0; i < m_shop_buttons.Length; i++)
		{
			init_button(m_shop_buttons[i], offer);
		}
	}

	private void init_button(UIShopButton button, IAPOffer offer)
	{
		if(button != null)
		{
			button.Offer = offer;

			// The price is the text after the last '$'; e.g. "US$4.99" gives 4.99. Without a '$'
			// the button price is left unchanged; unparsable text sets it to 0.
			int price_begin = offer.Price.LastIndexOf('$');

			if(price_begin >= 0)
			{
				float price = 0;
				if(float.TryParse(offer.Price.Substring(price_begin + 1), out price))
				{
					button.Price = price;
				}
				else
				{
					button.Price = 0; // couldn't pare price!
				}
			}

			Dictionary<string, int> consumable_info = offer.consumable_info;
			int number_of_coins;
			// "Coins" takes precedence over "CoinsVariable"; with neither key, the coin amount is
			// unchanged and the button is not refreshed.
			if(consumable_info.TryGetValue("Coins", out number_of_coins))
			{
				button.CoinAmount = number_of_coins;
				button.refresh();
			}
			else if(consumable_info.TryGetValue("CoinsVariable", out number_of_coins))
			{
				button.CoinAmount = number_of_coins;
				button.refresh();
			}
		}
	}
	
	private void purchase_iap(UIActionButton button)
	{
		// While any instance holds the lock, the click is ignored without feedback.
		if(s_purchasing_ux == null)
		{
			if(GameUIManager.Instance.is_internet_available() == false)
			{
				GameUIManager.Instance.show_no_internet_dialog();
				return;
			}
			else if(PowerManager.Instance != null && IAPManager.Instance.ReadyForPurchases == true)
			{
				UIActionButtonWithIAPOffer shop_button = button as UIActionButtonWithIAPOffer;
				if(shop_button != null && shop_button.Offer != null)
				{
					// A running cooldown for this offer ignores the click silently, before the
					// lock is taken.
					if (CyleBex.TimerManager.get_time_remaining(shop_button.Offer.Name + "_Cooldown").TotalSeconds > 0)
					{
						return;
					}
					// The lock is set before purchase() so a result event raised during that call
					// still matches this instance; a 45-second Invoke then clears it if no result
					// arrives.
					s_purchasing_ux = this;

					Dictionary<string, string> purchasetags = build_purchase_metrics();

					// the actual game IAP purchase call.
					shop_button.Offer.purchase(purchasetags);

					// lock this player out from repurchasing for a short time, in case the server is slow to respond.
					Invoke("reset_purchase_item_lock", TIME_BEFORE_PURCHASE_LOCK_TIMEOUT);
				}
			}
			else
			{
				GameUIManager.Instance.show_error_message("Billing is not yet available.");
			}
		}
	}

	private Dictionary<string, string> build_purchase_metrics()
	{
		Dictionary<string, string> purchase_metrics = new Dictionary<string, string>();

		// Values are sent as strings, so the sale flag is "True" or "False".
		purchase_metrics["CoinSaleActive"] = MonoBehaviourSingleton<SalesManager>.Instance.is_sale_active(SalesManager.SaleType.CoinSale).ToString();
		purchase_metrics["Source"] = ShopScreen.ShopEntrySource.ToString();
		PuzzleGroup current_group = PuzzleGroupManager.Instance.CurrentPuzzleGroup;
		// With no current group, only the sale flag and source are sent.
		if(current_group == null)
		{
			return purchase_metrics;
		}
		else if(current_group.IsSpecialPack)
		{
			purchase_metrics["SetlistName"] = current_group.PuzzlePackGroupName;
		}
		else
		{
			// "00" pads to at least two digits, e.g. 7 becomes "07" and 123 stays "123".
			purchase_metrics["GroupNumber"] = current_group.PuzzleGroupIdentifier.ToString("00");
		}
		purchase_metrics["PuzzleNumber"] = current_group.CurrentPuzzleIndex.ToString("00");

		return purchase_metrics;
	}
	
	private void purchase_successful(IAPOffer offer)
	{
		if(s_purchasing_ux == this) // only fire off events for the purchasing ux
		{
			reset_purchase_item_lock();
			// The price is found by offer reference among this instance's shop buttons; no match
			// gives -1, which the positive check excludes.
			UIShopButton button = Array.Find(m_shop_buttons, x => x.Offer == offer);
			float iap_offer_price = button == null ? -1.0f : button.Price;
			if(iap_offer_price > 0.0f && !Debug.isDebugBuild && on_purchase_complete_with_price != null)
			{
				on_purchase_complete_with_price(iap_offer_price);
			}

			refresh();
		}

		// This flag and the cooldown below run in every subscribed instance, not only the
		// purchasing one.
		SaveSystem.set_bool("IAP::HasEverMadePurchase", true); // this data is not saved anywhere else, so we need to store it immediately
		float cooldown = ABVariables.get_iap_cooldown(offer.Name);
		if(cooldown > 0)
		{
			CyleBex.TimerManager.clear_timer(offer.Name + "_Cooldown");
			CyleBex.TimerManager.add_date_timer(offer.Name + "_Cooldown", System.DateTime.UtcNow.AddSeconds(cooldown));
		}
	}

	private void purchase_cancelled_or_failed(string error)
	{
		if(s_purchasing_ux == this)
		{
			reset_purchase_item_lock();
		}
	}
	
	/// <summary>
	/// Resets the purchase item lock.
	/// </summary>
	private void reset_purchase_item_lock()
	{
		// Cancels the pending timeout so an earlier timeout cannot clear the lock of a later
		// purchase.
		CancelInvoke("reset_purchase_item_lock");
		
		s_purchasing_ux = null;
	}

	public void add_external_iap_button(UIExternalIAPButton button)
	{
		// External buttons go through purchase_iap with the same lock and cooldown checks, but
		// purchase_successful looks only in m_shop_buttons for the price.
		button.m_button_clicked_event += purchase_iap;
		button.Offer = button.get_iap_offer();
		button.refresh();
		m_external_iap_buttons.Add(button);
	}

	public void restore_transactions()
	{
		if(GameUIManager.Instance.is_internet_available() == false)
		{
			GameUIManager.Instance.show_no_internet_dialog();
		}
		else
		{
			IAPManager.Instance.restore_transactions();
		}
	}
}
