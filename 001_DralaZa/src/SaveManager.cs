using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using DralaZa;
using UnityEngine;

/// <summary>
/// Async calls return a fresh SaveHandle and run as coroutines on a hidden host object. Results
/// arrive only through the static events, so listeners compare handles to tell requests apart.
/// </summary>
public static class SaveManager
{
	public const string TEMP_FILE_SUFFIX = "_CT_TEMP_WRITE";

	private const int COMMAND_QUEUE_CAPACITY = 10;
	private const string COROUTINE_OBJECT_NAME = "CyleBex_SaveManager_CoroutineObject";

	public static event Action<SaveHandle> OnSaveCompleted
	{
		add
		{
			s_save_completed_event += value;
		}
		remove
		{
			s_save_completed_event -= value;
		}
	}
	public static event Action<SaveHandle, SaveException> OnSaveFailed
	{
		add
		{
			s_save_failed_event += value;
		}
		remove
		{
			s_save_failed_event -= value;
		}
	}
	public static event Action<SaveHandle, object> OnLoadCompleted
	{
		add
		{
			s_load_completed_event += value;
		}
		remove
		{
			s_load_completed_event -= value;
		}
	}
	public static event Action<SaveHandle, SaveException> OnLoadFailed
	{
		add
		{
			s_load_failed_event += value;
		}
		remove
		{
			s_load_failed_event -= value;
		}
	}
	public static event Action<SaveHandle> OnDeleteCompleted
	{
		add
		{
			s_delete_completed_event += value;
		}
		remove
		{
			s_delete_completed_event -= value;
		}
	}
	public static event Action<SaveHandle, SaveException> OnDeleteFailed
	{
		add
		{
			s_delete_failed_event += value;
		}
		remove
		{
			s_delete_failed_event -= value;
		}
	}

	/// <summary>
	/// Each event is raised only when a listener is attached, so an async failure with no failure
	/// subscriber goes unreported.
	/// </summary>
	private static Action<SaveHandle> s_save_completed_event;
	private static Action<SaveHandle, SaveException> s_save_failed_event;
	private static Action<SaveHandle, object> s_load_completed_event;
	private static Action<SaveHandle, SaveException> s_load_failed_event;
	private static Action<SaveHandle> s_delete_completed_event;
	private static Action<SaveHandle, SaveException> s_delete_failed_event;

	private static bool s_initialized = false;
	private static MonoBehaviour s_coroutine_object;
	private static string s_encryption_key = "YOUR_SAVE_ENCRYPTION_KEY";

	private class CoroutineHost : MonoBehaviour
	{
	}

	/// <summary>
	/// Whether or not the save thread is executing jobs
	/// </summary>
	public static bool IsSaveThreadWorking
	{
		get { return SaveThread.IsWorking; }
	}

	/// <summary>
	/// The encryption key to use when encrypting GameState.
	/// </summary>
	public static string SaveEncryptionKey
	{
		get
		{
			return s_encryption_key;
		}
		set
		{
			s_encryption_key = value;
		}
	}

	/// <summary>
	/// The default save directory where save files are written and loaded from.
	/// For this device, this directory may be inside protected storage.
	/// </summary>
	public static string DefaultSaveDirectory
	{
		get
		{
			string internal_storage_path = DeviceUtilities.get_internal_storage_path();
			// A null or empty internal storage path falls back to Application.persistentDataPath.
			if (!string.IsNullOrEmpty(internal_storage_path))
			{
				return internal_storage_path;
			}
			else
			{
				return Application.persistentDataPath;
			}
		}
	}

	/// <summary>
	/// Returns the MonoBehaviour used to run coroutines internally inside of the save system.
	/// Don't call this unless you know what you are doing.
	/// </summary>
	private static MonoBehaviour CoroutineObject
	{
		get
		{
			// Unity's == treats a destroyed host as null, so a replacement is created on the next
			// use. DontDestroyOnLoad keeps running coroutines alive across scene loads.
			if (s_coroutine_object == null)
			{
				var gameObject = new GameObject(COROUTINE_OBJECT_NAME);
				s_coroutine_object = gameObject.AddComponent<CoroutineHost>();
				UnityEngine.Object.DontDestroyOnLoad(gameObject);
			}
			return s_coroutine_object;
		}
	}

