using UnityEngine;

public static class AspectRatios
{
	private static readonly float[] RATIOS = { 3f / 4f, 2f / 3f, 10f / 16f, 3f / 5f, 9f / 16f };

	/// <summary>
	/// The ratio closest to the screen's short side over its long side, in either orientation.
	/// </summary>
	public static MPTKAspectRatio GetAspectRatio()
	{
		float ratio = (float)Mathf.Min(Screen.width, Screen.height) / Mathf.Max(Screen.width, Screen.height);
		int closest = 0;
		for (int i = 1; i < RATIOS.Length; ++i)
		{
			if (Mathf.Abs(RATIOS[i] - ratio) < Mathf.Abs(RATIOS[closest] - ratio))
			{
				closest = i;
			}
		}

		return (MPTKAspectRatio)closest;
	}
}
