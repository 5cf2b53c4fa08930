/*
 * Drop target for letter buttons: NGUI's OnDrop message passes in the dropped object. Only the
 * unsolved letter button recorded as currently dragged is accepted; it is marked handled, cleared
 * from the drag state and passed to subscribers of the event.
 */
using System;
using UnityEngine;

[RequireComponent (typeof(BoxCollider))]
public class JumbledLetterArea : MonoBehaviour
{
	public Action<UILetterButton> m_letter_button_dropped_on_jumbled_area_event;
	
	void OnDrop(GameObject object_being_dropped)
	{
		UILetterButton letter_being_dragged = object_being_dropped.GetComponent<UILetterButton>();
		
		if(letter_being_dragged != null 
			&& letter_being_dragged.is_letter_on_button_permanently_solved() == false 
			&& letter_being_dragged == UILetterButton.WhichLetterButtonIsBeingDragged)
		{
			letter_being_dragged.drop_handled_by_something_else();
			UILetterButton.WhichLetterButtonIsBeingDragged = null;
			if(m_letter_button_dropped_on_jumbled_area_event != null)
			{
				m_letter_button_dropped_on_jumbled_area_event(letter_being_dragged);
			}
		}
	}
}
