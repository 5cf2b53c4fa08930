using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Thin wrapper for a raw byte array (APIs is why this isn't declared as byte[]); generally used with ISaveDataSources and ISaveDataTargets which represent memory operations.
/// </summary>
public sealed class MemorySaveData
{
	/// <summary>
	/// Null until the first resize or save.
	/// </summary>
	private byte[] m_bytes;
	
	/// <summary>
	/// Construct a new MemorySaveData instance; used for things like MemoryDataSource and MemoryDataTarget.
	/// </summary>
	public MemorySaveData() { }
	
	/// <summary>
	/// Get the stored byte array.  The return of this property is public so that it can be read and written from and to, using things like BitConverter or Buffer.BlockCopy or whatever.
	/// </summary>
	public byte[] Bytes
	{
		get
		{
			return m_bytes;
		}
	}
	
	/// <summary>
	/// Resize the byte array using Array.Resize<byte>.
	/// </summary>
	/// <param name="size">The new size of the byte array.</param>
	public void resize(int size)
	{
		// Array.Resize allocates a new array and copies the overlapping bytes, so references held
		// earlier keep pointing at the old array.
		Array.Resize<byte>(ref m_bytes, size);
	}
}

/// <summary>
/// An ISaveDataTarget for memory backed data; pushes data to memory as well as supporting the synchronous ISaveDataTarget interface.
/// </summary>
public class MemoryDataTarget : ISaveDataTarget, ISaveDataTargetSynchronous
{
	/// <summary>
	/// MemorySaveData instance to which all saves and deletions will be saved. This data target does not own the provided instance, it simply reads from/writes to it.
	/// </summary>
	protected MemorySaveData m_memory_target;
	
	/// <summary>
	/// Construct a new MemoryDataTarget instance with the specified MemorySaveData.
	/// </summary>
	/// <param name="save_target">Instance to which bytes will be written for future reading.</param>
	public MemoryDataTarget(MemorySaveData save_target)
	{
		if (save_target == null)
			throw new System.ArgumentNullException("save_target");
		
		m_memory_target = save_target;
	}
	
	/// <inheritdoc/>
	public virtual IEnumerator save_bytes(byte[] save_data)
	{
		// Runs synchronously and finishes within the same frame.
		save_bytes_blocking(save_data);
		
		yield break;
	}
	
	/// <inheritdoc/>
	public virtual IEnumerator delete_target()
	{
		delete_target_blocking();
		
		yield break;
	}
	
	/// <inheritdoc/>
	public virtual void save_bytes_blocking(byte[] save_data)
	{
		using (var stream = new MemoryStream(save_data))
		{
			int bytes_to_read = (int)stream.Length;

			// The array is reallocated only when the length changes, so a same-size save
			// overwrites the bytes in place.
			if ((m_memory_target.Bytes == null) || (m_memory_target.Bytes.Length != bytes_to_read))
			{
				m_memory_target.resize((int)stream.Length);
			}

			int bytes_left = (int)stream.Length;

			do
			{
				// Copies in a loop until every byte has been read from the stream.
				bytes_left -= stream.Read (m_memory_target.Bytes, bytes_to_read - bytes_left, bytes_left);
			} while (bytes_left > 0);
		}
	}
	
	/// <inheritdoc/>
	public virtual void delete_target_blocking()
	{
		// After a delete, Bytes is an empty array, not null.
		m_memory_target.resize(0);
	}
}
