using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// An ISaveDataSource for file system backed data; pulls data from the file system as well as supporting the synchronous ISaveDataSource interface.
/// </summary>
/// <typeparam name="T">Type of data that will be requested, e.g. string or DefaultSaveFile</typeparam>
public class FileSystemDataSource<T> : ISaveDataSource<T>, ISaveDataSourceSynchronous<T>
	where T : class
{
	/// <summary>
	/// Path to the file that this data source exists over.
	/// </summary>
	protected string m_path = string.Empty;
	
	/// <summary>
	/// Construct a new FileSystemDataSource using the specified filename. 
	/// </summary>
	/// <param name="filename">File that will be read from, located in SaveManager.DefaultSaveDirectory</param>
	public FileSystemDataSource(string filename)
	{
		// Relative filenames are resolved against SaveManager.DefaultSaveDirectory.
		this.m_path = Path.Combine(SaveManager.DefaultSaveDirectory, filename);
	}
	
	/// <summary>
	/// Construct a new FileSystemDataSource using the specified filename and root directory.
	/// </summary>
	/// <param name="root_directory">Directory that the file exists in.</param>
	/// <param name="filename">File that will be read from.</param>
	public FileSystemDataSource(string root_directory, string filename)
	{
		this.m_path = Path.Combine(root_directory, filename);
	}
	
	/// <inheritdoc/>
	public virtual IEnumerator request_data(SaveDataSourceParams<T> source_params)
	{
		// The read runs on the save thread, and this coroutine polls once per frame until it
		// finishes.
		var read_file_request = new SaveThreadRequestReadFile(m_path);
		
		read_file_request.start_operation();
		
		while(!read_file_request.RequestComplete)
		{
			yield return new WaitForEndOfFrame();
		}
		
		// The error from the save thread is only raised once the request is complete, wrapped so
		// callers see the path that failed.
		if (read_file_request.RequestException != null)
		{
			throw new SaveException("Failed to read file: " + m_path, read_file_request.RequestException);
		}
		
		// Data is left unset if the read fails, because the throw above comes first.
		source_params.Data = read_file_request.Data;
	}
	
	/// <inheritdoc/>
	public virtual void request_data_blocking(out byte[] data, ref ISaveDataFormatter<T> formatter)
	{
		// Reads on the calling thread. The header is read and dropped, and only the bytes after it
		// are returned.
		try
		{
			SaveSystemHeader header;
			DralaZa.SaveFileOperations.read_file_with_header(m_path, out data, out header);
		}
		catch (Exception e)
		{
			throw new SaveException("Failed to read file: " + m_path, e);
		}
	}
}
