/*
 * Opens a web link on click after checking for an internet connection. A set app type takes
 * precedence over the raw hyperlink, and if neither is set, nothing opens.
 */
using UnityEngine;

public class UIWWWButton : UIButtonBase 
{
	[SerializeField] private AppType m_url_data_app_type = AppType.NONE;
	[SerializeField] private string m_hyperlink = string.Empty;
	
	protected override void OnClick()
	{	
		if(!GameUIManager.Instance.is_internet_available())
		{
			GameUIManager.Instance.show_no_internet_dialog();
			return;
		}
			
		if(m_url_data_app_type != AppType.NONE)
		{
			Application.OpenURL( URLData.Instance.get_url_by_app_type(m_url_data_app_type));
		}
		else if(!string.IsNullOrEmpty(m_hyperlink))
		{
			Application.OpenURL( m_hyperlink );
		}
	}
}