	/// <summary>
	/// Saves obj to the filename file in the default save directory.
	/// Assumes that filename is safe to use on the device as is.
	/// Returns a SaveHandle that can be used to listen for completion and failures.
	///
	/// This can retain a reference to obj.
	/// </summary>
	public static SaveHandle save_default_file(DefaultSaveFile obj, string filename)
	{
		try_init();
		SaveHandle handle = new SaveHandle();
		// StartCoroutine runs save_coroutine up to its first yield, so pre_save and formatting
		// happen inside this call. Events fire at the end of the frame at the earliest.
		CoroutineObject.StartCoroutine(save_coroutine(handle, obj, DefaultSaveFormatterBinary.Default, new FileSystemDataTarget(filename)));
		return handle;
	}

	/// <summary>
	/// Loads the DefaultSaveFile from the filename file in the default save directory.
	/// Assumes that filename is safe to use on the device as is.
	/// Returns a SaveHandle that can be used to listen for completion and failures and get the loaded object.
	/// </summary>
	public static SaveHandle load_default_file(string filename)
	{
		try_init();
		SaveHandle handle = new SaveHandle();
		// load_coroutine yields first, so no reading happens until the end of the frame.
		CoroutineObject.StartCoroutine(load_coroutine(handle, new FileSystemDataSource<DefaultSaveFile>(filename), DefaultSaveFormatterBinary.Default));
		return handle;
	}

	/// <summary>
	/// Blocking version of save_default_file.
	/// Saves synchronously and throws an exception on failure.
	/// </summary>
	public static void save_default_file_blocking(DefaultSaveFile obj, string filename)
	{
		try_init();
		save_blocking(obj, DefaultSaveFormatterBinary.Default, new FileSystemDataTarget(filename));
	}

	/// <summary>
	/// Blocking version of load_default_file.
	/// Loads synchronously and throws an exception if there's an error or otherwise returns the loaded object.
	/// </summary>
	public static DefaultSaveFile load_default_file_blocking(string filename)
	{
		try_init();
		return load_blocking(new FileSystemDataSource<DefaultSaveFile>(filename), DefaultSaveFormatterBinary.Default);
	}

	/// <summary>
	/// Saves obj to the target target, using formatter to convert obj to raw bytes.
	/// Returns a SaveHandle that can be used to listen for completion, failures, and other events.
	///
	/// This can retain a reference to obj and is the main public facing method.
	/// </summary>
	public static SaveHandle save<T>(T obj, ISaveDataFormatter<T> formatter, ISaveDataTarget target) where T : class
	{
		try_init();
		SaveHandle handle = new SaveHandle();
		CoroutineObject.StartCoroutine(save_coroutine(handle, obj, formatter, target));
		return handle;
	}

	/// <summary>
	/// Loads raw bytes from the ISaveDataSource source and then uses formatter to unformat the loaded data into an object who's type is T.
	/// Returns a SaveHandle that can be used to listen for completion, failures, and other events.
	///
	/// Models the behavior of save on the success and failure paths.
	/// </summary>
	public static SaveHandle load<T>(ISaveDataSource<T> source, ISaveDataFormatter<T> formatter) where T : class
	{
		try_init();
		SaveHandle handle = new SaveHandle();
		CoroutineObject.StartCoroutine(load_coroutine(handle, source, formatter));
		return handle;
	}

	/// <summary>
	/// Deletes save data from the target target.
	/// Returns a SaveHandle that can be used to listen for completion, failures, and other events.
	/// </summary>
	public static SaveHandle delete(ISaveDataTarget target)
	{
		try_init();
		SaveHandle handle = new SaveHandle();
		CoroutineObject.StartCoroutine(delete_coroutine(handle, target));
		return handle;
	}

