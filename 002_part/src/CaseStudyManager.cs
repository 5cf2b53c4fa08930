/*
 * Lazily builds one singleton that owns every CaseStudy under it. The first static lookup
 * instantiates the prefab and runs init, which initializes and loads each study. init then sets
 * IsInitialized, which fires and clears the initialization event. Subclasses decide what to do
 * with case-study events.
 */
using UnityEngine;

public abstract class CaseStudyManager : MonoBehaviour
{
    protected static CaseStudyManager s_instance = null;
    protected CaseStudy[] m_all_case_studies;

    static bool s_is_initialized = false;
    public static bool IsInitialized
    {
        get
        {
            return s_is_initialized;
        }

        // Setting true fires the pending handlers once and clears them; a handler added afterwards
        // waits for another true assignment.
        private set
        { 
            s_is_initialized = value;
            if ( s_is_initialized && s_initialization_event != null )
            {
                s_initialization_event();
                s_initialization_event = null;
            }
        }
    }

    public static event System.Action s_initialization_event;

    /// <summary>
    /// Each static lookup calls this first, so the singleton and its loaded data exist before any
    /// search.
    /// </summary>
    protected static void validate_instance()
    {
        if (s_instance == null)
        {
			s_instance = UnityHelper.instantiate_singleton<CaseStudyManager>( PluginPrefabReferences.CaseStudyManager );

            s_instance.init();
        }
    }
	
	protected virtual void init()
	{
        m_all_case_studies = gameObject.GetComponentsInChildren<CaseStudy>();

        for (int i = 0; i < m_all_case_studies.Length; ++i)
        {
            m_all_case_studies[i].init();

            //we need to make sure the data is loaded
            m_all_case_studies[i].load_profile_case();

            //subscribe to our event
            CaseStudy.on_new_ab_case_event += on_case_study_event;
        }
        
        //we have loaded all our data
        IsInitialized = true;
	}

    /// <summary>
    /// The name match ignores case; the first study with that name is returned, or null if none
    /// matches.
    /// </summary>
    public static CaseStudy get_case_study( string case_name )
    {
        validate_instance();
        for ( int i = 0; i < s_instance.m_all_case_studies.Length; ++i )
        {
            if ( s_instance.m_all_case_studies[i].get_case_study_name().ToLower() == case_name.ToLower())
            {
                return s_instance.m_all_case_studies[i];
            }
        }

        return null;
    }

    public static CaseStudy[] get_all_case_studies()
    {
        validate_instance();

        return s_instance.m_all_case_studies;
    }

    public static Case get_current_case_study_case(string case_name)
    {
        CaseStudy case_study = get_case_study(case_name);
        if ( case_study )
        {
            return case_study.get_selected_case();
        }
        return null;
    }

    protected abstract void on_case_study_event(string event_name, string parameter);
}
