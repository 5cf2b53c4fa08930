/*
 * Twitter share prompt: show stores the description and the screenshot choice. The post button
 * dismisses the popup, then posts with or without a screenshot through SocialNetworkingManager.
 * Logging out also dismisses first.
 */
using UnityEngine;

public class PopupSocialNetworking : PopupBase
{
	[SerializeField]
	private UILabel m_description;

	private bool m_use_screenshot = true;
	
	public void show(string description_string, bool screenshot)
	{
		if(m_description != null)
		{
			m_description.text = description_string;
		}

		m_use_screenshot = screenshot;
		show();
	}

	public void post_to_twitter()
	{
		dismiss();
		if(m_use_screenshot)
		{
			SocialNetworkingManager.Instance.screen_shot_then_post_to_twitter();
		}
		else
		{
			SocialNetworkingManager.Instance.post_to_twitter_without_screenshot();
		}
		
	}

	public void log_out_of_twitter()
	{
		dismiss();
		SocialNetworkingManager.Instance.log_out_twitter();
	}
}
