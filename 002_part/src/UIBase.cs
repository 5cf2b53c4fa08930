using UnityEngine;

/// <summary>
/// Base of the UI screens: the hooks around showing and dismissing, and the screen's particle systems.
/// </summary>
public abstract class UIBase : MonoBehaviour
{
	protected ParticleSystem[] m_particle_systems;

	protected virtual void Awake()
	{
	}

	protected virtual void on_show_start()
	{
	}

	protected virtual void on_show_complete()
	{
	}

	protected virtual void on_dismiss_complete()
	{
	}

	protected virtual void toggle_additional_input(bool available)
	{
	}
}
