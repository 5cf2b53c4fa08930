using System;
using UnityEngine;

/// <summary>
/// Forwards the engine's per-frame Update to plain classes.
/// </summary>
public class UnityEventManager : MonoBehaviourSingleton<UnityEventManager>
{
	public event Action<float> on_unity_update_event;

	private void Update()
	{
		if (on_unity_update_event != null)
		{
			on_unity_update_event(Time.deltaTime);
		}
	}
}
