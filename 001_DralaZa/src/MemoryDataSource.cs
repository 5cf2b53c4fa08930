using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// An ISaveDataSource for memory backed data; pulls data from the memory as well as supporting the synchronous ISaveDataSource interface.
/// </summary>
/// <typeparam name="T">Type of data that will be requested, e.g. string or DefaultSaveFile</typeparam>
public class MemoryDataSource<T> : ISaveDataSource<T>, ISaveDataSourceSynchronous<T>
	where T : class
{
	/// <summary>
	/// Bytes which will be returned by this data source's request family functions
	/// </summary>
	protected byte[] m_memory_target;
	
	/// <summary>
	/// Construct a new MemoryDataSource with the specified bytes.
	/// </summary>
	/// <param name="memory_target">Bytes to be returned when request_data is called. Must not be null.</param>
	/// <exception cref="ArgumentNullException">Thrown when memory_traget is null.</exception>
	public MemoryDataSource(byte[] memory_target)
	{
		if (memory_target == null)
			throw new System.ArgumentNullException("memory_target");
		
		// The array is kept by reference, so later changes made by the caller are visible to
		// readers.
		m_memory_target = memory_target;
	}
	
	/// <summary>
	/// Construct a new MemoryDataSource with the specified MemorySaveData instance.
	/// </summary>
	/// <param name="memory_save_data">MemorySaveData which contains internal bytes to be returned when request_data is called. Must not be null.</param>
	/// <exception cref="ArgumentNullException">Thrown when either memory_save_data or memory_save_data.Bytes is null.</exception>
	public MemoryDataSource(MemorySaveData memory_save_data)
	{
		if (memory_save_data == null)
			throw new System.ArgumentNullException("memory_save_data");
		
		if (memory_save_data.Bytes == null)
			throw new System.ArgumentNullException("memory_save_data.Bytes");
		
		// Captures the current array. A later resize on memory_save_data replaces that array and
		// is not seen here.
		m_memory_target = memory_save_data.Bytes;
	}
	
	/// <inheritdoc/>
	public virtual IEnumerator request_data(SaveDataSourceParams<T> source_params)
	{
		// Finishes in the same frame without waiting. A copy is handed out, because unformatting
		// decrypts the bytes in place.
		source_params.Data = (byte[])m_memory_target.Clone();
		
		yield break;
	}
	
	/// <inheritdoc/>
	public virtual void request_data_blocking(out byte[] data, ref ISaveDataFormatter<T> formatter)
	{
		// A copy is returned on each call, so the stored bytes stay as saved.
		data = (byte[])m_memory_target.Clone();
	}
}
