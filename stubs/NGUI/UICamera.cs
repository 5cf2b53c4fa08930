// Stand-in for the NGUI UI toolkit's UICamera (with this project's force_input), written for this project; not the vendor's code.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	public class MouseOrTouch
	{
		public Vector2 pos;

		public ClickNotification clickNotification = ClickNotification.Always;
	}

	private static readonly List<UICamera> s_cameras = new List<UICamera>();

	public static Camera currentCamera;

	public static MouseOrTouch currentTouch;

	public static RaycastHit lastHit;

	public Camera camera
	{
		get { return GetComponent<Camera>(); }
	}

	public static UICamera FindCameraForLayer(int layer)
	{
		foreach (UICamera cam in s_cameras)
		{
			// Matches the object's layer; NGUI instead returns the first UICamera whose Camera
			// culling mask includes the layer.
			if (cam != null && cam.gameObject.layer == layer)
			{
				return cam;
			}
		}
		return null;
	}

	public void force_input(Vector3 screen_pos)
	{
		RaycastHit hit;
		if (!Physics.Raycast(camera.ScreenPointToRay(screen_pos), out hit, float.MaxValue, 1 << gameObject.layer))
		{
			return;
		}
		GameObject target = hit.collider.gameObject;
		currentCamera = camera;
		currentTouch = new MouseOrTouch();
		currentTouch.pos = screen_pos;
		lastHit = hit;
		target.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		target.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
		if (currentTouch.clickNotification != ClickNotification.None)
		{
			target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
		currentTouch = null;
	}

	private void OnEnable()
	{
		s_cameras.Add(this);
	}

	private void OnDisable()
	{
		s_cameras.Remove(this);
	}
}
