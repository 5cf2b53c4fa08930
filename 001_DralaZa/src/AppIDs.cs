/// <summary>
/// Service keys of this app, supplied by the project owner.
/// </summary>
public static class AppIDs
{
	public const string LeanPlumID = "YOUR_LEANPLUM_APP_ID";
	public const string LeanPlumDevelopmentKey = "YOUR_LEANPLUM_DEVELOPMENT_KEY";
	public const string LeanPlumProductionKey = "YOUR_LEANPLUM_PRODUCTION_KEY";
	public const string CrossPromoAttributionToken = "YOUR_CROSS_PROMO_ATTRIBUTION_TOKEN";
	public const string TwitterConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
	public const string TwitterConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";
}
