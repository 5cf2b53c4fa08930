/*
 * Samples, for each target pixel, the source pixel at the proportional row and column, and builds
 * the whole new array before the texture changes size.
 */
using System;
using UnityEngine;

public static class TextureScale
{
	/// <summary>
	/// Resizes the texture in place by nearest-neighbour sampling, then hands it to on_done.
	/// </summary>
	public static void Point(Texture2D texture, int new_width, int new_height, Action<Texture2D> on_done)
	{
		Color[] source = texture.GetPixels();
		int source_width = texture.width;
		int source_height = texture.height;
		Color[] scaled = new Color[new_width * new_height];

		for (int y = 0; y < new_height; ++y)
		{
			// Integer division floors, so the row stays below source_height; shrinking 4 rows to
			// 2, y=1 reads row 2.
			int source_row_start = (y * source_height / new_height) * source_width;
			for (int x = 0; x < new_width; ++x)
			{
				scaled[y * new_width + x] = source[source_row_start + x * source_width / new_width];
			}
		}

		texture.Resize(new_width, new_height);
		texture.SetPixels(scaled);
		texture.Apply(false);
		on_done(texture);
	}
}
