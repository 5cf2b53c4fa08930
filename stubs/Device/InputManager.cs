// Stand-in for the touch input plugin's InputManager and TouchResult, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>This machine has no touch screen, so no touch result is ever reported.</summary>
public class InputManager : MonoBehaviour
{
	private const int IGNORE_RAYCAST_LAYER_MASK = 1 << 2;

	private static InputManager s_instance = null;

	public static event Action<List<TouchResult>> OnTouchResultEvent;

	public static InputManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject manager_object = new GameObject("InputManager");
				DontDestroyOnLoad(manager_object);
				s_instance = manager_object.AddComponent<InputManager>();
			}

			return s_instance;
		}
	}

	public int IgnoredLayerMask { get; } = IGNORE_RAYCAST_LAYER_MASK;
}

public class TouchResult
{
}
