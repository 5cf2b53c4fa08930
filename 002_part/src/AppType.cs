/// <summary>
/// The app or store page a link, button or house-ad banner leads to; URLData maps each to its URL.
/// </summary>
public enum AppType
{
	NONE,
	RateUsButton,
}
