// Stand-in for the Unity engine's Component, Behaviour and Transform (UnityEngine), written for this project; not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_game_object;
		internal bool m_awoken;
		internal bool m_started;

		public GameObject gameObject
		{
			get { return m_game_object; }
		}

		public Transform transform
		{
			get { return m_game_object.transform; }
		}

		public string tag
		{
			get { return m_game_object.tag; }
			set { m_game_object.tag = value; }
		}

		public Component GetComponent(Type type)
		{
			return m_game_object.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return m_game_object.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return m_game_object.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return m_game_object.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_game_object.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_game_object.GetComponentsInChildren<T>(includeInactive);
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_game_object.SendMessage(methodName, value, options);
		}

		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			m_game_object.BroadcastMessage(methodName, parameter, options);
		}
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value)
					return;
				m_enabled = value;
				if (this is MonoBehaviour mb && m_awoken && m_game_object.activeInHierarchy)
				{
					if (value)
						EngineDriver.send(mb, "OnEnable");
					else
						EngineDriver.send(mb, "OnDisable");
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_enabled && m_game_object.activeInHierarchy; }
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal List<Transform> m_children = new List<Transform>();
		internal Vector3 m_local_position;
		internal Quaternion m_local_rotation = Quaternion.identity;
		internal Vector3 m_local_scale = Vector3.one;

		public Transform parent
		{
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p, bool worldPositionStays = true)
		{
			if ((object)m_parent == p)
				return;
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was = m_game_object.activeInHierarchy;
			m_parent?.m_children.Remove(this);
			m_parent = p;
			p?.m_children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				m_local_scale = new Vector3(div(scale.x, ps.x), div(scale.y, ps.y), div(scale.z, ps.z));
			}
			bool now = m_game_object.activeInHierarchy;
			if (was && !now)
				m_game_object.deactivate();
			else if (!was && now)
				m_game_object.activate(true);
		}

		static float div(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		public Transform root
		{
			get { return m_parent == null ? this : m_parent.root; }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return m_children.ToArray().GetEnumerator();
		}

		public Vector3 localPosition
		{
			get { return m_local_position; }
			set { m_local_position = value; }
		}

		public Quaternion localRotation
		{
			get { return m_local_rotation; }
			set { m_local_rotation = value; }
		}

		public Vector3 localScale
		{
			get { return m_local_scale; }
			set { m_local_scale = value; }
		}

		/// <summary>
		/// Multiplies local scales axis by axis and ignores rotation, whereas Unity's value
		/// accounts for rotated parents.
		/// </summary>
		public Vector3 lossyScale
		{
			get { return m_parent == null ? m_local_scale : Vector3.Scale(m_parent.lossyScale, m_local_scale); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? m_local_rotation : m_parent.rotation * m_local_rotation; }
			set { m_local_rotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}

		public Vector3 position
		{
			get { return m_parent == null ? m_local_position : m_parent.TransformPoint(m_local_position); }
			set { m_local_position = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		/// <summary>
		/// This scales by lossyScale, then rotates once. Unity applies each ancestor's scale and
		/// rotation in turn, so the results differ when a rotated child sits under a parent with
		/// non-uniform scale.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p)
		{
			return position + rotation * Vector3.Scale(lossyScale, p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(div(local.x, s.x), div(local.y, s.y), div(local.z, s.z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public void Translate(float x, float y, float z)
		{
			position += TransformDirection(new Vector3(x, y, z));
		}

		public void Rotate(Vector3 eulers)
		{
			m_local_rotation = m_local_rotation * Quaternion.Euler(eulers);
		}
	}
}
