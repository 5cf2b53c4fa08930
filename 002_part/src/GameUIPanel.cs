/*
 * Sits on each screen object and reports its enable and disable to listeners such as
 * GameUIManager, tagged with its screen type and whether that type is a sub screen. Panels typed
 * None or MAIN_PANEL_SIZE stay silent. A panel can also close itself when another panel is
 * enabled, and it raises one event on its first Update after each enable.
 */
using UnityEngine;
using System;

public class GameUIPanel : MonoBehaviour
{
	/// <summary>
	/// DismissOnMainPanelChange closes the panel only when a core screen enables;
	/// DismissOnMainOrSubPanelChange closes it on either kind.
	/// </summary>
	private enum PanelChangeBehavior
	{
		None, 
		DismissOnMainPanelChange,
		DismissOnMainOrSubPanelChange
	}
	
	public static event Action<GameUIManager.PanelScreenTypes, bool> s_panel_enabled;
	public static event Action<GameUIManager.PanelScreenTypes, bool> s_panel_disabled;
	public static event Action<GameUIManager.PanelScreenTypes> s_first_update_after_on_enable_event;
	
	[SerializeField]
	private GameUIManager.PanelScreenTypes m_screen_type = GameUIManager.PanelScreenTypes.None;
	[SerializeField]
	private PanelChangeBehavior m_dismiss_on_panel_change;
	
	private int m_frame_when_enabled = -1;
	private bool m_update_after_on_enable_has_not_executed;
	
	void OnEnable()
	{
		if(m_screen_type == GameUIManager.PanelScreenTypes.None || m_screen_type == GameUIManager.PanelScreenTypes.MAIN_PANEL_SIZE)
		{
			return;
		}
		
		if(s_panel_enabled != null)
		{
			s_panel_enabled(m_screen_type, is_this_panel_a_subscreen());
		}
		
		if(m_dismiss_on_panel_change != PanelChangeBehavior.None)
		{
			// Subscribed after broadcasting this panel's own enable, so that event does not reach
			// dismiss_panel. OnDisable removes the subscription.
			s_panel_enabled += dismiss_panel;
		}
		
		m_frame_when_enabled = Time.frameCount;
		m_update_after_on_enable_has_not_executed = true;
	}
	
    void OnDisable()
    {
		if(m_screen_type == GameUIManager.PanelScreenTypes.None || m_screen_type == GameUIManager.PanelScreenTypes.MAIN_PANEL_SIZE)
		{
			return;
		}
		
		if(s_panel_disabled != null)
		{
			s_panel_disabled(m_screen_type, is_this_panel_a_subscreen());
		}
		
		if(m_dismiss_on_panel_change != PanelChangeBehavior.None)
		{
			s_panel_enabled -= dismiss_panel;
		}
    }
	
	void Update()
	{
		// Requiring a later frame than the enable keeps the event from firing in the same frame as
		// OnEnable.
		if(m_update_after_on_enable_has_not_executed && Time.frameCount > m_frame_when_enabled)
		{
			if(s_first_update_after_on_enable_event != null)
			{
				s_first_update_after_on_enable_event(m_screen_type);
			}
			m_update_after_on_enable_has_not_executed = false;
		}
	}
	
	bool is_this_panel_a_subscreen()
	{
		// Sub screen types come after MAIN_PANEL_SIZE (2); for example, ExitSubScreen is 3.
		return m_screen_type > GameUIManager.PanelScreenTypes.MAIN_PANEL_SIZE; //greater than main panel size..
	}
	
	void dismiss_panel(GameUIManager.PanelScreenTypes new_screen, bool is_subscreen)
	{
		// Another panel of the same type is ignored.
		if(new_screen == m_screen_type || (m_dismiss_on_panel_change == PanelChangeBehavior.DismissOnMainPanelChange && is_subscreen))
	    {
		    return;
	    }
	    
		NGUITools.SetActive(gameObject, false);
	}
}
