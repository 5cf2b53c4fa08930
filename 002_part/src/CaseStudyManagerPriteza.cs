/*
 * Right after the base init loads the studies, sends each selected case's metrics key and value to
 * Metrics as global event data. Case-study events are tracked as metric events, and a caller can
 * force a named case into a named study.
 */
using UnityEngine;

public class CaseStudyManagerPriteza : CaseStudyManager
{
    protected override void init()
    {
        // Base init must run first so each study has loaded its case before the values are read.
        base.init();

        pass_cases_to_metrics_manager();
    }
	
    void pass_cases_to_metrics_manager()
    {
        for (int i = 0; i < m_all_case_studies.Length; ++i)
        {
            if (m_all_case_studies[i].get_selected_case() != null)
            {
                Metrics.add_global_event_data(m_all_case_studies[i].get_metrics_key(), m_all_case_studies[i].get_selected_case().m_metrics_value);
            }
        }
    }

    protected override void on_case_study_event(string event_name, string parameter)
    {
        Metrics.track_event(new MetricEventData(event_name, parameter));
    }

    /// <summary>
    /// Logs a warning when the study is unknown, no case has the given parameter name, or the save
    /// fails.
    /// </summary>
    public void select_and_save_specific_case_study(string case_study_name, string case_parameter_name)
    {
        bool success = false;

        CaseStudy case_study = CaseStudyManager.get_case_study(case_study_name);
        if (case_study != null)
        {
            for (int i = 0; i < m_all_case_studies.Length; ++i)
            {
                if (m_all_case_studies[i] == case_study)
                {
                    success = m_all_case_studies[i].select_and_save_profile_case(case_parameter_name);
                    break;
                }
            }
        }

        if (!success)
        {
            Debug.LogWarning("failed to save_case_study on: " + case_study_name + ", " + case_parameter_name);
        }
    }
}
