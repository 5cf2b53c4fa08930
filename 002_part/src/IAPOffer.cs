using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// A store product; the IAPOfferAction components on its GameObject are what it grants.
/// </summary>
public class IAPOffer : MonoBehaviour
{
	public string Name { get; set; }

	public string OfferID { get; set; }

	public string Price
	{
		get { return BillingStore.get_price(OfferID); }
	}

	/// <summary>
	/// Action name to amount for each consumable action, read anew on every call.
	/// </summary>
	public Dictionary<string, int> consumable_info
	{
		get
		{
			Dictionary<string, int> info = new Dictionary<string, int>();

			foreach (IAPOfferActionConsumable action in GetComponents<IAPOfferActionConsumable>())
			{
				info[action.GetType().GetCustomAttribute<IAPOfferActionNameAttribute>().Name] = action.get_num_consumables();
			}

			return info;
		}
	}

	public void purchase(Dictionary<string, string> purchase_tags)
	{
		IAPManager.Instance.purchase(this, purchase_tags);
	}
}
