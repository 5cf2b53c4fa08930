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

		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		public void Apply(bool updateMipmaps = true)
		{
		}

		public bool LoadImage(byte[] data)
		{
			m_image = data;
			if (!is_png(data))
				return false;
			m_width = big_endian(data, 16);
			m_height = big_endian(data, 20);
			return true;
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
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
				z.Write(new byte[(m_width * 4 + 1) * m_height]);
			chunk(png, "IDAT", pixels.ToArray());
			chunk(png, "IEND", new byte[0]);
			return png.ToArray();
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

		public void Unload(bool unloadAllLoadedObjects)
		{
			m_main_asset = null;
			m_destroyed = true;
		}
	}

	public sealed class Resources
	{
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
