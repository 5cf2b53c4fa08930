// Stand-in for the app store's billing service, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Answers every purchase "unpaid" unless a test's own call test_set_paid marked the product paid;
/// nothing else can grant one. Prices are the texts the caller registered.
/// </summary>
public static class BillingStore
{
	public const string UNPAID_ERROR = "unpaid";

	private static readonly Dictionary<string, string> s_prices = new Dictionary<string, string>();
	private static readonly HashSet<string> s_test_paid_products = new HashSet<string>();

	public static void test_set_paid(string product_id, bool paid = true)
	{
		if (paid)
		{
			s_test_paid_products.Add(product_id);
		}
		else
		{
			s_test_paid_products.Remove(product_id);
		}
	}

	public static void register_product(string product_id, string price)
	{
		s_prices[product_id] = price;
	}

	public static string get_price(string product_id)
	{
		string price;
		return s_prices.TryGetValue(product_id, out price) ? price : string.Empty;
	}

	public static void purchase(string product_id, Action<string> on_success, Action<string> on_failure)
	{
		if (s_test_paid_products.Contains(product_id))
		{
			on_success(product_id);
		}
		else
		{
			on_failure(UNPAID_ERROR);
		}
	}

	public static void restore(Action<IEnumerable<string>> on_restored)
	{
		on_restored(s_test_paid_products.ToList());
	}
}
