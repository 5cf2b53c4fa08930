/*
 * Picks one Case from the Case components under a study, stores its id so the pick survives
 * restarts, and reports it. init gathers the children. load_profile_case then restores the saved
 * id through has_key and get_int, which read PlayerPrefs first and the SaveSystem second and copy
 * a value found in one store into the other. If no key exists and the conditions hold, it rolls a
 * weighted random case and saves it instead. The load runs at most once, get_selected_case loads
 * on demand with a warning, and selecting, loading and saving return null or false when the study
 * does not apply to the current platform.
 */
using UnityEngine;
using System.Collections.Generic;

public class CaseStudy : MonoBehaviour
{
	[SerializeField]
	string m_case_study_name = string.Empty;
	public string get_case_study_name() { return m_case_study_name; }
	
	[SerializeField]
	string m_metrics_key = string.Empty;
	public string get_metrics_key() { return m_metrics_key; }

    [SerializeField]
    Platform[] m_affected_platforms;

    [SerializeField]
    bool m_affects_amazon = false;

    [SerializeField]
    bool m_allow_duplicate_metric_names = false;
	
	[SerializeField]
	string 	m_player_pref_key = string.Empty;
	
	/// <summary>
	/// The chosen case; stays null until a load restores or generates one, and also when the saved
	/// id matches no child.
	/// </summary>
	Case 	m_my_case;
	/// <summary>
	/// Set at the start of the first load attempt, even if that attempt finds no case, so a failed
	/// load is not retried.
	/// </summary>
	bool 	m_loaded_profile_case = false;	
	
	/// <summary>
	/// Receives the study's metrics key and the chosen case's metrics value.
	/// </summary>
	public static event System.Action<string,string> on_new_ab_case_event;

    private List<Case> m_all_cases = new List<Case>();

    /// <summary>
    /// Collects the Case components in the order GetComponentsInChildren returns them, which is
    /// also the order create_profile_case walks when rolling.
    /// </summary>
    public void init()
    {
        Case[] all_cases = gameObject.GetComponentsInChildren<Case>();
        // An empty list is only logged; later rolls then fail and loads find no case.
        if (all_cases.Length == 0)
        {
            Debug.LogError(gameObject.name + ": no Case components found!");
        }

        foreach( Case current_case in all_cases )
        {
            m_all_cases.Add(current_case);
        }
    }

    /// <summary>
    /// Amazon builds are governed only by m_affects_amazon, and the platform list is ignored;
    /// otherwise an empty list means every platform qualifies.
    /// </summary>
    bool is_case_correct_platform()
    {
        if ( Platforms.IsAmazon )
        {
            return m_affects_amazon;
        }
        else if ( m_affected_platforms.Length == 0 )
        {
            return true;
        }

        for (int i = 0; i < m_affected_platforms.Length; i++)
		{
            if (m_affected_platforms[i] == Platforms.platform)
            {
                return true;
            }
        }

        return false;
    }
	
	public Case get_selected_case()
	{
        if (!is_case_correct_platform())
        {
            return null;
        }

		// Loading here means a caller that skipped load still gets a case, at the cost of a
		// warning.
		if (!did_load_profile_case())
		{
			Debug.LogWarning(gameObject.name + ": Trying to get profile without calling load first");
            load_profile_case();
		}
		return m_my_case;
	}
	
	bool did_load_profile_case()
	{
		return m_loaded_profile_case;
	}
	
	void send_event()
	{
        if (!is_case_correct_platform())
        {
            return;
        }

        if (!did_load_profile_case())
		{
			Debug.LogError("Trying to get profile without calling load first");
			return;
		}
		
		if (m_my_case && on_new_ab_case_event != null)
		{
			on_new_ab_case_event(m_metrics_key, m_my_case.m_metrics_value);
		}
	}
	
	bool save_profile_case()
	{
        if (!is_case_correct_platform())
        {
            return false;
        }

        if (!did_load_profile_case())
		{
			Debug.LogError("Trying to save profile without calling load first");
			return false;
		}
		
		if (!m_my_case)
		{
			Debug.LogError("m_my_case is null");
			return false;
		}
		
		if (m_player_pref_key.Length == 0)
		{
			Debug.LogError("m_player_pref_key is empty");
			return false;
		}
		set_int(m_player_pref_key, m_my_case.m_playerpref_id);
		return true;
	}
	
