/*
 * Popup advertising another app. On show it pauses the platinum timer, loads the downloaded promo
 * texture and formats the description with the promoted app's name. Accepting redirects to the
 * store; when the app resumes, it checks whether the package was installed before resetting the
 * campaign waterfall. Closing without accepting declines the promotion and restarts the timer.
 */
using System;
using UnityEngine;

public class InternalCrossPromoPopUp : PopupBase
{
	public static event Action<string> on_cross_promo_accepted_event;
	public static event Action on_cross_promotion_popup_completion;
	
	[SerializeField]
	private UITexture m_promo_game_texture;
	[SerializeField]
	private UILabel m_description_label;
	
	private bool m_accepted_promotion;
	/// <summary>
	/// Keeps the label's authored text, so each show formats from it rather than from an already
	/// formatted string.
	/// </summary>
	private string m_original_text = string.Empty;
	
	void Awake()
	{
		m_original_text = m_description_label.text;
	}
	
	public void send_to_app_store()
	{
		if (!NetworkStateManager.isConnected)
		{
			PopupMessage.instance.show_no_internet_message();
			return;
		}
		
		// Subscribed before leaving the app so the return can be checked. The accepted flag set
		// here also keeps on_dismiss_end from declining.
		SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
		m_accepted_promotion = true;
		
		if(on_cross_promo_accepted_event != null)
		{
			on_cross_promo_accepted_event(CrossPromo.CampaignName);
		}
		
		CrossPromo.redirect_to_target_url("Internal");
		dismiss();
	}
	
	public void hardware_back_pressed()
	{
		dismiss();
	}
	
	private void on_application_resume_listener(bool should_start_new_session)
	{
		// Unsubscribing first makes this a one-shot check per acceptance.
		SessionManager.OnApplicationResumeEvent -= on_application_resume_listener;
		
		//if the user has installed the app, we got what we want
		//if they haven't then they must have exited the app by hitting the hardware back button
		if(m_accepted_promotion && MarketUtilities.is_application_installed(CrossPromo.PackageName))
		{
			dismiss();
			m_accepted_promotion = false;
			
			//reset the campaign waterfall when the user has installed this app
			CrossPromo.reset_campaign_waterfall();
			
			if(on_cross_promotion_popup_completion != null)
			{
				on_cross_promotion_popup_completion();
			}
		}
	}
	
	protected override void on_show_start()
	{
		PuzzleGroupManager.Instance.stop_platinum_timer();
		Texture tex;
		// Without a ready promotion or a "small" texture, the previous texture stays.
		if(CrossPromo.IsCrossPromotionReady && CrossPromo.DownloadedTextures.TryGetValue("small", out tex))
		{
			m_promo_game_texture.mainTexture = tex;
		}
		
		m_description_label.text = m_original_text;
		if(m_description_label)
		{
			m_description_label.text = string.Format(m_description_label.text, CrossPromo.DisplayName);
		}
	}

	protected override void on_dismiss_end ()
	{
		PuzzleGroupManager.Instance.start_platinum_timer();
		
		if(!m_accepted_promotion)
		{
			CrossPromo.decline();
		}
	}
}
