// Stand-in for the Unity engine's Object (UnityEngine), written for this project; not the vendor's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal string m_name;
		internal bool m_destroyed;

		public string name
		{
			get { return this is Component c ? c.gameObject.m_name : m_name; }
			set { if (this is Component c) c.gameObject.m_name = value; else m_name = value; }
		}

		public static bool operator ==(Object a, Object b)
		{
			bool a_null = (object)a == null || a.m_destroyed;
			bool b_null = (object)b == null || b.m_destroyed;
			return a_null || b_null ? a_null && b_null : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return o != null;
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && m_destroyed;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public static void Destroy(Object obj)
		{
			if (obj != null && !EngineDriver.s_pending_destroy.Contains(obj))
				EngineDriver.s_pending_destroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			EngineDriver.destroy_now(obj);
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.m_dont_destroy = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in EngineDriver.s_objects.ToArray())
			{
				if (!go.activeInHierarchy)
					continue;
				Component c = go.GetComponent(type);
				if (c != null)
					return c;
			}
			return null;
		}

		public static Object Instantiate(Object original)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject go)
				return clone_hierarchy(go, null);
			if (original is Component c)
			{
				Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
				clone_hierarchy(c.gameObject, map);
				return (Object)map[c];
			}
			// An Object that is neither a GameObject nor a Component gets a shallow
			// MemberwiseClone here, so reference fields stay shared with the original, whereas
			// Unity's Instantiate copies such an asset, for example a ScriptableObject, through
			// serialization.
			Object copy = (Object)original.MemberwiseClone();
			copy.m_name = original.m_name + "(Clone)";
			return copy;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		#region Instantiate

		static GameObject clone_hierarchy(GameObject original, Dictionary<object, object> map)
		{
			map = map ?? new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> created = new List<GameObject>();
			GameObject root = clone_object(original, null, map, created);
			root.m_name = original.m_name + "(Clone)";
			foreach (KeyValuePair<object, object> pair in map)
			{
				if (pair.Key is Component src && !(src is Transform))
					copy_fields(src, pair.Value, src.GetType(), map);
			}
			foreach (GameObject go in created)
			{
				if (go.activeInHierarchy)
					go.activate(false);
			}
			return root;
		}

		static GameObject clone_object(GameObject original, Transform parent, Dictionary<object, object> map, List<GameObject> created)
		{
			GameObject go = new GameObject(original.m_name);
			go.m_active_self = original.m_active_self;
			go.tag = original.tag;
			go.layer = original.layer;
			created.Add(go);
			map[original] = go;
			map[original.transform] = go.transform;
			Transform t = go.transform;
			t.m_parent = parent;
			if (parent != null)
				parent.m_children.Add(t);
			t.m_local_position = original.transform.m_local_position;
			t.m_local_rotation = original.transform.m_local_rotation;
			t.m_local_scale = original.transform.m_local_scale;
			foreach (Component c in original.m_components)
			{
				if (c is Transform)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				copy.m_game_object = go;
				go.m_components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in original.transform.m_children)
				clone_object(child.gameObject, t, map, created);
			return go;
		}

		static void copy_fields(object src, object dst, Type type, Dictionary<object, object> map)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				bool own_assembly = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (typeof(Delegate).IsAssignableFrom(f.FieldType))
						continue;
					if (own_assembly || serialized(f))
						f.SetValue(dst, copy_value(f.GetValue(src), map));
				}
			}
		}

		internal static void apply_serialized_defaults(object obj)
		{
			for (Type t = obj.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!serialized(f) || f.GetValue(obj) != null || typeof(Object).IsAssignableFrom(f.FieldType))
						continue;
					if (f.FieldType == typeof(string))
						f.SetValue(obj, "");
					else if (f.FieldType.IsArray)
						f.SetValue(obj, Array.CreateInstance(f.FieldType.GetElementType(), 0));
					else if (f.FieldType.IsClass && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
					{
						object value = Activator.CreateInstance(f.FieldType);
						if (!f.FieldType.IsGenericType)
							apply_serialized_defaults(value);
						f.SetValue(obj, value);
					}
				}
			}
		}

		static bool serialized(FieldInfo f)
		{
			bool marked = f.IsPublic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(SerializeField), false);
			return marked && serializable(f.FieldType);
		}

		/// <summary>
		/// Nested containers such as List&lt;List&lt;int&gt;&gt; or int[][] pass this check here,
		/// because each level is tested alone, whereas Unity's serializer skips nested lists and
		/// jagged arrays.
		/// </summary>
		static bool serializable(Type t)
		{
			if (t.IsArray)
				return t.GetArrayRank() == 1 && serializable(t.GetElementType());
			if (t.IsGenericType)
				return t.GetGenericTypeDefinition() == typeof(List<>) && serializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			return t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t)
				&& (t.IsDefined(typeof(SerializableAttribute), false) || t.IsValueType && t.Namespace == "UnityEngine");
		}

		static object copy_value(object value, Dictionary<object, object> map)
		{
			if (value == null)
				return null;
			if (value is Object)
				return map.TryGetValue(value, out object mapped) ? mapped : value;
			Type type = value.GetType();
			if (value is Array array && array.Rank == 1)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(copy_value(array.GetValue(i), map), i);
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					copy.Add(copy_value(item, map));
				return copy;
			}
			if (type.IsClass && type != typeof(string) && serializable(type)
				&& type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object copy = Activator.CreateInstance(type, true);
				copy_fields(value, copy, type, map);
				return copy;
			}
			return value;
		}

		#endregion
	}
}
