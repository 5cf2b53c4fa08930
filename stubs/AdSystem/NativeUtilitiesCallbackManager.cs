// Stand-in for the native utilities plugin's callback receiver NativeUtilitiesCallbackManager and its VersionDetails, written for this project; not the vendor's code.
using System;

public static class NativeUtilitiesCallbackManager
{
	public static event Action<VersionDetails> OnVersionCheckNewVersionAvailable;
	public static event Action<string> OnVersionCheckNoNewVersion;
	public static event Action<string> OnVersionCheckFailed;
	public static event Action<string> OnVersionCheckUserAttemptedDownload;
	public static event Action<string> OnVersionCheckUserRequestedReminder;
	public static event Action<string> OnVersionCheckUserIgnoredUpdate;

	internal static void raise_version_check_failed(string error)
	{
		OnVersionCheckFailed?.Invoke(error);
	}
}

public class VersionDetails
{
	public string Version { get; private set; }
}
