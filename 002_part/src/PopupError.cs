/*
 * Timed popup that shows a message; the constants are standard messages for callers to pass. If no
 * label is assigned, the popup still shows with whatever text it already had.
 */
using UnityEngine;

public class PopupError : PopupTimed
{
	[SerializeField] private UILabel m_error_label;

	public const string ERROR_NO_INTERNET = "Internet Connection Required";
	public const string ERROR_BILLING_NOT_AVAILABLE = "Billing is not yet available.";
	public const string ERROR_TWITTER_LOGIN = "We're sorry. Twitter has had an error logging in.";
	public const string ERROR_DOWNLOAD_FAILED = "Error downloading. Please try again later.";
	public const string ERROR_NO_INTERNET_COIN_REGEN = "Enable Internet\nFor Free Gifts";
	public const string ERROR_NO_VIDEO_AVAILABLE = "No videos currently available.";

	public void show(string error_message)
	{
		if(m_error_label)
		{
			m_error_label.text = error_message;
		}
		
		show();
	}
}
