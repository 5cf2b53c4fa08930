/*
 * Drives a row of star slots, each pairing a blinkable object with a second GameObject. It shows a
 * given number of stars and blinks single stars counted from the right.
 */
using UnityEngine;

public class UIStarDisplay : MonoBehaviour
{
	[SerializeField]
	private UIBlinkObject[] m_star_on_states = null;
	[SerializeField]
	private GameObject[] m_star_off_states = null;

	public void reset_star_display()
	{
		for( int i = 0 ; i < m_star_on_states.Length ; ++i )
		{
			if( m_star_on_states[i] != null ) 
			{
				m_star_on_states[i].stop_blink_object();
				m_star_on_states[i].set_widgets_enabled(true);
			}
		}
	}

	public void update_star_display( int number_of_stars )
	{
		int i = 0;
		// Slots below number_of_stars get both objects activated, and every later slot gets both
		// deactivated; with 3 slots and 2 stars, slots 0 and 1 show and slot 2 hides.
		// m_star_off_states must be at least as long as m_star_on_states.
		for( ; i < number_of_stars && i < m_star_on_states.Length ; ++i )
		{
			if( m_star_on_states[i] != null ) 
			{
				NGUITools.SetActive( m_star_on_states[i].gameObject, true );
			}
			if( m_star_off_states[i] != null ) 
			{
				NGUITools.SetActive( m_star_off_states[i], true );
			}
		}

		for( ; i < m_star_on_states.Length ; ++i )
		{
			if( m_star_on_states[i] != null ) 
			{
				NGUITools.SetActive( m_star_on_states[i].gameObject, false );
			}
			if( m_star_off_states[i] != null ) 
			{
				NGUITools.SetActive( m_star_off_states[i], false );
			}
		}
	}

	public void blink_star_at_index( int index )
	{
		int reverse_index = m_star_on_states.Length - index - 1;	// The stars are displayed from right to left
		if( MathHelper.within( reverse_index, 0, m_star_on_states.Length ) )
		{
			// A star that is already blinking is left alone, so repeated calls do not restart it.
			if( m_star_on_states[reverse_index] != null && !m_star_on_states[reverse_index].is_blinking() )
			{
				m_star_on_states[reverse_index].start_blink_object( true );
			}
		}
	}
}
