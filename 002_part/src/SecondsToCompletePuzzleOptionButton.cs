using UnityEngine;

public class SecondsToCompletePuzzleOptionButton : MonoBehaviour
{
    [SerializeField]
    bool m_keyboard_input = false;

    [SerializeField]
    int m_increment = 1;

    const int MAX_TIME = 99;

    void OnClick()
    {
        if (m_keyboard_input && AutomationSetup.s_keyboard_input == null)
        {
            AutomationSetup.keyboard_input_complete_event += keyboard_input_listener;
#if UNITY_EDITOR || UNITY_ANDROID || UNITY_IOS || UNITY_WP8 || UNITY_WINRT
            AutomationSetup.s_keyboard_input = TouchScreenKeyboard.Open(AutomationSetup.SecondsToCompletePuzzle.ToString(), TouchScreenKeyboardType.PhonePad);
#endif
        }
        else if (m_increment != 0)
        {
            AutomationSetup.SecondsToCompletePuzzle += m_increment;

            if (AutomationSetup.SecondsToCompletePuzzle >= MAX_TIME)
            {
                AutomationSetup.SecondsToCompletePuzzle = MAX_TIME;
            }
            else if (AutomationSetup.SecondsToCompletePuzzle < 0)
            {
                AutomationSetup.SecondsToCompletePuzzle = 0;
            }

            AutomationSetup.AutoCompletePuzzle = AutomationSetup.SecondsToCompletePuzzle > 0;
        }
    }

    void keyboard_input_listener(string input)
    {
        int new_time = 0;
        if (int.TryParse(input, out new_time))
        {
            if (new_time >= MAX_TIME)
            {
                AutomationSetup.SecondsToCompletePuzzle = MAX_TIME;
            }
            else if (new_time >= 0)
            {
                AutomationSetup.SecondsToCompletePuzzle = new_time;
            }

            AutomationSetup.AutoCompletePuzzle = AutomationSetup.SecondsToCompletePuzzle > 0;
        }
    }
}