	/// <summary>
	/// Saves obj to the ISaveDataTargetSynchronous target, using formatter to convert obj to raw bytes.
	/// Throws exceptions on failure.
	/// </summary>
	public static void save_blocking<T>(T obj, ISaveDataFormatter<T> formatter, ISaveDataTargetSynchronous target) where T : class
	{
		try_init();
		// Waiting here keeps this write from interleaving with jobs the save thread is still
		// running.
		block_until_save_thread_is_idle();
		SaveHandle save_handle = new SaveHandle();

		ISaveFile save_file = obj as ISaveFile;
		byte[] data = null;
		try
		{
			if (save_file != null)
			{
				save_file.pre_save();
			}
			data = formatter.format(obj);
			if (data == null)
			{
				throw new System.NullReferenceException("ISaveDataFormatter<T> illegally returned a null object");
			}
		}
		catch (Exception ex)
		{
			invoke_save_failed_event(save_handle, "SaveManager failed to format save data while saving", ex);
			// The blocking versions both raise the failure event and rethrow to the caller.
			throw; // Retain stack trace
		}

		// No need to wait for the end of the frame here as these are the blocking versions
		try
		{
			target.save_bytes_blocking(data);
		}
		catch (Exception ex)
		{
			invoke_save_failed_event(save_handle, "SaveManager failed to write formatted save data to the target", ex);
			throw; // Retain stack trace
		}

		// post_save runs only after a successful write. If formatting or writing throws, pre_save
		// may have run without a matching post_save.
		if (save_file != null)
		{
			save_file.post_save();
		}

		invoke_save_completed_event(save_handle);
	}

	/// <summary>
	/// Loads an object from the ISaveDataSourceSynchronous source, using formatter to convert the raw bytes into an object of type T.
	/// Throws exceptions on failure.
	/// </summary>
	public static T load_blocking<T>(ISaveDataSourceSynchronous<T> source, ISaveDataFormatter<T> formatter) where T : class
	{
		try_init();
		block_until_save_thread_is_idle();
		SaveHandle save_handle = new SaveHandle();

		// No need to wait for the end of the frame here as these are the blocking versions
		byte[] raw_data = null;
		ISaveDataFormatter<T> formatter_override = formatter;
		try
		{
			// The source may replace the formatter through the ref parameter; null means the
			// original formatter is used.
			source.request_data_blocking(out raw_data, ref formatter_override);
			if (raw_data == null)
			{
				throw new System.NullReferenceException("load_blocking's ISaveDataSourceSynchronous returned null data");
			}
		}
		catch (Exception ex)
		{
			invoke_load_failed_event(save_handle, "SaveManager failed to load data from its source", ex);
			throw; // Retain stack trace
		}

		// Use formatter if not override was passed back
		if (formatter_override == null)
		{
			formatter_override = formatter;
		}

		T result = default(T);
		try
		{
			result = formatter_override.unformat(raw_data);
			if (result == null)
			{
				throw new System.NullReferenceException("load_blocking's formatter illegally returned a null object");
			}

			// Give the object a called with post_load if it wants it
			ISaveFile save_file = result as ISaveFile;
			if (save_file != null)
			{
				// An exception from post_load is reported as an unformat failure.
				save_file.post_load();
			}
		}
		catch (Exception ex)
		{
			invoke_load_failed_event(save_handle, "SaveManager failed to unformat save data when loading", ex);
			throw; // Retain stack trace
		}

		invoke_load_completed_event(save_handle, result);
		return result;
	}

