using System.Threading;
using System.IO;
using DralaZa;
using System;

/// <summary>
/// An abstract class that abstracts away common details of implementing save thread requests such as locking data and
/// giving the request an API to interface with the SaveThread in a safe manner.
/// </summary>
public abstract class SaveThreadRequestImpl : IAsyncSaveOperation, ISaveThreadRequest
{
	// Must be called on the save thread
	void ISaveThreadRequest.save_thread_func()
	{
		// Both checks run before any subclass work, so a request on the wrong thread throws
		// without touching the lock or any files.
		if (!SaveThread.IsAlive)
		{
			throw new System.InvalidOperationException("SaveThread was not alive");
		}
		if (Thread.CurrentThread.ManagedThreadId != SaveThread.ManagedThreadId)
		{
			throw new System.InvalidOperationException("Called from the wrong thread");
		}
		save_thread_func_internal(); // Custom operations implemented by subclass
	}

	/// <summary>
	/// Neither property is written in this class; per the subclasses' comments, the caller running
	/// the request fills them in.
	/// </summary>
	public bool RequestComplete { get; set; }

	public Exception RequestException { get; set; }

	public bool Success
	{
		get
		{
			// False until the request completes, and false after completion when an exception was
			// recorded.
			return RequestComplete && RequestException == null;
		}
	}

	// Must be called on the main thread
	public void start_operation()
	{
		// A request is single-use: a second start throws.
		if (m_started)
		{
			throw new System.InvalidOperationException("SaveThreadRequest.start_operation was called multiple times");
		}

		m_started = true;
		// The flag is set before pushing, so a request whose push throws still counts as started.
		SaveThread.push_command(this);
	}

	/// <summary>
	/// Must be implemented by subclasses, will be independently checked to be on the same thread and have the save thread alive
	/// Will run on the save thread, you may acquire the save thread RWLock inside of this function without worrying about
	/// main thread deadlock.
	/// </summary>
	protected abstract void save_thread_func_internal();

	private bool m_started = false;
}

/// <summary>
/// Implementation of ISaveThreadRequest that acquires a read lock automatically.
/// </summary>
public abstract class SaveThreadRequestRead : SaveThreadRequestImpl
{
	protected sealed override void save_thread_func_internal()
	{
		// The lock is entered outside the try, so the exit runs only once the lock is actually
		// held.
		SaveThread.RWLock.EnterReadLock();
		try
		{
			save_thread_func_read();
		}
		finally
		{
			SaveThread.RWLock.ExitReadLock();
		}
	}
	// Must be implemented by subclasses, operations in this function will be wrapped with a read lock so IO errors involving
	// the RWLock don't have to be accounted for
	protected abstract void save_thread_func_read();
}

/// <summary>
/// Implementation of ISaveThreadRequest that acquires a write lock automatically.
/// </summary>
public abstract class SaveThreadRequestWrite : SaveThreadRequestImpl
{
	protected sealed override void save_thread_func_internal()
	{
		// A write lock excludes all readers and other writers until the subclass work returns.
		SaveThread.RWLock.EnterWriteLock();
		try
		{
			save_thread_func_write();
		}
		finally
		{
			SaveThread.RWLock.ExitWriteLock();
		}
	}
	// Must be implemented by subclasses, operations in this function will be wrapped with a write lock so IO errors involving
	// the RWLock don't have to be accounted for
	protected abstract void save_thread_func_write();
}

/// <summary>
/// ISaveThreadRequest implementation
/// </summary>
public sealed class SaveThreadRequestReadFile : SaveThreadRequestRead
{
	public SaveSystemHeader Header { get; private set; }
	public byte[] Data { get; private set; }
	public SaveThreadRequestReadFile(string path)
	{
		m_path = path;
	}

	protected override void save_thread_func_read()
	{
		byte[] loaded_data = null; SaveSystemHeader loaded_header = null;
		// If an exception is thrown RequestException will be set by the caller
		SaveFileOperations.read_file_with_header(m_path, out loaded_data, out loaded_header);

		// Assigned only after the read returns, so after an exception Data and Header stay null.
		Data = loaded_data;
		Header = loaded_header;
	}

