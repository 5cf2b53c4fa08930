/*
 * Holds one theme's serialized name, price, platinum requirement, screenshot, background prefab
 * and colour palette, and works out its state from ThemeManager's current theme, a saved purchase
 * flag and the player's platinum record count. get_state checks these in priority order: current,
 * then purchased, then buyable, falling back to Locked, so it never returns ComingSoon. Querying
 * is_purchased can itself buy a free theme.
 */
using System.Collections.Generic;
using UnityEngine;

public class Theme : MonoBehaviour {
	public enum State {
		Buyable,
		Selectable,
		Locked,
		Current,
		ComingSoon
	}

	[SerializeField]
	private string m_name;
	[SerializeField]
	private int m_price;
	[SerializeField]
	private int m_platinum_requirement;
	[SerializeField]
	private Texture m_screen_shot;
	[SerializeField]
	private GameObject m_background_prefab;
	[SerializeField]
	private List<Color> m_colors;


	public int Index {
		get;
		set;
	}

	public List<Color> Colors {
		get {
			return m_colors;
		}
	}

	public string Name {
		get {
			return m_name;
		}
	}

	public int Price {
		get {
			return m_price;
		}
	}

	public int PlatinumRequirement {
		get {
			return m_platinum_requirement;
		}
	}

	public Texture ScreenShot {
		get {
			return m_screen_shot;
		}
	}

	/// <summary>
	/// Replaces all children of the parent with a fresh instance of the background prefab; nothing
	/// is done outside play mode or for a null parent.
	/// </summary>
	public void load_background(GameObject parent) {
		if (Application.isPlaying && parent != null) {
			foreach (Transform child_transform in parent.transform) {
				if (Application.isPlaying) {
					Destroy(child_transform.gameObject);
				} else {
					DestroyImmediate(child_transform.gameObject);
				}
			}
			if (m_background_prefab != null) {
				GameObject background = Instantiate(m_background_prefab) as GameObject;
				UnityHelper.add_child_to_parent(background, parent, true);

				AutomaticRotation ar = background.GetComponentInChildren<AutomaticRotation>();
				if (ar != null) {
                    // On the main background anchor, rotation follows the GameUIManager setting;
                    // every other anchor always rotates.
                    if (parent == GameUIManager.MainBackgroundAnchor) {
                        ar.Rotating = GameUIManager.ShouldBackgroundRotate;
					} else {
						ar.Rotating = true;
					}
				}
			}	
		}
	}

	public State get_state() {
		State state = State.Locked;
		if (this == ThemeManager.get_current_theme()) {
			state = State.Current;
		} else if (is_purchased()) {
			state = State.Selectable;
		} else if (is_buyable()) {
			state = State.Buyable;
		}
		return state;
	}

	public bool is_purchased() {
		// A theme that is buyable and costs 0 is bought as a side effect of this query, which can
		// raise ThemeManager's purchase event.
		if (is_buyable() && m_price == 0) {
			ThemeManager.buy_theme(this);
		}
		// The key matches the one ThemeManager.buy_theme writes, for example "THEME::2" for the
		// theme at index 2.
		return SaveSystem.get_bool("THEME::" + ThemeManager.get_theme_index(this), false);
	}

	public bool is_buyable() {
		// The comparison is inclusive, so a requirement of 5 is met with exactly 5 records.
		return PlayerResourceManager.Instance.get_display_platinum_records() >= m_platinum_requirement;
	}
}