	/// <summary>
	/// Deletes save data from the target target.
	/// Reports failures through OnDeleteFailed.
	/// </summary>
	public static void delete_blocking(ISaveDataTargetSynchronous target)
	{
		try_init();
		block_until_save_thread_is_idle();
		SaveHandle save_handle = new SaveHandle();

		try
		{
			target.delete_target_blocking();
		}
		catch (Exception ex)
		{
			invoke_delete_failed_event(save_handle, "SaveManager failed to delete save file", ex);
			// Unlike save_blocking and load_blocking, this returns normally after raising
			// OnDeleteFailed.
			return;
		}

		invoke_delete_completed_event(save_handle);
	}

	/// <summary>
	/// Starts a coroutine on the coroutine object for save and load purposes.
	/// </summary>
	public static Coroutine start_wrapped_coroutine(CoroutineThrowable throwable)
	{
		// Exceptions from the wrapped routine are captured in throwable.CoroutineException instead
		// of ending the caller's coroutine.
		return CoroutineObject.StartCoroutine(throwable.coroutine());
	}

	/// <summary>
	/// Returns a path to the file_name in the default save directory.
	/// </summary>
	public static string get_default_path(string file_name)
	{
		return System.IO.Path.Combine(DefaultSaveDirectory, file_name);
	}

	private static void try_init()
	{
		if (!s_initialized)
		{
			// The first SaveManager call fixes which thread id is handed over; later calls from
			// other threads don't change it.
			SaveThread.initialize(Thread.CurrentThread.ManagedThreadId);
			s_initialized = true;
		}
	}

	private static IEnumerator save_coroutine<T>(SaveHandle handle, T obj, ISaveDataFormatter<T> formatter, ISaveDataTarget target) where T : class
	{
		// Convince the object to serialize itself if it can
		ISaveFile save_file = obj as ISaveFile;
		byte[] bytes = null;
		System.Exception formatter_exception = null;
		try
		{
			if (save_file != null)
			{
				save_file.pre_save();
			}
			bytes = formatter.format(obj);
			if (bytes == null)
			{
				throw new System.NullReferenceException("save_coroutine's formatter illegally returned a null object");
			}
		}
		catch (Exception ex)
		{
			formatter_exception = ex;
		}
		// Formatting errors are held past this yield, so failure events fire on the same
		// end-of-frame schedule as success.
		yield return new WaitForEndOfFrame();

		// Check for exceptions back on the main thread
		if (formatter_exception != null)
		{
			invoke_save_failed_event(handle, "SaveManager failed to format save data while saving", formatter_exception);
			yield break;
		}

		// Use target to save the bytes to where they need to be
		CoroutineThrowable save_coroutine = new CoroutineThrowable(target.save_bytes(bytes));
		// Yielding on the wrapped coroutine waits for save_bytes to finish before the result is
		// checked.
		yield return start_wrapped_coroutine(save_coroutine);
		if (save_coroutine.CoroutineException != null)
		{
			invoke_save_failed_event(handle, "SaveManager failed to write formatted save data to the target", save_coroutine.CoroutineException);
			yield break;
		}

		// Give the object a callback
		if (save_file != null)
		{
			save_file.post_save();
		}

		invoke_save_completed_event(handle);
	}

