/*
 * Shows a locked puzzle group's remaining unlock time as HH:MM:SS with a progress fill, refreshing
 * about once per second. Setting LockedPuzzleGroup starts the display, and the session-resume and
 * main-menu events force an immediate refresh.
 */
using UnityEngine;
using System;

public class UILockedTimer : MonoBehaviour 
{
	private const float MINUTES_TO_SECONDS_PER_DEGREE = 1.0f/6.0f;

	[SerializeField]
	private UILabel m_timer_label = null;
	[SerializeField]
	private UISprite m_progress_bar = null;

	private PuzzleGroup m_locked_puzzle_group = null;
	private float m_next_update_time = 0.0f;

	public PuzzleGroup LockedPuzzleGroup
	{
		set
		{
			m_locked_puzzle_group = value;

			SessionManager.OnApplicationResumeEvent += update_timers;
			GameUIManager.s_switch_to_main_menu_event += update_timers;

			Update();
		}
	}

	private void Update() 
	{
		if( m_locked_puzzle_group )
		{
			if( (m_next_update_time -= Time.deltaTime ) <= 0.0f )
			{
				TimeSpan time = m_locked_puzzle_group.TimeLeftToUnlock;
				// The wait is set to the sub-second remainder, so the next refresh lands on the
				// next whole-second boundary. For example, 1h 2m 3.25s left shows "01:02:03",
				// waits 0.25s, and fills 3/60 = 0.05.
				m_next_update_time = time.Milliseconds / 1000.0f;

				if( time.TotalSeconds > 0 )
				{
					m_timer_label.text = time.Hours.ToString("00")+":"+time.Minutes.ToString("00")+":"+time.Seconds.ToString("00");
				}
				else
				{
					m_timer_label.text = "00:00:00";
				}

				m_progress_bar.fillAmount = time.Seconds/60.0f;
			}		
		}
	}

	private void update_timers(bool new_session = false) 
	{
		m_next_update_time = 0;
	}

	private void update_timers()
	{
		update_timers(false);
	}

	private void OnDestroy()
	{
		SessionManager.OnApplicationResumeEvent -= update_timers;
		GameUIManager.s_switch_to_main_menu_event -= update_timers;
	}
}
