/*
 * Keeps the NGUI labels registered for each HUD element up to date. Currency, hint and platinum
 * record labels are rewritten every frame from PlayerResourceManager; puzzle completion labels
 * change only on puzzle group events. Infinite coins mode turns currency labels by 90 degrees,
 * both when the mode changes and when a label registers. init subscribes to those events and runs
 * once, from Awake or from the Instance lookup, whichever comes first.
 */
using UnityEngine;
using System.Collections.Generic;

public class HUDUIManager : MonoBehaviour
{
	// The elements the HUD can represent
	public enum HudElements :int
	{
		Currency = 0,
		PlatinumRecords,
		PuzzleCompletion,
		Hints
	}
	
	// All event registrations by the HUD elements
	private List<UILabel> m_currency_displays	= new List<UILabel>();
	private List<UILabel> m_hints_displays		= new List<UILabel>();
	private List<UILabel> m_platinum_record_displays = new List<UILabel>();
	private List<UILabel> m_puzzle_completion_displays = new List<UILabel>();
	
	static HUDUIManager	s_instance	= null;
	void Awake()
	{
		// only set this up one time
		if (s_instance == null)
		{
			s_instance = this;
			init();
		}
	}
	
	public static HUDUIManager Instance
	{
		get 
		{
			if (s_instance == null)
			{
				s_instance = GameObject.Find("HUDUIManager").GetComponent<HUDUIManager>();
				s_instance.init();
			}
			return s_instance;
		}
	}

	// Initialization work (only occurs once on load)
    private void init()
    {
		PuzzleGroupManager.s_puzzle_completed_and_popup_dismissed_event 	+= puzzle_display_changed_callback;
		PuzzleGroupManager.s_puzzle_group_loaded_event 						+= puzzle_display_changed_callback;
		PlayerResourceManager.s_infinite_coins_changed						+= infinite_coins_changed_callback;
		
		if(MonoBehaviourSingleton<PlayerResourceManager>.Instance.InfiniteCoinsEnabled)
		{
			infinite_coins_changed_callback(true);
		}
    }
	
	// Registration of UI label to an element
	public void register_hud_element(UILabel label, HudElements hud_element)
	{		
		// Put the object in the appropriate event
		if (hud_element == HudElements.Currency && !m_currency_displays.Contains(label))
		{
			m_currency_displays.Add(label);
			
			if(MonoBehaviourSingleton<PlayerResourceManager>.Instance.InfiniteCoinsEnabled)
			{
				// New currency labels take the same infinite-coins rotation already applied to
				// existing ones.
				label.transform.localRotation = Quaternion.Euler(0, 0, 90);
			}
		}
		else if (hud_element == HudElements.Hints && !m_hints_displays.Contains(label))
		{
			m_hints_displays.Add(label);
		}
		else if (hud_element == HudElements.PlatinumRecords && !m_platinum_record_displays.Contains(label))
		{
			m_platinum_record_displays.Add(label);
		}
		else if (hud_element == HudElements.PuzzleCompletion && !m_puzzle_completion_displays.Contains(label))
		{
			m_puzzle_completion_displays.Add(label);
		}
	}
	
	// For hud element x, pulsate all labels registered for it
	public void pulsate_hud_element(HudElements hud_element)
	{
		if (hud_element == HudElements.Currency)
		{
			pulsate_array(m_currency_displays);
		}
		else if (hud_element == HudElements.Hints)
		{
			pulsate_array(m_hints_displays);
		}
		else if (hud_element == HudElements.PlatinumRecords)
		{
			pulsate_array(m_platinum_record_displays);
		}
		else if (hud_element == HudElements.PuzzleCompletion)
		{
			pulsate_array(m_puzzle_completion_displays);
		}
	}
	
	// For each hud display List, make sure it's not null
	private void pulsate_array(List<UILabel> list)
	{
		// Skips null or inactive labels and labels without a UIPulsatingObject.
		for (int i =0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].gameObject.activeInHierarchy)
			{
				var pulse_object = list[i].GetComponent<UIPulsatingObject>();
				
				if(pulse_object != null)
				{
					pulse_object.pulsate();
				}
			}
		}
	}
	
	void Update ()
	{
		// Each text is built once per frame and shared by every label of that element. Null
		// entries stay in the lists and are skipped.
		string currency_string = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_display_currency().ToString();
		
		for (int i =0; i < m_currency_displays.Count; i++)
		{
			if (m_currency_displays[i] != null)
			{
				m_currency_displays[i].text	= currency_string;
			}
		}
		
		string hints_string = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_display_hints().ToString();
		
		for (int i =0; i < m_hints_displays.Count; i++)
		{
			if (m_hints_displays[i] != null)
			{
				m_hints_displays[i].text = hints_string;
			}
		}
		
		int record_count = MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_display_platinum_records();
		
		for (int i =0; i < m_platinum_record_displays.Count; i++)
		{
			if (m_platinum_record_displays[i] != null)
			{
				m_platinum_record_displays[i].text = record_count.ToString();
			}
		}
	}
	
	/// <summary>
	/// Shows the next puzzle number, capped at the total: 3 of 10 completed gives "4/10", and all
	/// 10 gives "10/10". A null group leaves the labels unchanged.
	/// </summary>
	private void puzzle_display_changed_callback(PuzzleGroup puzzle_group)
	{
		for (int i =0; i < m_puzzle_completion_displays.Count; i++)
		{
			if (m_puzzle_completion_displays[i] != null && puzzle_group != null)
			{
				m_puzzle_completion_displays[i].text 
					= Mathf.Min(puzzle_group.NumberOfPuzzlesCompleted + 1, 
						puzzle_group.TotalNumberOfPuzzles)
						+ "/" + puzzle_group.TotalNumberOfPuzzles;	
			}
		}
	}
	
	private void infinite_coins_changed_callback(bool infinite_enabled)
	{
		for (int i =0; i < m_currency_displays.Count; i++)
		{
			if (m_currency_displays[i] != null)
			{
				m_currency_displays[i].transform.localRotation 
					= Quaternion.Euler(0, 0,infinite_enabled ? 90 : 0);
			}
		}
	}
}