	public bool load_profile_case()
	{
        if (!is_case_correct_platform())
        {
            return false;
        }

        // A repeat call reports whether the first load ended with a case, without loading again.
        if (did_load_profile_case())
		{
			Debug.LogError(gameObject.name + ": Trying to load profile more than once");
			return m_my_case!=null;
		}
		// Marked before the lookups so even a load that finds nothing counts as done.
		m_loaded_profile_case = true;
	
		//chek if we have a record
		if (has_key(m_player_pref_key))
		{
            // A saved record always wins over a fresh roll: if the stored case is no longer
            // eligible or its id matches no case, nothing new is generated and false is returned.
            if (are_case_study_conditions_still_met())
            {
                // -1 is the fallback id if neither store yields a value.
                int my_player_pref_id = get_int(m_player_pref_key, -1);
                Case profile_case = get_case(my_player_pref_id);
                if (profile_case!=null)
                {
                    m_my_case = profile_case;
                    UnityHelper.debug_output_function_info_only_debug("Loaded Case: " + gameObject.name + " > " + m_my_case.m_parameter_name);
                    return true;
                }
                else
                {
                    UnityHelper.debug_output_function_info_only_debug(gameObject.name + ": Loaded with no matching case");
                }
            }
		}
		else if (are_case_study_conditions_met())
		{
			// Only players with no record reach this roll, so a stored case is never re-rolled.
			generate_new_profile_case();
            if (m_my_case != null)
            {
                UnityHelper.debug_output_function_info_only_debug(gameObject.name + ": Generated Case > " + m_my_case.m_parameter_name);
                return true;
            }
		}
		
		return false;
	}

    /// <summary>
    /// Uses an exact, case-sensitive name match, unlike Case.matches_parameter_name; the first
    /// matching case is assigned before saving, so m_my_case changes even if the save then fails.
    /// </summary>
    public bool select_and_save_profile_case(string parameter_name)
    {
		for ( int i = 0; i < m_all_cases.Count; ++i )
        {
            if (m_all_cases[i].m_parameter_name == parameter_name)
            {
                m_my_case = m_all_cases[i];
                return save_profile_case();
            }
        }
        return false;
    }
	
	/// <summary>
	/// Linear search by stored id; with duplicate ids the first case in the list wins.
	/// </summary>
	Case get_case(int id)
	{
		for ( int i = 0; i < m_all_cases.Count; ++i )
        {
            if (id == m_all_cases[i].m_playerpref_id)
            {
                return m_all_cases[i];
            }
        }
        return null;
    }

    public int get_num_cases()
    {
        return m_all_cases.Count;
    }

    /// <summary>
    /// Overridable gate for giving a player with no record a new case; the base admits everyone.
    /// </summary>
    public virtual bool are_case_study_conditions_met()
    {
        return true;
    }

    /// <summary>
    /// Overridable gate for keeping a stored case; when it returns false the stored case is ignored
    /// and no case is selected.
    /// </summary>
    public virtual bool are_case_study_conditions_still_met()
    {
        return true;
    }
	
	/// <summary>
	/// Saves only when a case was produced; a failed roll leaves m_my_case null.
	/// </summary>
	void generate_new_profile_case()
	{
		Case generated_case =  create_profile_case();
		if (!generated_case)
		{
			return;
		}
		
		m_my_case = generated_case;
		save_profile_case();
	}
	
	/// <summary>
	/// Weighted pick: a roll from 0 to 99 has each case's m_proc_chance subtracted in turn, and the
	/// first case that takes it below zero wins. With chances 30 and 70, a roll of 45 becomes 15
	/// after the first case, then -55, so the second case is chosen. If the chances sum to less
	/// than 100, high rolls fall through to the error and null.
	/// </summary>
	Case create_profile_case()
	{	
		int random_roll = UnityEngine.Random.Range(0, 100);
		UnityHelper.debug_output_function_info_only_debug(gameObject.name + ": Random Roll > " + random_roll);
		for ( int i = 0; i < m_all_cases.Count; ++i )
        {
            random_roll -= m_all_cases[i].m_proc_chance;
            if ( random_roll < 0 )
            {
                return m_all_cases[i];
            }
        }
		
		Debug.LogError(gameObject.name + ": random generation failed", gameObject);
		return null;
	}
	
	public virtual void patch_code()
	{
	}

    /// <summary>
    /// True if PlayerPrefs holds the key or, once it is initialized, the SaveSystem holds it.
    /// </summary>
    bool has_key(string key)
    {
        //check player prefs first
        if (PlayerPrefs.HasKey(key))
        {
            return true;
        }

        //check new save system
        if (SaveSystem.IsInitialized && SaveSystem.save_system_has_key(key))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads PlayerPrefs first and copies the value into an initialized SaveSystem that lacks it;
    /// otherwise reads the SaveSystem and mirrors the value into PlayerPrefs. If neither store
    /// holds the key, the default is returned and nothing is written.
    /// </summary>
    int get_int(string key, int default_value)
    {
        int value = default_value;

        //first check player prefs to see if it is there
        if (PlayerPrefs.HasKey(key))
        {
            value = PlayerPrefs.GetInt(key, default_value);

            //now sync our data
            if (SaveSystem.IsInitialized && !SaveSystem.save_system_has_key( key ))
            {
                SaveSystem.set_int(key, PlayerPrefs.GetInt(key));
            }
        }
        else if ( SaveSystem.IsInitialized && SaveSystem.save_system_has_key( key ))
        {
            value = SaveSystem.get_int(key, default_value);

            //now sync our data
            PlayerPrefs.SetInt(key, value);
        }

        return value;
    }

    /// <summary>
    /// Writes PlayerPrefs always and the SaveSystem only once it is initialized.
    /// </summary>
    void set_int(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);

        if (SaveSystem.IsInitialized)
        {
            SaveSystem.set_int(key, value);
        }
    }
}
