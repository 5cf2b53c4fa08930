// Stand-in for the Unity engine's GameObject (UnityEngine), written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver,
	}

	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal bool m_active_self = true;
		internal bool m_dont_destroy;
		internal bool m_asset;

		/// <summary>
		/// Any string can be stored as the tag here, whereas Unity's tag setter throws for a tag
		/// that is not defined in the project.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject(string name)
		{
			m_name = name;
			m_components.Add(new Transform { m_game_object = this });
			EngineDriver.s_objects.Add(this);
		}

		public Transform transform
		{
			get { return (Transform)m_components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_active_self; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform; t != null; t = t.m_parent)
				{
					if (!t.gameObject.m_active_self || t.gameObject.m_asset)
						return false;
				}
				return !m_destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (m_active_self == value)
				return;
			bool was = activeInHierarchy;
			m_active_self = value;
			if (was != activeInHierarchy)
			{
				if (value)
					activate(true);
				else
					deactivate();
			}
		}

		internal void activate(bool recursive)
		{
			foreach (Component c in m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed)
					mb.awake_and_enable();
			}
			if (!recursive)
				return;
			foreach (Transform child in transform.m_children.ToArray())
			{
				if (child.gameObject.m_active_self)
					child.gameObject.activate(true);
			}
		}

		internal void deactivate()
		{
			foreach (Component c in m_components.ToArray())
			{
				if (c is MonoBehaviour mb && mb.m_awoken)
				{
					if (mb.m_enabled)
						EngineDriver.send(mb, "OnDisable");
					mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in transform.m_children.ToArray())
			{
				if (child.gameObject.m_active_self)
					child.gameObject.deactivate();
			}
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(required.m_Type0) == null)
					AddComponent(required.m_Type0 == typeof(Collider) ? typeof(BoxCollider) : required.m_Type0);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Object.apply_serialized_defaults(c);
			c.m_game_object = this;
			m_components.Add(c);
			if (c is MonoBehaviour mb && activeInHierarchy)
				mb.awake_and_enable();
			return c;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
					return c;
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			collect(list, false, true);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			T[] all = GetComponentsInChildren<T>();
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			collect(list, true, includeInactive);
			return list.ToArray();
		}

		void collect<T>(List<T> list, bool recursive, bool include_inactive)
		{
			if (!include_inactive && !activeInHierarchy)
				return;
			foreach (Component c in m_components)
			{
				if (c is T t && !c.m_destroyed)
					list.Add(t);
			}
			if (!recursive)
				return;
			foreach (Transform child in transform.m_children)
				child.gameObject.collect(list, true, include_inactive);
		}

		/// <summary>
		/// Only the exact name of an active object is compared here, whereas Unity's Find also
		/// accepts a slash-separated path such as a parent name and a child name; this stub treats
		/// such a path as one literal name.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineDriver.s_objects)
			{
				if (go.m_name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!send(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		bool broadcast(string method_name, object value)
		{
			bool received = send(method_name, value);
			foreach (Transform child in transform.m_children.ToArray())
				received |= child.gameObject.broadcast(method_name, value);
			return received;
		}

		bool send(string method_name, object value)
		{
			if (!activeInHierarchy)
				return false;
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_destroyed)
				{
					MethodInfo m = EngineDriver.find_method(c.GetType(), method_name);
					if (m != null)
					{
						received = true;
						EngineDriver.call(mb, m, value);
					}
				}
			}
			return received;
		}
	}
}
