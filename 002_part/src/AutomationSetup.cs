using System;
using UnityEngine;

/// <summary>
/// Settings screen of the automated-test scene: the save file to use, the theme, and whether and
/// how fast puzzles are solved automatically. Hands the text of the on-screen keyboard, once it is
/// done, to the listeners that opened it.
/// </summary>
public class AutomationSetup : MonoBehaviour
{
	public static TouchScreenKeyboard s_keyboard_input = null;

	public static event Action<string> keyboard_input_complete_event;

	public static AutomationSetup Instance { get; private set; }

	public static int SecondsToCompletePuzzle { get; set; }

	public static bool AutoCompletePuzzle { get; set; }

	public string AlternateFileName { get; set; }

	public void select_theme(ThemeItem item)
	{
		for (int i = 0; i < ThemeManager.get_theme_count(); ++i)
		{
			Theme theme = ThemeManager.get_theme(i);
			if (theme.Name == item.ThemeName)
			{
				ThemeManager.set_current_theme(theme);
				return;
			}
		}
	}

	private void Awake()
	{
		Instance = this;
	}

	private void Update()
	{
		if (s_keyboard_input != null && s_keyboard_input.done)
		{
			string text = s_keyboard_input.text;
			Action<string> listeners = keyboard_input_complete_event;
			s_keyboard_input = null;
			keyboard_input_complete_event = null;
			if (listeners != null)
			{
				listeners(text);
			}
		}
	}
}
