/// <summary>
/// The URL each AppType link leads to; the rate-us button leads to this game's store page.
/// </summary>
public class URLData : Singleton<URLData>
{
	public string get_url_by_app_type(AppType app_type)
	{
		switch (app_type)
		{
		case AppType.RateUsButton:
			return SocialNetworkingManager.Instance.MarketPlaceLink;
		default:
			return string.Empty;
		}
	}
}