	private string m_path;
}

/// <summary>
/// ISaveThreadRequest implementation
/// </summary>
public sealed class SaveThreadRequestReadFilePortion : SaveThreadRequestRead
{
	private string m_path;
	private int m_offset = -1;
	private int m_byte_count = -1;
	public SaveSystemHeader Header { get; private set; }
	public byte[] Data { get; private set; }
	public SaveThreadRequestReadFilePortion(string path, int offset, int byte_count)
	{
		m_path = path;
		m_offset = offset;
		m_byte_count = byte_count;
	}

	protected override void save_thread_func_read()
	{
		byte[] loaded_data = null; SaveSystemHeader loaded_header = null;
		// If an exception is thrown RequestException will be set by the caller
		SaveFileOperations.read_file_portion_with_header(m_path, out loaded_data, out loaded_header, m_offset, m_byte_count);

		// Assigned only after the read returns, so after an exception Data and Header stay null.
		Data = loaded_data;
		Header = loaded_header;
	}
}

/// <summary>
/// ISaveThreadRequest implementation
/// </summary>
public sealed class SaveThreadRequestReadRawBytes : SaveThreadRequestRead
{
	public byte[] Data { get; private set; }
	public SaveThreadRequestReadRawBytes(string path)
	{
		m_path = path;
	}

	protected override void save_thread_func_read()
	{
		byte[] loaded_data = null;
		// If an exception is thrown RequestException will be set by the caller
		SaveFileOperations.read_raw_file(m_path, out loaded_data);

		// Left null when the read throws.
		Data = loaded_data;
	}

	private string m_path;
}

/// <summary>
/// ISaveThreadRequest implementation
/// </summary>
public sealed class SaveThreadRequestReadRawBytesPortion : SaveThreadRequestRead
{
	public byte[] Data { get; private set; }
	public SaveThreadRequestReadRawBytesPortion(string path, int offset, int byte_count)
	{
		m_path = path;
		m_offset = offset;
		m_byte_count = byte_count;
	}

	protected override void save_thread_func_read()
	{
		byte[] loaded_data = null;
		// If an exception is thrown RequestException will be set by the caller
		SaveFileOperations.read_raw_file_portion(m_path, out loaded_data, m_offset, m_byte_count);

		// Left null when the read throws.
		Data = loaded_data;
	}

	private string m_path;
	private int m_offset = -1;
	private int m_byte_count = -1;
}

/// <summary>
/// ISaveThreadRequest implementation
/// </summary>
public sealed class SaveThreadRequestWriteFile : SaveThreadRequestWrite
{
	public SaveThreadRequestWriteFile(string path, byte[] save_data, bool write_to_temp_file = true)
	{
		m_path = path;
		m_save_data = save_data;
		m_write_to_temp_file = write_to_temp_file;
	}

	protected override void save_thread_func_write()
	{
		// The temp-file flag, true by default, is passed straight through to SaveFileOperations.
		SaveFileOperations.write_file_with_header(m_path, m_save_data, m_write_to_temp_file);
	}

	private string m_path;
	private byte[] m_save_data;
	private bool m_write_to_temp_file = true;
}

public sealed class SaveThreadRequestDeleteFile : SaveThreadRequestWrite
{
	public SaveThreadRequestDeleteFile(string path)
	{
		m_path = path;
	}

	protected override void save_thread_func_write()
	{
		// File.Delete does not throw when the file itself is absent.
		File.Delete(m_path);
	}

	private string m_path;
}

public sealed class SaveThreadRequestMoveFile : SaveThreadRequestWrite
{
	public SaveThreadRequestMoveFile(string src_path, string dest_path)
	{
		m_src_path = src_path;
		m_dest_path = dest_path;
	}

	protected override void save_thread_func_write()
	{
		// File.Move throws if the destination already exists.
		File.Move(m_src_path, m_dest_path);
	}

	private string m_src_path;
	private string m_dest_path;
}
