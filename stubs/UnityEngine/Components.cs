// Stand-in for the Unity engine's built-in components and Physics (UnityEngine), written for this project; not the vendor's code.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		public Vector3 center;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	public sealed class Camera : Behaviour
	{
		public int pixelWidth
		{
			get { return Screen.width; }
		}

		public int pixelHeight
		{
			get { return Screen.height; }
		}

		/// <summary>
		/// Unlike Unity, there is no projection and the camera's rotation is ignored. The ray
		/// starts at the screen x and y at the camera's depth and always points along +z.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(new Vector3(position.x, position.y, transform.position.z), Vector3.forward);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return new Vector3(position.x, position.y, position.z - transform.position.z);
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public AudioClip LastPlayedClip;

		public void Play()
		{
			LastPlayedClip = clip;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
		{
			LastPlayedClip = clip;
		}
	}

	public sealed class ParticleSystem : Component
	{
		public struct EmissionModule
		{
			internal ParticleSystem m_system;

			public bool enabled
			{
				get { return m_system.m_emission_enabled; }
				set { m_system.m_emission_enabled = value; }
			}
		}

		internal bool m_emission_enabled = true;
		float m_alive_until;

		/// <summary>
		/// Fixed at five seconds, whereas Unity reads the duration from the system's settings.
		/// </summary>
		public float duration
		{
			get { return 5f; }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule { m_system = this }; }
		}

		public void Play(bool withChildren = true)
		{
			m_alive_until = Time.time + duration;
		}

		public void Stop()
		{
		}

		public void Clear()
		{
			m_alive_until = 0f;
		}

		public void Emit(int count)
		{
			m_alive_until = Math.Max(m_alive_until, Time.time + duration);
		}

		public bool IsAlive(bool withChildren = true)
		{
			return Time.time < m_alive_until;
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }

		public Transform transform
		{
			get { return collider == null ? null : collider.transform; }
		}
	}

	public class Physics
	{
		/// <summary>
		/// Only enabled BoxColliders are tested, and their rotation is ignored, so each box is
		/// treated as axis-aligned. Unity tests every collider type against its true shape.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			float best = maxDistance;
			foreach (GameObject go in EngineDriver.s_objects)
			{
				BoxCollider box = go.activeInHierarchy && (layerMask & 1 << go.layer) != 0 ? go.GetComponent<BoxCollider>() : null;
				if (box == null || !box.enabled)
					continue;
				Vector3 center = go.transform.TransformPoint(box.center);
				Vector3 half = Vector3.Scale(box.size, go.transform.lossyScale) * 0.5f;
				float near = 0f;
				float far = best;
				if (slab(ray.origin.x, ray.direction.x, center.x, half.x, ref near, ref far)
					&& slab(ray.origin.y, ray.direction.y, center.y, half.y, ref near, ref far)
					&& slab(ray.origin.z, ray.direction.z, center.z, half.z, ref near, ref far))
				{
					best = near;
					hitInfo = new RaycastHit { collider = box, point = ray.GetPoint(near), distance = near };
				}
			}
			return hitInfo.collider != null;
		}

		static bool slab(float origin, float direction, float center, float half, ref float near, ref float far)
		{
			float lo = center - Math.Abs(half);
			float hi = center + Math.Abs(half);
			if (Math.Abs(direction) < 1E-07f)
				return origin >= lo && origin <= hi;
			float t1 = (lo - origin) / direction;
			float t2 = (hi - origin) / direction;
			near = Math.Max(near, Math.Min(t1, t2));
			far = Math.Min(far, Math.Max(t1, t2));
			return near <= far;
		}
	}
}
