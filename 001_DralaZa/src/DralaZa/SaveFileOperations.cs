using System;
using System.IO;

namespace DralaZa
{
	/// <summary>
	/// Binds all possible file system operations together within the save system. 
	/// Static class; consider write_file_with_header, write_raw_file, read_file_with_header and read_raw_file to be entirely atomic 
	/// with respect to the dedicated file access thread. That means that all IO provided with this class is thread safe, blocking, and atomic under any circumstance.
	/// </summary>
	public static class SaveFileOperations
	{	
		public static void read_rest_of_stream(Stream stream, out byte[] data)
		{
			// Reads everything from the current position to the end, for example the bytes after a
			// header.
			read_stream_portion(stream, out data, 0, (int)(stream.Length - stream.Position));
		}
		
		public static void read_stream_portion(Stream stream, out byte[] data, int offset, int data_size)
		{
			// Lengths over int.MaxValue are cut short by the int cast.
			int bytes_left = (int)(stream.Length - stream.Position);
			// offset is skipped from the current position before reading. For example, with 100
			// bytes left, offset 10 and size 90 fits, but size 91 throws.
			if (bytes_left < (data_size + offset))
			{
				throw new ArgumentException(string.Format("Stream had {0} bytes left but tried to read {1} bytes with offset {2}", bytes_left, data_size, offset));
			}
			
			stream.Seek(offset, SeekOrigin.Current);
			
			data = new byte[data_size];
			int bytes_to_read = data_size;
			
			do
			{
				// Read may return fewer bytes than asked, so the loop keeps going until the buffer
				// is full.
				bytes_to_read -= stream.Read (data, data_size - bytes_to_read, bytes_to_read);
			} while (bytes_to_read > 0);
		}
		
		/// <summary>
		/// Read a save file. This strips the header bytes and returns just the rest of the file in data.
		/// </summary>
		/// <param name="path">Path of the save file to read from.</param>
		/// <param name="data">Rest of file data bytes.</param>
		/// <param name="header">Header of the read save file.</param>
		public static void read_file_with_header(string path, out byte[] data, out SaveSystemHeader header)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				// The header has to be read first so the stream is positioned just past it.
				header = SaveSystemHeader.read_header_from_stream(stream);
				SaveFileOperations.read_rest_of_stream(stream, out data);
			}
		}
		
		/// <summary>
		/// Read a save file. This strips the header bytes and returns the requested portion of the file in data.
		/// </summary>
		/// <param name="path">Path of the save file to read from.</param>
		/// <param name="data">Requested file data bytes.</param>
		/// <param name="header">Header of the read save file.</param>
		public static void read_file_portion_with_header(string path, out byte[] data, out SaveSystemHeader header, int offset, int byte_count)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				header = SaveSystemHeader.read_header_from_stream(stream);
				SaveFileOperations.read_stream_portion(stream, out data, offset, byte_count);
			}
		}
		
		/// <summary>
		/// Read a save file. Data returned inlcudes all bytes in the file, and there are no header bytes.
		/// </summary>
		/// <param name="path">Path of the save file to read from.</param>
		/// <param name="data">All data bytes; no header bytes.</param>
		public static void read_raw_file(string path, out byte[] data)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				SaveFileOperations.read_rest_of_stream(stream, out data);
			}
		}
		
		/// <summary>
		/// Read a portion of a save file. Data returned includes the requested bytes in the file, and there are no header bytes.
		/// </summary>
		/// <param name="path">Path of the save file to read from.</param>
		/// <param name="data">Requested data bytes; no header bytes.</param>
		public static void read_raw_file_portion(string path, out byte[] data, int offset, int byte_count)
		{
			using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				SaveFileOperations.read_stream_portion(stream, out data, offset, byte_count);
			}
		}
		
		/// <summary>
		/// Write data bytes to the save file, with header bytes included. 
		/// Save will replace file at path if it already exists, or create a new one if the path does not already have a file.
		/// </summary>
		/// <param name="path">Path to save to, which may or may not already have a file.</param>
		/// <param name="data">Bytes to save to the file.</param>
		/// <param name="write_to_temp_file">Whether or not to write to a temporary file, and then move to the requested location. Set this to TRUE by default; this makes writing files atomic which means that an exception during writing will not break the game.</param>
		public static void write_file_with_header(string path, byte[] data, bool write_to_temp_file = true)
		{
			// Creates the parent directory on first save.
			string save_dir = Path.GetDirectoryName(path);
			if (!String.IsNullOrEmpty(save_dir) && !Directory.Exists(save_dir))
			{
				Directory.CreateDirectory(save_dir);
			}
			
			string temp_file_name = Path.GetFileNameWithoutExtension(path);
			string temp_file_path = (save_dir == null) ? string.Empty : save_dir;
			
			if (Path.HasExtension(path))
			{
				string file_extension = Path.GetExtension(path);
				// For example, "save.dat" gets the temporary file "save_CT_TEMP_WRITE.dat" in the
				// same folder.
				temp_file_path = Path.Combine(temp_file_path, temp_file_name + SaveManager.TEMP_FILE_SUFFIX + file_extension);
			}
			else
			{
				temp_file_path = Path.Combine(temp_file_path, temp_file_name + SaveManager.TEMP_FILE_SUFFIX);
			}
			
			// A leftover temporary file from an earlier run is removed first.
			if (File.Exists(temp_file_path))
			{
				File.Delete(temp_file_path);
			}
			
			if (write_to_temp_file)
			{
				try
				{
					using (var stream = new FileStream(temp_file_path, FileMode.Create, FileAccess.Write))
					{
						byte[] bytes = SaveSystemHeader.SaveHeaderBytes;
						
						// The header always comes before the data, which is what
						// read_file_with_header expects.
						stream.Write(bytes, 0, bytes.Length);
						stream.Write(data, 0, data.Length);
					}
					
					// The old file is deleted before the move, because File.Move throws if the
					// destination already exists.
					if (File.Exists(path))
					{
						File.Delete(path);
					}
					
					File.Move(temp_file_path, path);
				}
				finally
				{
					// If writing or moving fails, the partial temporary file is removed and the
					// error still propagates.
					if (File.Exists(temp_file_path))
					{
						File.Delete(temp_file_path);
					}
				}
			}
			else
			{
				// Writes in place: a failure here can leave a truncated file at path.
				using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
				{
					byte[] bytes = SaveSystemHeader.SaveHeaderBytes;

					stream.Write(bytes, 0, bytes.Length);
					stream.Write(data, 0, data.Length);
				}
			}
		}
	}
}
