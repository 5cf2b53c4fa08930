// Stand-in for the Unity engine's player loop (UnityEngine): the frame driver that tests and the host run, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineDriver
	{
		internal class Invocation
		{
			public MonoBehaviour m_owner;
			public string m_method;
			public float m_time;
		}

		internal static List<GameObject> s_objects = new List<GameObject>();
		internal static List<Object> s_pending_destroy = new List<Object>();
		internal static List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static List<Invocation> s_invokes = new List<Invocation>();
		internal static Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		internal static Dictionary<string, Object> s_resources = new Dictionary<string, Object>();
		internal static HashSet<KeyCode> s_keys_pressed = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> s_keys_up = new HashSet<KeyCode>();
		internal static string s_pending_scene;
		internal static bool s_in_frame;
		internal static bool s_in_end_of_frame;
		internal static float s_time;
		internal static float s_unscaled_time;
		internal static float s_delta_time;
		internal static float s_unscaled_delta_time;
		internal static int s_frame_count;
		internal static float s_time_scale = 1f;
		static Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		public static float FrameSeconds = 1f / 30f;
		public static bool IsDebugBuild = default_debug_build();
		public static bool QuitRequested;
		public static string LastOpenedUrl;

		static bool default_debug_build()
		{
			return Environment.GetEnvironmentVariable("PRITEZA_DEBUG_BUILD") == "1";
		}

		public static void reset()
		{
			for (int round = 0; round < 10 && s_objects.Count > 0; round++)
			{
				foreach (GameObject go in s_objects.ToArray())
					destroy_now(go.transform.root.gameObject);
			}
			s_objects.Clear();
			s_pending_destroy.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_scenes.Clear();
			s_resources.Clear();
			s_keys_pressed.Clear();
			s_keys_up.Clear();
			s_pending_scene = null;
			s_in_frame = s_in_end_of_frame = false;
			s_time = s_unscaled_time = s_delta_time = s_unscaled_delta_time = 0f;
			s_frame_count = 0;
			s_time_scale = 1f;
			FrameSeconds = 1f / 30f;
			IsDebugBuild = default_debug_build();
			QuitRequested = false;
			LastOpenedUrl = null;
			PlayerPrefs.reset();
			Application.reset();
			Caching.CleanCache();
		}

		public static void step(int frames = 1)
		{
			for (int i = 0; i < frames; i++)
				run_frame();
		}

		public static void step_seconds(float seconds)
		{
			step(Mathf.Max(1, Mathf.CeilToInt(seconds / FrameSeconds - 0.0001f)));
		}

		public static bool run_until(Func<bool> done, int max_frames)
		{
			for (int i = 0; i < max_frames; i++)
			{
				if (done())
					return true;
				run_frame();
			}
			return done();
		}

		public static void register_scene(string name, Action load)
		{
			s_scenes[name] = load;
		}

		public static void register_resource(string path, Object asset)
		{
			s_resources[path] = asset;
			if (asset is GameObject go)
			{
				go.m_asset = true;
				s_objects.Remove(go);
			}
		}

		public static void pause_application(bool paused)
		{
			send_all("OnApplicationPause", paused);
		}

		public static void quit_application()
		{
			send_all("OnApplicationQuit", null);
		}

		public static void press_key(KeyCode key)
		{
			s_keys_pressed.Add(key);
		}

		/// <summary>
		/// FixedUpdate runs exactly once per frame with that frame's delta, not on Unity's separate
		/// fixed timestep, which can run zero or several times a frame.
		/// </summary>
		static void run_frame()
		{
			s_in_frame = true;
			WWW.wait_for_downloads(FrameSeconds);
			s_keys_up = new HashSet<KeyCode>(s_keys_pressed);
			s_keys_pressed.Clear();
			// Time advances by FrameSeconds each frame rather than by elapsed real time as in
			// Unity, and deltaTime is that step times timeScale.
			s_unscaled_delta_time = FrameSeconds;
			s_delta_time = FrameSeconds * s_time_scale;
			s_unscaled_time += s_unscaled_delta_time;
			s_time += s_delta_time;
			s_frame_count++;
			start_all();
			update_all("FixedUpdate");
			run_coroutines(Coroutine.Phase.FIXED);
			update_all("Update");
			run_invokes();
			run_coroutines(Coroutine.Phase.UPDATE);
			update_all("LateUpdate");
			s_in_end_of_frame = true;
			run_coroutines(Coroutine.Phase.END_OF_FRAME);
			// Objects queued in s_pending_destroy are removed only here, after end-of-frame
			// coroutines. Unity destroys them before rendering, so they are gone before
			// WaitForEndOfFrame resumes.
			foreach (Object o in s_pending_destroy.ToArray())
				destroy_now(o);
			s_pending_destroy.Clear();
			load_pending_scene();
			s_keys_up.Clear();
			s_in_frame = s_in_end_of_frame = false;
		}

		static IEnumerable<MonoBehaviour> live_behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in s_objects)
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component c in go.m_components)
				{
					if (c is MonoBehaviour mb && mb.m_enabled && mb.m_awoken)
						list.Add(mb);
				}
			}
			return list;
		}

		static bool is_live(MonoBehaviour mb)
		{
			return !mb.m_destroyed && mb.m_enabled && mb.m_game_object.activeInHierarchy;
		}

		static void start_all()
		{
			for (int round = 0; round < 10; round++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in live_behaviours())
				{
					if (!mb.m_started && is_live(mb))
					{
						any = true;
						mb.m_started = true;
						send(mb, "Start");
					}
				}
				if (!any)
					return;
			}
		}

		static void update_all(string message)
		{
			foreach (MonoBehaviour mb in live_behaviours())
			{
				if (mb.m_started && is_live(mb))
					send(mb, message);
			}
		}

		static void run_coroutines(Coroutine.Phase phase)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_owner.m_destroyed)
					c.finish();
				else if (c.ready(phase))
					c.resume();
			}
		}

		static void run_invokes()
		{
			foreach (Invocation i in s_invokes.ToArray())
			{
				if (i.m_time > s_time || !s_invokes.Remove(i) || i.m_owner.m_destroyed)
					continue;
				MethodInfo m = find_method(i.m_owner.GetType(), i.m_method);
				if (m == null)
					Debug.LogError("Trying to Invoke method: " + i.m_owner.GetType().Name + "." + i.m_method + " couldn't be called.");
				else
					call(i.m_owner, m, null);
			}
		}

		static void send_all(string message, object value)
		{
			foreach (MonoBehaviour mb in live_behaviours())
				send(mb, message, value);
		}

		static void load_pending_scene()
		{
			string scene = s_pending_scene;
			s_pending_scene = null;
			if (scene == null)
				return;
			foreach (GameObject go in s_objects.ToArray())
			{
				if (go.transform.m_parent == null && !go.m_dont_destroy)
					destroy_now(go);
			}
			s_scenes[scene]();
		}

		internal static MethodInfo find_method(Type type, string name)
		{
			if (s_methods.TryGetValue((type, name), out MethodInfo found))
				return found;
			for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length <= 1)
						found = m;
				}
			}
			s_methods[(type, name)] = found;
			return found;
		}

		internal static void send(MonoBehaviour mb, string message, object value = null)
		{
			MethodInfo m = find_method(mb.GetType(), message);
			if (m != null)
				call(mb, m, value);
		}

		internal static void call(MonoBehaviour mb, MethodInfo m, object value)
		{
			ParameterInfo[] parameters = m.GetParameters();
			if (parameters.Length == 1 && value == null && parameters[0].ParameterType.IsValueType)
				value = Activator.CreateInstance(parameters[0].ParameterType);
			try
			{
				m.Invoke(mb, parameters.Length == 0 ? null : new object[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.log_exception(e.InnerException);
			}
			catch (ArgumentException e)
			{
				Debug.LogError("Failed to call function " + m.Name + " of class " + mb.GetType().Name + ": " + e.Message, mb);
			}
		}

		internal static void destroy_now(Object obj)
		{
			if (obj == null)
				return;
			if (obj is GameObject go)
			{
				bool active = go.activeInHierarchy;
				foreach (Transform child in go.transform.m_children.ToArray())
					destroy_now(child.gameObject);
				foreach (Component c in go.m_components.ToArray())
					destroy_component(c, active);
				go.transform.m_parent?.m_children.Remove(go.transform);
				go.transform.m_parent = null;
				go.m_destroyed = true;
				s_objects.Remove(go);
			}
			else if (obj is Component c)
			{
				destroy_component(c, c.m_game_object.activeInHierarchy);
				c.m_game_object.m_components.Remove(c);
			}
			else
				obj.m_destroyed = true;
		}

		static void destroy_component(Component c, bool active)
		{
			if (c is MonoBehaviour mb && mb.m_awoken)
			{
				if (active && mb.m_enabled)
					send(mb, "OnDisable");
				send(mb, "OnDestroy");
			}
			s_coroutines.FindAll(co => (object)co.m_owner == c).ForEach(co => co.finish());
			s_invokes.RemoveAll(i => (object)i.m_owner == c);
			c.m_destroyed = true;
		}
	}
}
