using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class UnityHelper
{
	/// <summary>
	/// Returns the component of type T already in the scene, or instantiates the prefab (a new
	/// GameObject with T added when the prefab is null). A negative layer keeps the prefab's layer.
	/// </summary>
	public static T instantiate_singleton<T>(GameObject prefab, string object_name = "", int layer = -1) where T : Component
	{
		T instance = Object.FindObjectOfType(typeof(T)) as T;
		if (instance != null)
		{
			return instance;
		}

		GameObject instance_object;
		if (prefab != null)
		{
			instance_object = Object.Instantiate(prefab) as GameObject;
			instance = instance_object.GetComponent<T>();
		}
		else
		{
			instance_object = new GameObject(typeof(T).Name);
			instance = instance_object.AddComponent<T>();
		}

		if (!string.IsNullOrEmpty(object_name))
		{
			instance_object.name = object_name;
		}

		if (layer >= 0)
		{
			instance_object.layer = layer;
		}

		return instance;
	}

	/// <summary>
	/// With keep_local_transform the child keeps its local position, rotation and scale under the
	/// new parent; otherwise it keeps its world position.
	/// </summary>
	public static void add_child_to_parent(GameObject child, GameObject parent, bool keep_local_transform)
	{
		child.transform.SetParent(parent.transform, !keep_local_transform);
	}

	public static void set_active_and_tag(GameObject game_object, bool active, string active_tag = "Untagged", string inactive_tag = "Keep Off")
	{
		game_object.tag = active ? active_tag : inactive_tag;
		game_object.SetActive(active);
	}

	/// <summary>
	/// Activates the object and its children recursively, leaving every object tagged
	/// tag_to_ignore, and everything below it, as it is.
	/// </summary>
	public static void set_active_ignoring_tag(GameObject game_object, string tag_to_ignore)
	{
		if (game_object.tag == tag_to_ignore)
		{
			return;
		}

		game_object.SetActive(true);
		foreach (Transform child in game_object.transform)
		{
			set_active_ignoring_tag(child.gameObject, tag_to_ignore);
		}
	}

	public static bool ValidIndex<T>(IList<T> list, int index)
	{
		return ListExtensions.is_index_valid(list, index);
	}

	public static void clear_stringbuilder(StringBuilder string_builder)
	{
		string_builder.Length = 0;
	}

	public static void debug_output_function_info_only_debug(string message)
	{
		if (DebugManager.LogLevel < LogLevel.Debug)
		{
			return;
		}

		System.Reflection.MethodBase caller = new System.Diagnostics.StackFrame(1).GetMethod();
		Debug.Log(caller.DeclaringType.Name + "::" + caller.Name + "() " + message);
	}

	public static void save_file(string path, byte[] data)
	{
		File.WriteAllBytes(path, data);
	}

	public static byte[] load_file(string path)
	{
		return File.Exists(path) ? File.ReadAllBytes(path) : null;
	}

	public static void delete_file(string path)
	{
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}
}
