// Stand-in for the Unity engine's Time, Debug, PlayerPrefs, Application and SceneManager (UnityEngine), written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public sealed class Time
	{
		public static float time
		{
			get { return EngineDriver.s_time; }
		}

		public static float deltaTime
		{
			get { return EngineDriver.s_delta_time; }
		}

		public static float unscaledTime
		{
			get { return EngineDriver.s_unscaled_time; }
		}

		public static float unscaledDeltaTime
		{
			get { return EngineDriver.s_unscaled_delta_time; }
		}

		/// <summary>
		/// Returns the simulated unscaled time, which grows by a fixed step per frame, not
		/// wall-clock time as in Unity.
		/// </summary>
		public static float realtimeSinceStartup
		{
			get { return EngineDriver.s_unscaled_time; }
		}

		public static int frameCount
		{
			get { return EngineDriver.s_frame_count; }
		}

		public static float timeScale
		{
			get { return EngineDriver.s_time_scale; }
			set { EngineDriver.s_time_scale = value; }
		}
	}

	public class Debug
	{
		public static bool isDebugBuild
		{
			get { return EngineDriver.IsDebugBuild; }
		}

		public static void Log(object message, Object context = null)
		{
			Console.WriteLine(message);
			Application.log(message, LogType.Log);
		}

		public static void LogWarning(object message, Object context = null)
		{
			Console.WriteLine("Warning: " + message);
			Application.log(message, LogType.Warning);
		}

		public static void LogError(object message, Object context = null)
		{
			Console.WriteLine("Error: " + message);
			Application.log(message, LogType.Error);
		}

		internal static void log_exception(Exception e)
		{
			Console.WriteLine("Exception: " + e);
			Application.log(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace);
		}
	}

	public enum LogType
	{
		Error,
		Assert,
		Warning,
		Log,
		Exception,
	}

	public sealed class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_values;

		static string file_path
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Dictionary<string, JsonElement> values
		{
			get
			{
				if (s_values == null)
					s_values = File.Exists(file_path) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file_path)) : new Dictionary<string, JsonElement>();
				return s_values;
			}
		}

		internal static void reset()
		{
			s_values = null;
			File.Delete(file_path);
		}

		/// <summary>
		/// The whole file is rewritten on every set or delete, while Unity keeps changes in memory
		/// until Save or quit.
		/// </summary>
		static void set(string key, object value)
		{
			values[key] = JsonSerializer.SerializeToElement(value);
			Save();
		}

		public static void SetInt(string key, int value)
		{
			set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			set(key, (double)value);
		}

		public static void SetString(string key, string value)
		{
			set(key, value);
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			return values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			return values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? (float)e.GetDouble() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			return values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			values.Remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			values.Clear();
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(file_path, JsonSerializer.Serialize(values));
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaCarrierDataNetwork,
		ReachableViaLocalAreaNetwork,
	}

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static void log(object message, LogType type, string stack_trace = null)
		{
			logMessageReceived?.Invoke(message?.ToString(), stack_trace ?? new System.Diagnostics.StackTrace(2, true).ToString(), type);
		}

		internal static void reset()
		{
			logMessageReceived = null;
		}

		/// <summary>
		/// Uses the PRITEZA_DATA_PATH environment variable or a temp folder, not Unity's
		/// platform-specific location.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PRITEZA_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Path.GetTempPath(), "priteza-data");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static string bundleIdentifier
		{
			get { return "com.example.priteza"; }
		}

		/// <summary>
		/// Always reports a local network connection, whatever the real state.
		/// </summary>
		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static void OpenURL(string url)
		{
			EngineDriver.LastOpenedUrl = url;
			Debug.Log("OpenURL: " + url);
		}

		/// <summary>
		/// Only sets a flag for the caller to read. Unlike Unity, nothing exits and
		/// OnApplicationQuit is not sent; quit_application sends it.
		/// </summary>
		public static void Quit()
		{
			EngineDriver.QuitRequested = true;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public class SceneManager
	{
		public static void LoadScene(string sceneName)
		{
			if (EngineDriver.s_scenes.ContainsKey(sceneName))
				EngineDriver.s_pending_scene = sceneName;
			else
				Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	internal class Local
	{
	}
}
