/*
 * Writes a best time and a running time into two optional labels, each formatted by
 * TimeHelper.format_time_without_hours; a setter whose label is unassigned does nothing.
 */
using UnityEngine;

public class UIPlatinumRecordProgress : MonoBehaviour
{
	[SerializeField]
	private UILabel m_platinum_record_timer_label = null;
	[SerializeField]
	private UILabel m_platinum_record_best_label = null;

	public void set_platinum_record_best_time( float best_time )
	{
		if( m_platinum_record_best_label != null )
		{
			m_platinum_record_best_label.text = TimeHelper.format_time_without_hours( best_time );
		}
	}

	public void update_platinum_record_progress( float current_time )
	{
		if( m_platinum_record_timer_label != null )
		{
			m_platinum_record_timer_label.text = TimeHelper.format_time_without_hours( current_time );
		}
	}
}
