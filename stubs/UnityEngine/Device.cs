// Stand-in for the Unity engine's device classes: Screen, Input, Random, TouchScreenKeyboard, Profiler (UnityEngine), written for this project; not the vendor's code.
namespace UnityEngine
{
	public enum KeyCode
	{
		Return = 13,
		Escape = 27,
		Menu = 319,
	}

	public enum ScreenOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		AutoRotation,
	}

	public enum TouchScreenKeyboardType
	{
		Default,
		PhonePad = 5,
	}

	public sealed class Screen
	{
		/// <summary>
		/// Fixed sizes that do not swap when orientation changes, unlike Unity on a device.
		/// </summary>
		public static int width
		{
			get { return 720; }
		}

		public static int height
		{
			get { return 1280; }
		}

		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }
	}

	public sealed class Input
	{
		/// <summary>
		/// A key given to press_key counts as both down and up during the one next frame, whereas
		/// Unity reports the press and the release in separate frames.
		/// </summary>
		public static bool GetKeyUp(KeyCode key)
		{
			return EngineDriver.s_keys_up.Contains(key);
		}

		public static bool anyKeyDown
		{
			get { return EngineDriver.s_keys_up.Count > 0; }
		}
	}

	public sealed class Random
	{
		static System.Random s_random = new System.Random();

		public static int Range(int min, int max)
		{
			return max <= min ? min : s_random.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + (float)s_random.NextDouble() * (max - min);
		}
	}

	public class TouchScreenKeyboard
	{
		public string text { get; set; }

		public bool done { get; set; }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
		{
			return new TouchScreenKeyboard { text = text };
		}
	}

	public sealed class Profiler
	{
		public static uint usedHeapSize
		{
			get { return (uint)System.GC.GetTotalMemory(false); }
		}
	}

	public struct LayerMask
	{
		public static int NameToLayer(string layerName)
		{
			switch (layerName)
			{
				case "Default":
					return 0;
				case "UI":
					return 5;
				case "Interface":
					return 8;
			}
			return -1;
		}
	}
}
