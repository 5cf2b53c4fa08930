/*
 * Each time its GameObject becomes enabled, turns four configured lists of objects on or off and
 * skips null entries.
 */
using UnityEngine;

public class TurnOnObjectsWhenActivated : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_game_objects_to_turn_on;

    [SerializeField]
    private GameObject[] m_game_objects_to_turn_on_recursively;

    [SerializeField]
    private GameObject[] m_game_objects_to_turn_off;

    [SerializeField]
    private GameObject[] m_game_objects_to_turn_off_recursively;

    public void OnEnable()
    {
        apply();
    }

    /// <summary>
    /// The lists run in a fixed order (turn on, turn on recursively, turn off, turn off
    /// recursively), so an object listed for both on and off ends up off.
    /// </summary>
    private void apply()
    {
        for (int i = 0; i < m_game_objects_to_turn_on.Length; ++i)
        {
            if (m_game_objects_to_turn_on[i] != null)
            {
                m_game_objects_to_turn_on[i].SetActive(true);
            }
        }

        for (int i = 0; i < m_game_objects_to_turn_on_recursively.Length; ++i)
        {
            if (m_game_objects_to_turn_on_recursively[i] != null)
            {
                // Passes the "Keep Off" tag, the same tag the puzzle rows pass when hiding slots.
                UnityHelper.set_active_ignoring_tag(m_game_objects_to_turn_on_recursively[i], "Keep Off");
            }
        }

        for (int i = 0; i < m_game_objects_to_turn_off.Length; ++i)
        {
            if (m_game_objects_to_turn_off[i] != null)
            {
                m_game_objects_to_turn_off[i].SetActive(false);
            }
        }

        for (int i = 0; i < m_game_objects_to_turn_off_recursively.Length; ++i)
        {
            if (m_game_objects_to_turn_off_recursively[i] != null)
            {
                // NGUITools.SetActive applies the state to the whole child hierarchy, unlike the
                // plain SetActive above.
                NGUITools.SetActive(m_game_objects_to_turn_off_recursively[i], false);
            }
        }
    }
}
