/*
 * Reflection helpers that stand in for scene and prefab data: set and get write or read a named
 * field, and make creates a named GameObject, parented when a parent is given, and returns a new
 * component of the asked type on it.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
	/// <summary>
	/// What the scene and prefab data would set: serialized fields of a component (read also static fields of a type), and objects with components.
	/// </summary>
	public static class TestScene
	{
		public static void set(object target, string field, object value)
		{
			// Walks from the runtime type up through its base types with DeclaredOnly, so private
			// fields declared on a base class are found; the most derived type declaring the name
			// wins.
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					f.SetValue(target, value);
					return;
				}
			}
			throw new ArgumentException(target.GetType().Name + " has no field " + field);
		}

		public static T get<T>(object target, string field)
		{
			// Passing a Type instead of an instance reads that type's static fields, so null is
			// given as the target in that case.
			for (Type t = target as Type ?? target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
				if (f != null)
				{
					return (T)f.GetValue(target is Type ? null : target);
				}
			}
			throw new ArgumentException(target.GetType().Name + " has no field " + field);
		}

		public static T make<T>(string name, GameObject parent = null) where T : Component
		{
			GameObject go = new GameObject(name);
			if (parent != null)
			{
				go.transform.parent = parent.transform;
			}
			return go.AddComponent<T>();
		}
	}
}
