// Stand-in for the ad service's house-ad banner InternalBanner, written for this project; not the vendor's code.
using System;

/// <summary>No house banner is ever shown here, so it is never touched.</summary>
public static class InternalBanner
{
	public static event Action<AppType> OnTouchedBannerEvent;
}
