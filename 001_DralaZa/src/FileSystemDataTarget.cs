using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// An ISaveDataTarget for file system backed data; pushes data to the file system as well as supporting the synchronous ISaveDataTarget interface.
/// </summary>
public class FileSystemDataTarget : ISaveDataTarget, ISaveDataTargetSynchronous
{
	/// <summary>
	/// Path to the file that this data target exists over.
	/// </summary>
	protected string m_path = string.Empty;
	
	/// <summary>
	/// Construct a new FileSystemDataTarget using the specified filename. 
	/// </summary>
	/// <param name="filename">File that will be written to, located in SaveManager.DefaultSaveDirectory</param>
	public FileSystemDataTarget(string filename)
	{
		// Relative filenames are resolved against SaveManager.DefaultSaveDirectory.
		this.m_path = Path.Combine(SaveManager.DefaultSaveDirectory, filename);
	}
	
	/// <summary>
	/// Construct a new FileSystemDataTarget using the specified filename and root directory.
	/// </summary>
	/// <param name="root_directory">Directory that the file exists in.</param>
	/// <param name="filename">File that will be written to.</param>
	public FileSystemDataTarget(string root_directory, string filename)
	{
		this.m_path = Path.Combine(root_directory, filename);
	}
	
	/// <inheritdoc/>
	public virtual IEnumerator save_bytes(byte[] save_data)
	{
		// true asks for a write through a temporary file, so a failed write leaves any earlier
		// file in place.
		IAsyncSaveOperation write_request = new SaveThreadRequestWriteFile(m_path, save_data, true);
		
		write_request.start_operation();
		
		// Waits one frame between checks. The coroutine never finishes before the save thread
		// marks the request complete.
		while(!write_request.RequestComplete)
		{
			yield return new WaitForEndOfFrame();
		}
		
		// Failures from the save thread are raised here on the coroutine's side, wrapped with the
		// path.
		if (write_request.RequestException != null)
		{
			throw new SaveException("Failed to write file: " + m_path, write_request.RequestException);
		}
	}
	
	/// <inheritdoc/>
	public virtual IEnumerator delete_target()
	{
		// The delete is also done on the save thread, so it is ordered after any writes queued
		// earlier.
		IAsyncSaveOperation delete_request = new SaveThreadRequestDeleteFile(m_path);
		
		delete_request.start_operation();
		
		while(!delete_request.RequestComplete)
		{
			yield return new WaitForEndOfFrame();
		}
		
		if (delete_request.RequestException != null)
		{
			throw new SaveException("Failed to delete file: " + m_path, delete_request.RequestException);
		}
	}
	
	/// <inheritdoc/>
	public virtual void save_bytes_blocking(byte[] save_data)
	{
		try
		{
			// The blocking write uses the same temporary-file path as the async write.
			DralaZa.SaveFileOperations.write_file_with_header(m_path, save_data, true);
		}
		catch (Exception e)
		{
			throw new SaveException("Failed to write file: " + m_path, e);
		}
	}
	
	/// <inheritdoc/>
	public virtual void delete_target_blocking()
	{
		try
		{
			// File.Delete does not throw when the file is missing, so deleting twice is allowed.
			File.Delete(m_path);
		}
		catch (Exception e)
		{
			throw new SaveException("Failed to delete file: " + m_path, e);
		}
	}
}
