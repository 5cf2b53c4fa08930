/*
 * Exit confirmation panel. init removes the more-games buttons on Amazon and iOS builds. Each time
 * the panel is enabled, it shows either the default layout or a downloading layout, depending on
 * whether any puzzle is still downloading. Its button handlers show a more-games interstitial,
 * quit on the next fixed update, or hide the panel and notify s_exit_screen_dismissed listeners.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ExitScreen : MonoBehaviour 
{
	#region Variables
	[SerializeField] private GameObject m_default_layout;
	[SerializeField] private GameObject m_downloading_layout;
	
	[SerializeField] private GameObject[] m_more_games_buttons;
	#endregion
	
	#region Events
	public static event Action s_exit_screen_dismissed;
	#endregion
	
	#region Init
	public void init()
	{
		if(Platforms.IsAmazon || Platforms.IsiOS)
		{
			foreach(var button in m_more_games_buttons)
			{
				if(button != null)
				{
					DestroyImmediate(button.gameObject);
				}
			}
		}
	}
	
	void OnEnable()
	{
		// This check runs on every enable, so the layout matches the download state at the moment
		// the panel opens.
		if(PuzzleGroupManager.Instance.is_any_puzzle_downloading())
		{
			if(m_default_layout != null)
			{
				m_default_layout.SetActive(false);
			}
			
			if(m_downloading_layout != null)
			{
				m_downloading_layout.SetActive(true);
			}
		}
		else
		{
			if(m_downloading_layout != null)
			{
				m_downloading_layout.SetActive(false);
			}
			
			if(m_default_layout != null)
			{
				m_default_layout.SetActive(true);
			}
		}
	}
	#endregion
	
	#region Button Logic
	void show_more_games_interstitial()
	{
		AdSystem4Pics.show_more_games_interstitial(AdSystem4Pics.MORE_GAMES_EXIT);
	}
	
	void quit()
	{
		StartCoroutine(quit_next_update());
	}
	
	IEnumerator quit_next_update()
	{
		yield return new WaitForFixedUpdate();
		
		AdSystem.quit_game();
	}
	
	void dismiss()
	{
		gameObject.SetActive(false);
		
		if(s_exit_screen_dismissed != null)
		{
			s_exit_screen_dismissed();
		}
	}
	#endregion
}
