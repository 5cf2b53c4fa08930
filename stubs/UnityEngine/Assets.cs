// Stand-in for the Unity engine's asset types and Resources (UnityEngine), written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32 = 5,
		RGB24 = 3,
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public int width
		{
			get { return m_width; }
		}

		public int height
		{
			get { return m_height; }
		}
	}

	public sealed class Texture2D : Texture
	{
		byte[] m_image;
		Color[] m_pixels;

		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		/// <summary>
		/// Does nothing here, unlike Unity, which copies pixels from the active render target into
		/// the texture, so the pixels stay as they were.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply(bool updateMipmaps = true)
		{
		}

		Color[] pixels
		{
			get { return m_pixels ?? (m_pixels = new Color[m_width * m_height]); }
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			m_pixels = (Color[])colors.Clone();
			m_image = null;
		}

		public bool Resize(int width, int height)
		{
			m_width = width;
			m_height = height;
			m_pixels = null;
			m_image = null;
			return true;
		}

		/// <summary>
		/// Unlike Unity, which decodes the image into the texture's pixels, this keeps the bytes
		/// and reads only width and height from the header, so GetPixels afterwards gives all-zero
		/// colors.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			m_image = data;
			m_pixels = null;
			if (is_png(data))
			{
				m_width = big_endian(data, 16);
				m_height = big_endian(data, 20);
				return true;
			}
			for (int at = 2; data != null && data.Length > at + 8 && data[0] == 0xFF && data[1] == 0xD8 && data[at] == 0xFF; at += 2 + (data[at + 2] << 8 | data[at + 3]))
			{
				if (data[at + 1] >= 0xC0 && data[at + 1] <= 0xC3)
				{
					m_height = data[at + 5] << 8 | data[at + 6];
					m_width = data[at + 7] << 8 | data[at + 8];
					return true;
				}
			}
			return false;
		}

		static bool is_png(byte[] data)
		{
			return data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
		}

		static int big_endian(byte[] data, int at)
		{
			return data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
		}

		public byte[] EncodeToPNG()
		{
			if (is_png(m_image))
				return m_image;
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			byte[] header = new byte[13];
			put(header, 0, (uint)m_width);
			put(header, 4, (uint)m_height);
			header[8] = 8;
			header[9] = 6;
			chunk(png, "IHDR", header);
			byte[] rows = new byte[(m_width * 4 + 1) * m_height];
			for (int y = 0; y < m_height; y++)
			{
				for (int x = 0; x < m_width; x++)
				{
					Color c = pixels[(m_height - 1 - y) * m_width + x];
					int at = y * (m_width * 4 + 1) + 1 + x * 4;
					rows[at] = channel(c.r);
					rows[at + 1] = channel(c.g);
					rows[at + 2] = channel(c.b);
					rows[at + 3] = channel(c.a);
				}
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Fastest, true))
				z.Write(rows);
			chunk(png, "IDAT", compressed.ToArray());
			chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte channel(float value)
		{
			return (byte)Math.Round(Mathf.Clamp01(value) * 255f);
		}

		static void put(byte[] data, int at, uint value)
		{
			data[at] = (byte)(value >> 24);
			data[at + 1] = (byte)(value >> 16);
			data[at + 2] = (byte)(value >> 8);
			data[at + 3] = (byte)value;
		}

		static void chunk(MemoryStream png, string type, byte[] data)
		{
			byte[] block = new byte[data.Length + 12];
			put(block, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
				block[4 + i] = (byte)type[i];
			data.CopyTo(block, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < block.Length - 4; i++)
			{
				crc ^= block[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			put(block, block.Length - 4, ~crc);
			png.Write(block);
		}
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		internal Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }

		public void SetTexture(string name, Texture value)
		{
			m_textures[name] = value;
		}
	}

	public sealed class AudioClip : Object
	{
	}

	public class TextAsset : Object
	{
		public TextAsset(string text = "")
		{
			this.text = text;
		}

		public string text { get; }
	}

	public sealed class AssetBundle : Object
	{
		Object m_main_asset;

		internal AssetBundle(Object main_asset)
		{
			m_main_asset = main_asset;
		}

		public Object mainAsset
		{
			get { return m_main_asset; }
		}

		/// <summary>
		/// The argument is ignored: unlike Unity, passing true does not destroy objects already
		/// loaded from the bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			m_main_asset = null;
			m_destroyed = true;
		}
	}

	public sealed class Resources
	{
		/// <summary>
		/// Finds only assets registered through EngineDriver.register_resource, not files in
		/// Resources folders as Unity does.
		/// </summary>
		public static Object Load(string path)
		{
			return EngineDriver.s_resources.TryGetValue(path, out Object asset) ? asset : null;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = Load(path);
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}

		public static void UnloadUnusedAssets()
		{
		}
	}
}
