// Stand-in for the native utilities plugin's app-store helpers MarketUtilities, written for this project; not the vendor's code.
/// <summary>
/// No app store here: no other app is installed, and every update check fails.
/// </summary>
public static class MarketUtilities
{
	public static bool use_native_update_dialog { private get; set; }

	public static string ignored_version { get; private set; }

	public static bool is_application_installed(string package_name)
	{
		return false;
	}

	public static void perform_update_check()
	{
		NativeUtilitiesCallbackManager.raise_version_check_failed("no app store on this device");
	}
}
