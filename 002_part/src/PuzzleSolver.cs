/*
 * Auto-solves each puzzle once enabled. The display-created event starts a coroutine that, for
 * each solution character, waits an equal share of the total time. It then simulates a tap on the
 * first matching letter button not already in the solution.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;

public class PuzzleSolver : MonoBehaviour
{
	private float m_time_to_complete = 0;
	
	private bool m_solution_running = false;
	
	public void enable_auto_puzzle_solving( float time_to_complete_puzzles = 0 )
	{
		m_time_to_complete = time_to_complete_puzzles;
		SolutionUIManager.s_puzzle_display_created_event += solve_current_puzzle;
	}
	
    public void solve_current_puzzle()
    {
        // Restarts by stopping the previous run first; a string-based StopCoroutine stops only
        // coroutines started under that same name.
        if (m_solution_running)
        {
            StopCoroutine("simulate_solution_touches");
        }
		
        StartCoroutine("simulate_solution_touches");
    }
	
	public IEnumerator simulate_solution_touches()
	{
		m_solution_running = true;
		
		List<UILetterButton> ui_letter_buttons  = SolutionUIManager.Instance.UILetterButtonPool;
		string solution = SolutionUIManager.Instance.SolutionNoSpaces;
		
		// With 10 seconds and a 5-letter solution, each tap comes 2 seconds after the last.
		float time_between_touches = m_time_to_complete / solution.Length;
		
		if ( ui_letter_buttons == null || string.IsNullOrEmpty( solution ) )
		{
			m_solution_running = false;
			yield break;
		}
		
		int current_solution_char_index = 0;
		while ( current_solution_char_index < solution.Length )
		{		
			yield return new WaitForSeconds(time_between_touches);
			
			foreach( UILetterButton button in ui_letter_buttons )
			{
				if ( button.CurrentState != UILetterButton.State.Solution
					&& button.CharacterOnButton == solution[ current_solution_char_index ] )
				{
                    UICamera ui_camera = UICamera.FindCameraForLayer( LayerMask.NameToLayer("Interface") );
					if ( ui_camera )
					{
						Vector3 letter_button_position = ui_camera.camera.WorldToScreenPoint( button.gameObject.transform.position );
						ui_camera.force_input( letter_button_position );
						// Stops after one tap, so repeated letters are taken one button at a time.
						break;
					}
				}
			}
			++current_solution_char_index;
		}	
		
		m_solution_running = false;
	}
}
