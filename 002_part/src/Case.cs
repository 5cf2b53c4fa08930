/*
 * Holds one case's saved id, roll weight, parameter name and metrics value; matches_parameter_name
 * compares names ignoring case.
 */
using UnityEngine;

public class Case : MonoBehaviour
{
	[SerializeField]
	public int    m_playerpref_id   = 0;
	[SerializeField]
	public int 	  m_proc_chance 	 = 0;
	[SerializeField]
	public string m_parameter_name  = string.Empty;
	[SerializeField]
	public string m_metrics_value  	= string.Empty;

    public bool matches_parameter_name( string parameter_name )
    {
        return m_parameter_name.ToLower() == parameter_name.ToLower();
    }
}
