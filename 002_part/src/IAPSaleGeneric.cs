/*
 * Sale that activates only while SalesManager reports a coin sale, and never when
 * Platforms.IsAmazonUnlocked is true; on Start it removes two stored TimeUtility dates if they
 * exist.
 */
using UnityEngine;

[IAPSaleName ( "Generic Sale" )]
public class IAPSaleGeneric : IAPSale
{
	#region Constants

	public const string SALE_EXPIRATION_TIME_KEY = "SM::sale_expired";
	public const string LAST_SALE_RESET_TIME = "SM:last_sale_reset_time";
	private const int DAYS_TO_WAIT_SINCE_RESET = 3;
	private const int DAYS_TO_SHOW_SALE = 1;

	#endregion

	#region Properties

	public static bool SalePopupShown { get; private set; }

	#endregion

	#region IAPSale Methods
	
	public override bool should_activate()
	{
		// This check comes first, so an active coin sale is ignored on that platform.
		if ( Platforms.IsAmazonUnlocked == true )
			return false;

		if ( MonoBehaviourSingleton<SalesManager>.Instance.is_sale_active( SalesManager.SaleType.CoinSale ) )
		{
			return true;
		}

		return false;
	}

	private void Start()
	{
		delete_legacy_keys();
	}

	private void delete_legacy_keys()
	{
		// Each key is checked before it is deleted, so Start does nothing for keys that are
		// already gone.
		if ( TimeUtility.has_key( SALE_EXPIRATION_TIME_KEY ) )
		{
			TimeUtility.delete_date_with_key( SALE_EXPIRATION_TIME_KEY );
		}

		if ( TimeUtility.has_key( LAST_SALE_RESET_TIME ) )
		{
			TimeUtility.delete_date_with_key( LAST_SALE_RESET_TIME );
		}
	}

	protected override void activate_internal()
	{
	}

	protected override void deactivate_internal()
	{
	}

	#endregion
}
