/*
 * Recolours the UILabel and/or UISprite on its own object with a colour chosen per theme index.
 * ThemeManager calls apply_theme when the theme changes, and OnEnable applies the current theme
 * whenever the object becomes active. Color.clear marks an unset slot. A widget with a non-clear
 * default colour fills its empty slots by mapping that default through ThemeManager's palette and
 * caching the result.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThemeWidget : MonoBehaviour {
	[SerializeField]
	private bool m_listens_to_updates = true;

	[SerializeField]
	private Color m_default_color = Color.clear;
	[SerializeField]
	private List<Color> m_theme_colors = new List<Color>();
	[SerializeField]
	private ThemeWidgetUpdater m_widget_updater;

	public bool m_revert_current;
	public bool m_revert_all;

	private UILabel m_label;
	private UISprite m_sprite;
	private int m_active_theme;
	private string game_object_path = string.Empty;

	public void apply_theme(int index, bool broadcast_change) {
		// Negative indices are ignored; indices beyond the stored colour list are padded below.
		if (index < 0) {
			return;
		}

		if (m_label == null && m_sprite == null) {
			m_label = gameObject.GetComponent<UILabel>();
			m_sprite = gameObject.GetComponent<UISprite>();
		}

		while (index >= m_theme_colors.Count) {
			m_theme_colors.Add(Color.clear);
		}
		// For example, if the default equals theme 0's colour 1, slot 3 caches theme 3's colour 1.
		if ((m_default_color != Color.clear)) {
			if (m_theme_colors[index] == Color.clear) {
				m_theme_colors[index] = ThemeManager.get_replacement_color(index, m_default_color);
			}
		}

		bool applied_theme = false;
		// A slot that is still clear leaves the current colours untouched.
		if (m_theme_colors[index] != Color.clear) {
			if (m_label != null) {
				if (!m_label.color.Equals(m_theme_colors[index])) {
					m_label.color = m_theme_colors[index];
					 applied_theme = true;
				}
			}
			if (m_sprite != null) {
				if (!m_sprite.color.Equals(m_theme_colors[index])) {
					m_sprite.color = m_theme_colors[index];
					applied_theme = true;
				}
			}
		}
		m_active_theme = index;
	}

	/// <summary>
	/// Clearing the cached slot makes apply_theme recompute it from the default colour; a widget
	/// without a default keeps its current colours.
	/// </summary>
	public void revert_theme(int index) {
		while (index >= m_theme_colors.Count) {
			m_theme_colors.Add(Color.clear);
		}
		m_theme_colors[index] = Color.clear;
		apply_theme(index, true);
	}
	
	/// <summary>
	/// Builds a readable hierarchy path such as "Root &gt; Panel &gt; Label".
	/// </summary>
	private void Awake() {
		game_object_path = gameObject.name;
		Transform walk_transform = transform.parent;
		while (walk_transform != null) {
			game_object_path = walk_transform.gameObject.name + " > " + game_object_path;
			walk_transform = walk_transform.parent;
		}
	}

	private void OnEnable() {
		// Nothing is applied while PuzzleMain reports the game is building.
		if (PuzzleMain.IsGameBuilding)
			return;
		
		int theme_index = ThemeManager.get_current_theme().Index;
		m_label = gameObject.GetComponent<UILabel>();
		m_sprite = gameObject.GetComponent<UISprite>();
		apply_theme(theme_index, false);
	}
}
