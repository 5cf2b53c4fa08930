/*
 * Runs the settings screen. init copies the saved notification and auto-download settings into the
 * toggles, writes the version labels, refreshes the GCFacebookManager button labels and subscribes
 * to its login and logout events, then destroys whichever layout the platform does not use. After
 * that, the toggle handlers write toggle values back to their managers, and OnEnable refreshes the
 * login labels each time the screen is shown.
 */
using UnityEngine;

public class SettingsScreen : MonoBehaviour 
{
	[SerializeField] private GameObject m_default_layout;
	[SerializeField] private GameObject m_more_games_layout;

	[SerializeField] private UIToggle m_notification_toggle;
	[SerializeField] private UIToggle m_auto_dl_toggle;

	[SerializeField] private UILabel[] m_facebook_button_labels;
	[SerializeField] private UILabel[] m_version_number_labels;

	/**
	 * called when the screen is first initialized so that we can load
	 * the settings to any toggles and options buttons that we have
	 */
	public void init()
	{
		// Toggles start at the stored values, so the handlers below write back exactly what the
		// user sees.
		m_notification_toggle.value = NotificationsManager.Instance.NotificationsEnabled;
		m_auto_dl_toggle.value = PuzzleGroupManager.IsGroupAutoDLEnabled;
		string app_version_str = AppInfo.Instance.Version.ToString();
		string app_revision_str = AppInfo.Instance.Revision.ToString();
		// Null slots are skipped, and an empty array leaves every label untouched.
		for (int i = 0; i < m_version_number_labels.Length; i++)
		{
			if (m_version_number_labels[i] != null)
			{
				// For example, a version string "3" with revision "14" gives "V3.14".
				m_version_number_labels[i].text = "V" + app_version_str + "." + app_revision_str;
			}
		}
		// True on every platform except Amazon, which keeps the more-games layout and destroys the
		// default one; on Amazon the reverse happens.
		bool use_more_games_layout = !Platforms.IsAmazon;
		update_facebook_button();
		// These static events keep the labels matching the login state after activate_facebook
		// finishes.
		GCFacebookManager.on_login_complete_event += update_facebook_button;
		GCFacebookManager.on_logout_complete_event += update_facebook_button;
		// DestroyImmediate removes the unused layout at once rather than at the end of the frame.
		Object.DestroyImmediate(use_more_games_layout ? m_default_layout : m_more_games_layout);
	}

	private void OnEnable()
	{
		update_facebook_button();
	}

	private void update_facebook_button()
	{
		for (int i = 0; i < m_facebook_button_labels.Length; i++)
		{
			if (m_facebook_button_labels[i] != null)
			{
				// The label names the action the button will take, so a logged-in user sees "Log
				// Out".
				m_facebook_button_labels[i].text = GCFacebookManager.Instance.IsLoggedIn ? "Log Out" : "Log In";
			}
		}
	}

	/// <summary>
	/// Calls to this method are removed from builds where UNITY_EDITOR is not defined.
	/// </summary>
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	private void verify_serialize_fields()
	{
		if (m_notification_toggle == null)
		{
			Debug.LogError("SettingsScreen::m_notification_toggle is null!", this);
		}
		if (m_auto_dl_toggle == null)
		{
			Debug.LogError("SettingsScreen::m_auto_dl_toggle is null!", this);
		}
		if (m_version_number_labels == null)
		{
			Debug.LogError("SettingsScreen::m_version_number_labels is null!", this);
		}
		if (m_facebook_button_labels == null)
		{
			Debug.LogError("SettingsScreen::m_facebook_button_labels is null!", this);
		}
		if (m_default_layout == null)
		{
			Debug.LogError("ExitScreen::m_simple_layout is null!", this);
		}
		if (m_more_games_layout == null)
		{
			Debug.LogError("ExitScreen::m_more_games_layout is null!", this);
		}
	}

	private void show_more_games_interstitial()
	{
		AdSystem4Pics.show_more_games_interstitial("MoreGamesSettingsScreen");
	}

	public void toggle_auto_dl_enabled()
	{
		// Reads the toggle's current value, so the toggle must already hold the user's change.
		PuzzleGroupManager.Instance.toggle_auto_dl(m_auto_dl_toggle.value);
	}

	public void toggle_notifications()
	{
		NotificationsManager.Instance.NotificationsEnabled = m_notification_toggle.value;
	}

	private void dismiss()
	{
		// Only hides the screen; its subscriptions stay in place, and OnEnable runs again on the
		// next activation.
		gameObject.SetActive(false);
	}

	/// <summary>
	/// A logged-in user is logged out; otherwise connectivity is checked first, and the no-internet
	/// dialog is shown instead of a login attempt.
	/// </summary>
	private void activate_facebook()
	{
		if (GCFacebookManager.Instance.IsLoggedIn)
		{
			GCFacebookManager.Instance.logout();
		}
		else
		{
			if (!NetworkStateManager.isConnected)
			{
				GameUIManager.Instance.show_no_internet_dialog();
			}
			else
			{
				GCFacebookManager.Instance.login();
			}
		}
	}
}
