// Stand-in for the NGUI UI toolkit's UIRoot and UIAnchor, written for this project; not the vendor's code.
using System;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight = 720;
}

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center,
	}

	public Side side = Side.Center;

	public event Action on_anchor_initialized_event;

	public bool IsAnchorInitialized { get; private set; }

	private void Update()
	{
		if (!IsAnchorInitialized)
		{
			IsAnchorInitialized = true;
			if (on_anchor_initialized_event != null)
			{
				on_anchor_initialized_event();
			}
		}
	}
}
