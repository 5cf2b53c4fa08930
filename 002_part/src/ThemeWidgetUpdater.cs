/*
 * Holds only a serialized style string, and also runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ThemeWidgetUpdater : MonoBehaviour {
	[SerializeField]
	private string m_style = string.Empty;
}
