using System;

/// <summary>
/// The platform this build runs on: an Android build for the Google Play store. The setting
/// PRITEZA_PLATFORM (a Platform name) selects another platform.
/// </summary>
public static class Platforms
{
	public static Platform platform { get; private set; }

	public static bool IsAmazon
	{
		get { return false; }
	}

	public static bool IsAmazonUnlocked
	{
		get { return false; }
	}

	public static bool IsiOS
	{
		get { return platform == Platform.IPhone || platform == Platform.IPad; }
	}

	static Platforms()
	{
		Platform setting;
		platform = Enum.TryParse(Environment.GetEnvironmentVariable("PRITEZA_PLATFORM"), out setting) ? setting : Platform.Android;
	}
}
