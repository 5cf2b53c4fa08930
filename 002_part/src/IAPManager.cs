/*
 * Awake builds the offers from the OFFERS table, finds each action and sale class by the name in
 * its attribute through reflection, and registers every SKU and price with BillingStore.
 * initialize then re-applies saved entitlements and marks the manager ready. purchase and
 * restore_transactions hand the work to BillingStore with callbacks. The purchase success callback
 * runs the offer's actions, records a metric and raises the success event. process_sales asks each
 * sale whether it should be running.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The offer catalogue: one child GameObject per offer, carrying its IAPOffer and its action
/// components. Purchases and restores go through the store; nothing is granted without its
/// success.
/// </summary>
public class IAPManager : MonoBehaviourSingleton<IAPManager>
{
	#region Constants

	// Name, store SKU, price text, then each action as "ActionName=initialize value".
	private static readonly string[][] OFFERS = new string[][]
	{
		new string[] { "Coins Tier1", "coins_tier1", "$0.99", "CoinsVariable=TierOne", "VariableCoinBonus=TierOne" },
		new string[] { "Coins Tier2", "coins_tier2", "$1.99", "CoinsVariable=TierTwo", "VariableCoinBonus=TierTwo" },
		new string[] { "Coins Tier3", "coins_tier3", "$4.99", "CoinsVariable=TierThree", "VariableCoinBonus=TierThree" },
		new string[] { "Coins Tier4", "coins_tier4", "$9.99", "CoinsVariable=TierFour", "VariableCoinBonus=TierFour" },
		new string[] { "Coins Tier2 Sale", "coins_tier2_sale", "$0.99", "CoinsVariable=TierTwo", "VariableCoinBonus=TierTwo" },
		new string[] { "Ad Disabler", "ad_disabler", "$1.99", "RemoveAds=" },
		new string[] { "Wait Disabler", "wait_disabler", "$1.99", "WaitDisabler=" },
		new string[] { "StarterPack", "starterpack_new_buyer", "$4.99", "NewBuyer=", "UnlockAllGroups=" },
		new string[] { "StarterPackA", "starterpack_a", "$1.99", "NewBuyer=", "UnlockAllGroups=" },
		new string[] { "StarterPackB", "starterpack_b", "$2.99", "NewBuyer=", "UnlockAllGroups=" },
		new string[] { "StarterPackC", "starterpack_c", "$3.99", "NewBuyer=", "UnlockAllGroups=" },
		new string[] { "UnlockAllSetlists", "unlock_all_setlists", "$4.99", "Setlists=" },
		new string[] { "Infinite Coins", "infinite_coins", "$19.99", "InfiniteCoins=" },
		new string[] { "Unlock All Themes", "unlock_all_themes", "$2.99", "Themes=" },
		new string[] { "Buy Theme 0 b", "theme_0", "$0.99", "Theme=0" },
		new string[] { "Buy Theme 1 b", "theme_1", "$0.99", "Theme=1" },
		new string[] { "Buy Theme 2 b", "theme_2", "$0.99", "Theme=2" },
		new string[] { "Buy Theme 3 b", "theme_3", "$0.99", "Theme=3" },
		new string[] { "Buy Theme 4 b", "theme_4", "$0.99", "Theme=4" },
		new string[] { "Buy Theme 5 b", "theme_5", "$0.99", "Theme=5" },
	};

	/// <summary>
	/// Each name must match an IAPSaleNameAttribute value. Each one becomes a component on this
	/// object.
	/// </summary>
	private static readonly string[] SALES = new string[] { "Generic Sale" };

	#endregion

	#region Properties

	public event Action on_initialized_event;
	public event Action<string> on_purchase_initiated_event;
	public event Action<IAPOffer> on_purchase_successful_event;
	public event Action<string> on_purchase_failed_event;

	private List<IAPOffer> m_offers = new List<IAPOffer>();
	private List<IAPSale> m_sales = new List<IAPSale>();

	public bool ReadyForPurchases { get; private set; }

	public IEnumerable<string> all_offer_ids
	{
		// A new list is built on every read.
		get { return m_offers.ConvertAll(offer => offer.OfferID); }
	}

	public IAPSale CurrentSale
	{
		// This returns the first active sale in SALES order, or null when none is active.
		get { return m_sales.Find(sale => sale.IsActive); }
	}

	#endregion

	#region Unity Methods

	/// <summary>
	/// Each offer's object stays inactive until its actions are initialized, so their OnEnable
	/// reads the saved state with the catalogue values in place.
	/// </summary>
	private void Awake()
	{
		Instance = this;

		// This maps each attribute name to its class. An action name in OFFERS with no matching
		// class makes the indexer below throw KeyNotFoundException, which ends Awake.
		Dictionary<string, Type> action_types = types_by_name<IAPOfferActionNameAttribute>(attribute => attribute.Name);
		foreach (string[] entry in OFFERS)
		{
			GameObject offer_object = new GameObject(entry[0]);
			offer_object.SetActive(false);
			offer_object.transform.parent = transform;

			IAPOffer offer = offer_object.AddComponent<IAPOffer>();
			offer.Name = entry[0];
			offer.OfferID = entry[1];
			// The price text is passed to the store exactly as written in the table.
			BillingStore.register_product(entry[1], entry[2]);

			for (int i = 3; i < entry.Length; i++)
			{
				// "Theme=0" splits into "Theme" and "0". "RemoveAds=" gives "RemoveAds" and an
				// empty string, and that empty string is what initialize receives.
				string[] action = entry[i].Split('=');
				((IAPOfferAction)offer_object.AddComponent(action_types[action[0]])).initialize(action[1]);
			}

			offer_object.SetActive(true);
			m_offers.Add(offer);
		}

		Dictionary<string, Type> sale_types = types_by_name<IAPSaleNameAttribute>(attribute => attribute.Name);
		foreach (string sale in SALES)
		{
			m_sales.Add((IAPSale)gameObject.AddComponent(sale_types[sale]));
		}
	}

	#endregion

	#region Methods

	/// <summary>
	/// Re-applies the entitlements the save says are owned, then opens purchases.
	/// </summary>
	public void initialize()
	{
		// Only active children are searched. Every offer object is active again by the end of
		// Awake, so Awake must have run first.
		foreach (IAPOfferActionEntitlement entitlement in GetComponentsInChildren<IAPOfferActionEntitlement>())
		{
			entitlement.reapply_if_unlocked();
		}

		// This is set only after saved entitlements are re-applied, so anything checking readiness
		// sees them in place.
		ReadyForPurchases = true;

		if (on_initialized_event != null)
		{
			on_initialized_event();
		}
	}

	public IAPOffer get_offer_by_offer_id(string offer_id)
	{
		return m_offers.Find(offer => offer.OfferID == offer_id);
	}

	public IAPOffer get_offer_by_name(string offer_name)
	{
		return m_offers.Find(offer => offer.Name == offer_name);
	}

	public IAPOffer[] ToArray()
	{
		return m_offers.ToArray();
	}

	public void process_sales()
	{
		foreach (IAPSale sale in m_sales)
		{
			// set_active fires hooks only when the state changes, so calling this repeatedly with
			// the same answers does nothing.
			sale.set_active(sale.should_activate());
		}
	}

	/// <summary>
	/// The offer's actions run only when the store reports the purchase paid.
	/// </summary>
	public void purchase(IAPOffer offer, Dictionary<string, string> purchase_tags)
	{
		if (on_purchase_initiated_event != null)
		{
			on_purchase_initiated_event(offer.OfferID);
		}

		// The first callback receives the product id when payment succeeds, and the second
		// receives the error text on failure.
		BillingStore.purchase(offer.OfferID, (string product_id) =>
		{
			foreach (IAPOfferAction action in offer.GetComponents<IAPOfferAction>())
			{
				action.unlock_from_purchase();
			}

			// This writes into the caller's dictionary, replacing any existing "Offer" value.
			purchase_tags["Offer"] = offer.Name;
			SongMetrics.track(new MetricEventData("Purchased", "Monetization", "IAP", purchase_tags));

			if (on_purchase_successful_event != null)
			{
				on_purchase_successful_event(offer);
			}
		}, (string error) =>
		{
			if (on_purchase_failed_event != null)
			{
				on_purchase_failed_event(error);
			}
		});
	}

	/// <summary>
	/// Grants again the entitlements of every product the store reports as bought.
	/// </summary>
	public void restore_transactions()
	{
		BillingStore.restore((IEnumerable<string> product_ids) =>
		{
			foreach (string product_id in product_ids)
			{
				// Product ids not found in the catalogue are skipped.
				IAPOffer offer = get_offer_by_offer_id(product_id);
				if (offer != null)
				{
					// Only entitlement actions are granted again. Consumable actions are not
					// re-run on a restore.
					foreach (IAPOfferActionEntitlement entitlement in offer.GetComponents<IAPOfferActionEntitlement>())
					{
						entitlement.unlock_from_update();
					}
				}
			}
		});
	}

	/// <summary>
	/// Each call scans every type in the assembly, and Awake makes two such calls.
	/// </summary>
	private static Dictionary<string, Type> types_by_name<T>(Func<T, string> name_of) where T : Attribute
	{
		Dictionary<string, Type> types = new Dictionary<string, Type>();

		foreach (Type type in typeof(IAPManager).Assembly.GetTypes())
		{
			T attribute = type.GetCustomAttribute<T>();
			if (attribute != null)
			{
				// If two classes carry the same name, the one enumerated later replaces the
				// earlier one.
				types[name_of(attribute)] = type;
			}
		}

		return types;
	}

	#endregion
}
