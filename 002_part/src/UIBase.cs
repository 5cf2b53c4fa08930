using UnityEngine;

/// <summary>
/// Base of the UI screens: show and dismiss turn the object, its particle systems and its
/// additional input on and off, and call the hooks around that.
/// </summary>
public abstract class UIBase : MonoBehaviour
{
	protected ParticleSystem[] m_particle_systems;

	protected virtual void Awake()
	{
	}

	public void show()
	{
		on_show_start();
		gameObject.SetActive(true);
		set_particle_systems_playing(true);
		on_show_complete();
		toggle_additional_input(true);
	}

	public void dismiss()
	{
		toggle_additional_input(false);
		set_particle_systems_playing(false);
		gameObject.SetActive(false);
		on_dismiss_complete();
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

	private void set_particle_systems_playing(bool playing)
	{
		if (m_particle_systems == null)
		{
			return;
		}

		for (int i = 0; i < m_particle_systems.Length; ++i)
		{
			if (playing)
			{
				m_particle_systems[i].Play();
			}
			else
			{
				m_particle_systems[i].Stop();
			}
		}
	}
}
