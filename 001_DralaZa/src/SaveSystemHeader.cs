/*
 * Builds and parses a fixed 128-byte header placed before save data: a marker string stored as raw
 * chars, a 4-byte version, then zero padding. SaveHeaderBytes builds it once and caches it, and
 * read_header_from_stream checks the marker, reads the version and leaves the stream just past the
 * header.
 */
using System;
using System.IO;
using System.Linq;

public sealed class SaveSystemHeader
{
	public const string MAGIC_STRING = "S@V3H34D3R";

	public const int CURRENT_HEADER_VERSION = 1;

	public const int HEADER_SIZE_BYTES = 128;

	public int HeaderVersion { get; private set; }

	private SaveSystemHeader(int version)
	{
		HeaderVersion = version;
	}

	/// <summary>
	/// Built on first access and shared by every caller, and the lock keeps two threads from
	/// building it at once.
	/// </summary>
	private static byte[] s_header_bytes = null;
	private static System.Object s_lock_object = new object();

	public static byte[] SaveHeaderBytes
	{
		get
		{
			lock (s_lock_object)
			{
				if (s_header_bytes == null)
				{
					int current_index = 0;
					char[] magic_string_chars = MAGIC_STRING.ToCharArray();
					// Each char takes sizeof(char) = 2 bytes, copied in the machine's byte order,
					// so a 10-char marker gives 20 bytes.
					byte[] magic_string_bytes = new byte[magic_string_chars.Length * sizeof(char)];
					Buffer.BlockCopy(magic_string_chars, 0, magic_string_bytes, 0, magic_string_bytes.Length);
					current_index += magic_string_bytes.Length;

					byte[] header_version_bytes = BitConverter.GetBytes(CURRENT_HEADER_VERSION);
					current_index += header_version_bytes.Length;
					if (current_index > HEADER_SIZE_BYTES)
					{
						throw new System.InvalidOperationException("SaveSystemHeader was larger than HEADER_SIZE_BYTES");
					}

					using (MemoryStream ms = new MemoryStream(HEADER_SIZE_BYTES))
					{
						ms.Write(magic_string_bytes, 0, magic_string_bytes.Length);
						ms.Write(header_version_bytes, 0, header_version_bytes.Length);

						// Zero padding makes the result exactly HEADER_SIZE_BYTES long: with 20 +
						// 4 bytes used, 104 zeros follow.
						for (int i = HEADER_SIZE_BYTES - current_index; i > 0; --i)
						{
							// Write padding
							ms.WriteByte(0);
						}
						s_header_bytes = ms.ToArray();
					}
				}
			}
			return s_header_bytes;
		}
	}

	public static SaveSystemHeader read_header_from_stream(Stream stream)
	{
		// A stream shorter than the header fails with HeaderFormatException before any read.
		if (stream.Length < HEADER_SIZE_BYTES)
		{
			throw new HeaderFormatException("Save file was shorter than the expected header length");
		}

		char[] magic_string_chars = MAGIC_STRING.ToCharArray();
		byte[] magic_string_bytes = new byte[magic_string_chars.Length * sizeof(char)];
		Buffer.BlockCopy(magic_string_chars, 0, magic_string_bytes, 0, magic_string_bytes.Length);

		byte[] read_magic_string_bytes = new byte[magic_string_bytes.Length];
		// Read until we have read all bytes
		int bytes_to_read = magic_string_bytes.Length;
		// Read may return fewer bytes than asked for, so this loops and moves the offset by what
		// has arrived.
		do { bytes_to_read -= stream.Read(read_magic_string_bytes, magic_string_bytes.Length - bytes_to_read, bytes_to_read); }
		while (bytes_to_read > 0);

		if (!read_magic_string_bytes.SequenceEqual(magic_string_bytes))
		{
			// Rewinds so a caller that catches the exception can read the stream again from its
			// start.
			stream.Seek(0, System.IO.SeekOrigin.Begin);
			throw new HeaderFormatException("Save file header format was not recognized");
		}

		byte[] version_bytes = new byte[sizeof(int)];
		bytes_to_read = version_bytes.Length;
		do { bytes_to_read -= stream.Read(version_bytes, version_bytes.Length - bytes_to_read, bytes_to_read); }
		while (bytes_to_read > 0);
		int read_version = BitConverter.ToInt32(version_bytes, 0);

		// Seek to the end of the header in preparation for loading the rest of the data
		stream.Seek(HEADER_SIZE_BYTES, System.IO.SeekOrigin.Begin);

		return new SaveSystemHeader(read_version);
	}
}
