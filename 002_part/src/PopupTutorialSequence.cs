/*
 * Tutorial that walks the player through placing letters one at a time. For each step,
 * m_fx_sequence_indices names the letter button that must go into the socket with that step's
 * index. Only that button's collider is enabled, and the effects are parented to it. When the
 * expected button lands in the right socket the step advances. After the last step the popup
 * dismisses, restores the effect parents, disables all buttons and re-enables all sockets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PopupTutorialSequence : PopupTutorial
{
	[SerializeField]
	private GameObject m_blocking_collider = null;

	[SerializeField]
	private int[] m_fx_sequence_indices = null;

	private List<UILetterButton> m_ui_letter_buttons = null;
	private List<UILetterSocket> m_ui_letter_sockets = null;
	private int CurrentButtonIndex { get { return m_fx_sequence_indices[Mathf.Clamp(m_current_index, 0, m_fx_sequence_indices.Length)]; } }
	private int m_current_index = 0;
    private Transform[] m_original_fx_parents;

    public override void init()
    {
        if( SolutionUIManager.Instance != null )
        {
            m_ui_letter_buttons = SolutionUIManager.Instance.UILetterButtonPool;
            m_ui_letter_sockets = SolutionUIManager.Instance.UILetterSocketPool;
        }
        
        // Parents are recorded before base.init runs so that on_dismiss_start can move each effect
        // back.
        m_original_fx_parents = new Transform[m_tutorial_fxs.Length];

        for(int i = 0; i < m_tutorial_fxs.Length; ++i )
        {
            if( m_tutorial_fxs[i] )
            {
                m_original_fx_parents[i] = m_tutorial_fxs[i].transform.parent;
            }
        }
        base.init();
    }

	protected override void on_show_end ()
	{
		ignore_turn_off = true;

		base.on_show_end();

		StartCoroutine(wait_a_few_frames_to_remove_stray_letters());
	}

	protected override void on_dismiss_start ()
	{
		base.on_dismiss_start();

        for(int i = 0; i < m_tutorial_fxs.Length; ++i)
        {
            if(m_tutorial_fxs[i])
            {
                m_tutorial_fxs[i].transform.parent = m_original_fx_parents[i];
            }
        }

		SolutionUIManager.s_button_set_into_socket_event -= button_set_into_socket_callback;

		for(int i = 0; i < m_ui_letter_buttons.Count; ++i)
		{
			m_ui_letter_buttons[i].GetComponent<Collider>().enabled = false;
		}

		for(int i = 0; i < m_ui_letter_sockets.Count; ++i)
		{
			m_ui_letter_sockets[i].GetComponent<Collider>().enabled = true;
		}
	}

	private IEnumerator wait_a_few_frames_to_remove_stray_letters()
	{
		// Waits five end-of-frames before clearing the solution letters, then subscribes to socket
		// placements and starts at step 0.
		for(int i = 0; i < 5; ++i)
		{
			yield return new WaitForEndOfFrame();
		}

		if( SolutionUIManager.Instance != null )
        {
		    SolutionUIManager.Instance.clear_solution_letters();
        }

		SolutionUIManager.s_button_set_into_socket_event += button_set_into_socket_callback;
		
		m_current_index = 0;

		change_to_button(CurrentButtonIndex);
	}

	private void change_to_button(int index)
	{
        for(int i = 0; i < m_tutorial_fxs.Length; ++i)
        {
            if(m_tutorial_fxs[i])
            {
                m_tutorial_fxs[i].transform.parent = m_ui_letter_buttons[index].transform;
                m_tutorial_fxs[i].transform.localPosition = MathHelper.comp_mult(Vector3.forward, m_tutorial_fxs[i].transform.localPosition);
            }
        }

		for(int i = 0; i < m_ui_letter_buttons.Count; ++i)
		{
			// Only the button for the current step can be picked up.
			m_ui_letter_buttons[i].GetComponent<Collider>().enabled = (i == index);
		}
	}

	private void show_next_fx()
	{
		if(MathHelper.within(m_current_index, 0, m_ui_letter_sockets.Count))
		{
			m_ui_letter_sockets[m_current_index].GetComponent<Collider>().enabled = false;
		}

		// Dismisses once every entry in m_fx_sequence_indices has been placed, before
		// CurrentButtonIndex would read past the array.
		if(++m_current_index >= m_fx_sequence_indices.Length)
		{
			dismiss();
		}
		else
		{
			change_to_button(CurrentButtonIndex);
		}
	}

	private void button_set_into_socket_callback(UILetterButton button, int socket_index)
	{
		// Both must match. For example, with indices {2, 0}, step 0 needs button 2 dropped into
		// socket 0; any other placement is ignored.
		if(socket_index == m_current_index && button == m_ui_letter_buttons[CurrentButtonIndex])
		{
            log_tracking_event();

			// Hides the popup's children and raises the blocking collider, if there is one, before
			// moving to the next step.
			NGUITools.SetActiveChildren(gameObject, false);
			
			if(m_blocking_collider != null)
			{
				m_blocking_collider.SetActive(true);
			}

			show_next_fx();
		}
	}
}