	private static IEnumerator load_coroutine<T>(SaveHandle handle, ISaveDataSource<T> source, ISaveDataFormatter<T> formatter) where T : class
	{
		// Yield to mimic what the blocking version will do
		yield return new WaitForEndOfFrame();

		// Use the source source to read the bytes from disk and then convert them into an object using formatter
		var source_params = new SaveDataSourceParams<T>();
		// Preset so the source can leave it untouched or swap in its own formatter.
		source_params.Formatter = formatter;
		CoroutineThrowable load_coroutine = new CoroutineThrowable(source.request_data(source_params));
		yield return start_wrapped_coroutine(load_coroutine);
		Exception load_exception = load_coroutine.CoroutineException;

		try
		{
			// When the source threw, that exception is kept; null data counts as an error only if
			// there was no exception.
			if (load_exception == null && source_params.Data == null)
			{
				throw new System.NullReferenceException("load_coroutine's ISaveDataSource returned null data");
			}
		}
		catch (Exception ex)
		{
			load_exception = ex;
		}

		// Check for errors back on the main thread
		if (load_exception != null)
		{
			invoke_load_failed_event(handle, "SaveManager failed to load data from its source", load_exception);
			yield break;
		}

		// Use the formatter override if it isn't nil
		ISaveDataFormatter<T> formatter_override = source_params.Formatter;
		if (formatter_override == null)
		{
			formatter_override = formatter;
		}

		System.Exception formatter_exception = null;
		T loaded_object = default(T);
		try
		{
			// Bytes were restored, now format them
			loaded_object = formatter_override.unformat(source_params.Data);
			if (loaded_object == null)
			{
				throw new System.NullReferenceException("load_coroutine's formatter illegally returned a null object");
			}

			ISaveFile save_file = loaded_object as ISaveFile;
			if (save_file != null)
			{
				save_file.post_load();
			}
		}
		catch (Exception ex)
		{
			formatter_exception = ex;
		}

		// Check for errors back on the main thread
		if (formatter_exception != null)
		{
			invoke_load_failed_event(handle, "SaveManager failed to unformat save data when loading", formatter_exception);
			yield break;
		}

		invoke_load_completed_event(handle, loaded_object);
	}

	private static IEnumerator delete_coroutine(SaveHandle handle, ISaveDataTarget target)
	{
		// Yield to mimic what the blocking version will do
		yield return new WaitForEndOfFrame();

		CoroutineThrowable delete_coroutine = new CoroutineThrowable(target.delete_target());
		yield return start_wrapped_coroutine(delete_coroutine);

		Exception delete_exception = null;
		if (delete_coroutine.CoroutineException != null)
		{
			delete_exception = delete_coroutine.CoroutineException;
		}

		// Check for errors back on the main thread
		if (delete_exception != null)
		{
			invoke_delete_failed_event(handle, "SaveManager failed to delete save file", delete_exception);
			yield break;
		}

		invoke_delete_completed_event(handle);
	}

	// Handle event invocation
	private static void invoke_save_completed_event(SaveHandle handle)
	{
		if (s_save_completed_event != null)
		{
			s_save_completed_event(handle);
		}
	}

	private static void invoke_save_failed_event(SaveHandle handle, string message, Exception ex)
	{
		if (s_save_failed_event != null)
		{
			// The original exception becomes the inner exception. The wrapper is built only when
			// someone is listening.
			SaveException save_ex = new SaveException(message, ex);
			s_save_failed_event(handle, save_ex);
		}
	}

	private static void invoke_load_completed_event(SaveHandle handle, object obj)
	{
		if (s_load_completed_event != null)
		{
			s_load_completed_event(handle, obj);
		}
	}

	private static void invoke_load_failed_event(SaveHandle handle, string message, Exception ex)
	{
		if (s_load_failed_event != null)
		{
			SaveException save_ex = new SaveException(message, ex);
			s_load_failed_event(handle, save_ex);
		}
	}


	private static void invoke_delete_completed_event(SaveHandle handle)
	{
		if (s_delete_completed_event != null)
		{
			s_delete_completed_event(handle);
		}
	}

	private static void invoke_delete_failed_event(SaveHandle handle, string message, Exception ex)
	{
		if (s_delete_failed_event != null)
		{
			SaveException save_ex = new SaveException(message, ex);
			s_delete_failed_event(handle, save_ex);
		}
	}

	private static void block_until_save_thread_is_idle()
	{
		// Don't bother waiting if SaveThread is unitialized, it doesn't contain any work
		if (!DralaZa.SaveThread.IsAlive)
		{
			return;
		}

		// In theory the save thread won't be executing jobs on the main thread, but if it is we don't want to use more cycles
		while (SaveThread.IsWorking)
		{
			// Spinlock but don't hammering the main thread queries more than we need to
			// We are tuning against the save thread only, not the time the jobs spend waiting to execute,
			// if we were we would put a Thread.Sleep here
		}
	}
}
