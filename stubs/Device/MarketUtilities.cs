// Stand-in for the native utilities plugin's app-store helpers MarketUtilities, written for this project; not the vendor's code.
using System.Collections.Generic;

/// <summary>
/// No app store here: no other app is installed unless a test's own call test_set_installed says so,
/// and every update check fails.
/// </summary>
public static class MarketUtilities
{
	private static readonly HashSet<string> s_test_installed_packages = new HashSet<string>();

	public static bool use_native_update_dialog { private get; set; }

	public static string ignored_version { get; private set; }

	public static void test_set_installed(string package_name)
	{
		s_test_installed_packages.Add(package_name);
	}

	public static bool is_application_installed(string package_name)
	{
		return s_test_installed_packages.Contains(package_name);
	}

	public static void perform_update_check()
	{
		NativeUtilitiesCallbackManager.raise_version_check_failed("no app store on this device");
	}
}
