/// <summary>
/// Device kinds. ANDROID is an alias sharing Android's value.
/// </summary>
public enum Platform
{
	Android,
	ANDROID = Android,
	IPhone,
	IPad,
	Tablet,
}
