/*
 * Rescales the NGUI `UIRoot` `manualHeight` from the camera's pixel size: base height ×
 * (pixelHeight / pixelWidth) / base aspect ratio. 3:4 screens use a separate base height. This
 * runs in `Start` and `OnEnable`, also in edit mode.
 */
using UnityEngine;

[RequireComponent(typeof(UIRoot))]
[ExecuteInEditMode]
public class NGUIHorizontalAspectRatioFixer : MonoBehaviour {
	[SerializeField] private Camera m_camera;

	private UIRoot m_ui_root;

	[SerializeField] private int m_base_height = 1024;

	[SerializeField] private float m_base_aspect_ratio = 16f / 9f;

	[SerializeField] private int m_3_4_base_height = 1130;

	private int m_base_height_to_use = 1024;

	private void Awake() {
		m_ui_root = GetComponent<UIRoot>();

		if (m_camera == null) {
			Debug.LogError("m_camera is null.", this);

			return;
		}

		if (Mathf.Approximately(m_base_aspect_ratio, 0f)) {
			Debug.LogError("m_base_aspect_ratio cannot be 0.", this);

			return;
		}
	}

	private void update_aspect_ratio() {
		if (m_camera == null)
			return;

		if (Mathf.Approximately(m_base_aspect_ratio, 0f))
			return;

		if (AspectRatios.GetAspectRatio() == MPTKAspectRatio.ASPECT_3_4)
			m_base_height_to_use = m_3_4_base_height;
		else
			m_base_height_to_use = m_base_height;

		// Example: a 1080×2340 camera gives 2.1667 / 1.7778 = 1.21875, so `manualHeight` =
		// round(1024 × 1.21875) = 1248. A 1080×1920 camera gives a scale of 1, so 1024.
		float the_ratio = (float)m_camera.pixelHeight / m_camera.pixelWidth;
		float the_scale = the_ratio / m_base_aspect_ratio;

		m_ui_root.manualHeight = Mathf.RoundToInt(m_base_height_to_use * the_scale);
	}

	private void Start() {
		update_aspect_ratio();
	}

	private void OnEnable() {
		update_aspect_ratio();
	}
}
