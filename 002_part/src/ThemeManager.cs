/*
 * Exposes static theme operations backed by one ThemeManager component, which is fetched from
 * GameUIManager's object and initialised by validate_instance on the first call. It keeps the
 * theme list, the current theme and the registered background anchors. Changing the current theme
 * reloads the background on each anchor, recolours the active ThemeWidget children, refreshes the
 * theme screen and saves the index. Ownership is stored as one boolean per theme index under
 * "THEME::<index>", alongside the current index, a bit array of announced themes and an all-themes
 * purchase flag. When a platinum completion popup is dismissed, at most one "theme unlocked"
 * message is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ThemeManager : MonoBehaviour {
	public const string SAVE_THEME_PREFIX = "THEME::";
	public const string SAVE_CURRENT_SUFFIX = "Current";
	public const string SAVE_MESSAGE_SHOWN_SUFFIX = "Shown";

	public static event Action<Theme> s_theme_purchased_event;

	private static ThemeManager s_instance = null;
	
	[SerializeField]
	private List<Theme> m_themes = new List<Theme>();

	private Theme m_current_theme;
	private List<GameObject> m_background_anchors = new List<GameObject>();
	/// <summary>
	/// Static and loaded in init(); buy_all_themes sets it, and it suppresses the unlock messages.
	/// </summary>
	private static bool m_iap_purchased;
	private BitArray m_theme_message_shown;

	/// <summary>
	/// Returns true when some theme is not owned yet but meets its platinum requirement. Note that
	/// is_purchased() may buy free themes while this loop runs.
	/// </summary>
	public static bool is_theme_available() {
		if (get_theme_count() > 0) {
			for (int i = 0;i < s_instance.m_themes.Count;++i) {
				if (!s_instance.m_themes[i].is_purchased()) {
					if (s_instance.m_themes[i].is_buyable()) {
						return true;
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// With no themes, this returns true.
	/// </summary>
	public static bool are_all_themes_purchased() {
		if (get_theme_count() > 0) {
			for (int i = 0;i < s_instance.m_themes.Count;++i) {
				if (!s_instance.m_themes[i].is_purchased()) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// An index at or past the count gives false.
	/// </summary>
	public static bool theme_exists(int index) {
		validate_instance();
		return index < s_instance.Themes.Count && s_instance.Themes[index] != null;
	}

	public static int get_theme_count() {
		validate_instance();
		return s_instance.Themes.Count;
	}

	public static Theme get_current_theme() {
		validate_instance();
		// If no theme has been set yet, this falls back to index 0.
		if (s_instance.CurrentTheme == null) {
			set_current_theme_index(0);
		}
		return s_instance.CurrentTheme;
	}

	public static Theme get_theme(int index) {
		validate_instance();
		if (index >= 0 && index < s_instance.Themes.Count) {
			return s_instance.Themes[index];
		}
		return null;
	}

	/// <summary>
	/// Returns -1 for a theme that is not in the list.
	/// </summary>
	public static int get_theme_index(Theme theme) {
		validate_instance();
		return s_instance.Themes.IndexOf(theme);
	}

	public static void set_current_theme(Theme theme) {
		validate_instance();
		// A theme missing from the list gives index -1 and takes the error path below.
		set_current_theme_index(s_instance.Themes.IndexOf(theme));
	}

	public static void set_current_theme_index(int index) {
		validate_instance();
		if (MathHelper.within(index, 0, s_instance.Themes.Count)) {
			s_instance.CurrentTheme = s_instance.Themes[index];
		} else {
			Debug.LogError("ThemeManager::set_current_theme_index - index = " + index + " is invalid.");
			// On an invalid index, CurrentTheme is left unchanged, but the widgets get theme 0 and
			// 0 is saved as the current index.
			index = 0;
		}
		// Without includeInactive, only active widgets are recoloured; inactive ones catch up in
		// their own OnEnable.
		ThemeWidget[] theme_widgets = s_instance.gameObject.GetComponentsInChildren<ThemeWidget>();
		for (int i = 0;i < theme_widgets.Length;++i) {
			theme_widgets[i].apply_theme(index, false);
		}
		GameUIManager.Instance.refresh_theme_screen();
		SaveSystem.set_int(ThemeManager.SAVE_THEME_PREFIX + SAVE_CURRENT_SUFFIX, index);
	}

	/// <summary>
	/// Maps a colour by its position in theme 0's palette. If source exactly equals theme 0's
	/// colour 2, theme[index]'s colour 2 is returned; with no match, source comes back unchanged.
	/// </summary>
	public static Color get_replacement_color(int index, Color source) {
		validate_instance();
		List<Color> default_colors = s_instance.Themes[0].Colors;
		for (int i = 0;i < default_colors.Count;++i) {
			if (default_colors[i].Equals(source)) {
				return s_instance.Themes[index].Colors[i];
			}
		}
		return source;
	}

	public static void revert_current_theme() {
		validate_instance();
		int current_theme_index = ThemeManager.get_current_theme().Index;
		// Unlike set_current_theme_index, this includes inactive widgets.
		ThemeWidget[] theme_widgets = s_instance.gameObject.GetComponentsInChildren<ThemeWidget>(true);
		for (int i = 0;i < theme_widgets.Length;++i) {
			theme_widgets[i].revert_theme(current_theme_index);
		}
	}

	public static void buy_theme(Theme theme) {
		if (theme != null) {
			int theme_index = ThemeManager.get_theme_index(theme);
			if (theme_index != -1) {
				// Only the first purchase writes the flag and raises the event. Repeats, null
				// themes and themes not in the list do nothing.
				if (SaveSystem.get_bool(SAVE_THEME_PREFIX + theme_index, false) == false) {
					SaveSystem.set_bool(SAVE_THEME_PREFIX + theme_index, true);
					if (s_theme_purchased_event != null) {
						s_theme_purchased_event(theme);
					}
				}
			}
		}
	}

	public static void register_background_anchor(GameObject anchor) {
		validate_instance();
		// A duplicate registration is ignored; a new anchor gets the current theme's background
		// right away.
		if (!s_instance.m_background_anchors.Contains(anchor)) {
			s_instance.m_background_anchors.Add(anchor);
			s_instance.m_current_theme.load_background(anchor);
		}
	}

	/// <summary>
	/// s_instance is assigned before init() runs, so static calls made inside init (buy_theme,
	/// set_current_theme_index) find it set instead of re-entering initialisation.
	/// </summary>
	private static void validate_instance() {
		if (s_instance == null) {
			s_instance = GameUIManager.Instance.gameObject.GetComponent<ThemeManager>();
			s_instance.init();
		}
	}

	private void init() {
        if (Application.isPlaying) {
			// An out-of-range starting theme from the AB variable becomes 0, and a saved current
			// index takes priority over it.
			int starting_theme_index = ABVariables.STARTING_THEME.Value;
			if (!MathHelper.within(starting_theme_index, 0, m_themes.Count)) {
				starting_theme_index = 0;
			}
			int current_theme_index = SaveSystem.get_int(ThemeManager.SAVE_THEME_PREFIX + ThemeManager.SAVE_CURRENT_SUFFIX, starting_theme_index);
			// The current theme is always marked as owned before it is applied.
			if (current_theme_index < m_themes.Count) {
				buy_theme(m_themes[current_theme_index]);
				set_current_theme_index(current_theme_index);
			}
			m_theme_message_shown = SaveSystem.get_bit_array(ThemeManager.SAVE_THEME_PREFIX + ThemeManager.SAVE_MESSAGE_SHOWN_SUFFIX, m_themes.Count, false);
			m_iap_purchased = SaveSystem.get_bool(ThemeManager.SAVE_THEME_PREFIX + "iap_purchased", false);

            // Unlock messages are only listened for when the themes system variable is non-zero.
            if (ABVariables.THEMES_SYSTEM_ENABLED.Value != 0)
            {
                PopupUIManager.s_popup_dismiss_event += popup_dismissed_listener;
            }
        }
		// Index is assigned in edit mode too, so ThemeWidget and revert_current_theme can read it.
		for (int i = 0;i < m_themes.Count;++i) {
			m_themes[i].Index = i;
		}
	}
	
	/// <summary>
	/// Acts only when a platinum completion popup is dismissed and all themes were not bought as a
	/// bundle. It walks the themes in order and announces the first one that has not been announced
	/// and is buyable. An already owned theme is announced only when the tutorial popup call
	/// returns true. The break limits this to one message per dismissal, and the shown bits are
	/// saved each time.
	/// </summary>
	private void popup_dismissed_listener(PopupBase popup) {
		if (popup.popup_type == PopupBase.PopupType.PlatinumStartOrFinish) {
			if (m_iap_purchased) {
				return;
			}
			PopupPlatinumComplete popup_platinum_complete = popup as PopupPlatinumComplete;
			if (popup_platinum_complete == null || !popup_platinum_complete.ShowingCompletionPopup) {
				return;
			}
			for (int i = 0;i < m_themes.Count;++i) {
				if (m_theme_message_shown[i] == false) {
					if (m_themes[i].is_buyable()) {
						// Prevents the theme-available message from popping up again after the user has already bought that theme
						if (!m_themes[i].is_purchased() || PopupUIManager.Instance.show_tutorial_popup(TutorialManager.TutorialTipCategories.PurchaseTheme)) {
							GameUIManager.Instance.show_theme_message(string.Format("{0} Theme Unlocked", m_themes[i].Name), m_themes[i], true);
							m_theme_message_shown[i] = true;
							SaveSystem.set_bit_array(ThemeManager.SAVE_THEME_PREFIX + ThemeManager.SAVE_MESSAGE_SHOWN_SUFFIX, m_theme_message_shown);
							break;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Setting this reloads the new theme's background on every registered anchor.
	/// </summary>
	private Theme CurrentTheme {
		get {
			return m_current_theme;
		}
		set {
			m_current_theme = value;
		    for (int i = 0; i < m_background_anchors.Count; ++i) {
		        m_current_theme.load_background(m_background_anchors[i]);
		    }
		}
	}

	private List<Theme> Themes {
		get {
			return m_themes;
		}
	}

	/// <summary>
	/// True when every theme is owned individually or the bundle was bought.
	/// </summary>
	public static bool is_buy_themes_purchased() {
		return are_all_themes_purchased() || m_iap_purchased;
	}

	/// <summary>
	/// buy_theme raises the purchase event only for themes not already owned; the bundle flag is
	/// then set and saved.
	/// </summary>
	public static void buy_all_themes() {
		for (int i = 0;i < get_theme_count();++i) {
			buy_theme(get_theme(i));
		}
		m_iap_purchased = true;
		SaveSystem.set_bool(ThemeManager.SAVE_THEME_PREFIX + "iap_purchased", m_iap_purchased);
	}
}
