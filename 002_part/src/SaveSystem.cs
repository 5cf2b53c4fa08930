using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the one save file. Static accessors find the scene object named "SaveSystem" on first use
/// and go through it.
/// </summary>
public class SaveSystem : MonoBehaviour {
	#region CONSTANTS
	private const string PRITEZA_SAVE_FILE_NAME = "PritezaSave";
	private const string ENCRYPTION_KEY = "YOUR_SAVE_ENCRYPTION_KEY";

	const float ONE_OVER_32f = 1f / 32f;
	#endregion

	#region PRIVATE MEMBERS
	static private SaveSystem s_instance;
	static private string s_save_file_name;

	private DefaultSaveFile m_save_file;
	static private bool s_autosave_enabled = true;
	static private float s_autosave_interval_seconds = 60f;
	#endregion

	#region PROPERTIES
	public static bool IsInitialized {
		get {
			return (Instance != null);
		}
	}

	public static string SaveFileName {
		get {
			if (string.IsNullOrEmpty(s_save_file_name)) {
				s_save_file_name = PRITEZA_SAVE_FILE_NAME;
			}

			return s_save_file_name;
		}
	}

	/// <summary>
	/// The first access finds the object, sets the key, loads the file, then starts autosave. The
	/// key is set before loading because loading decrypts with it.
	/// </summary>
	public static SaveSystem Instance {
		get {
			if (s_instance == null) {
				GameObject save_system_obj = GameObject.Find("SaveSystem");
				s_instance = save_system_obj.GetComponent<SaveSystem>();

				SaveManager.SaveEncryptionKey = ENCRYPTION_KEY;

				s_instance.load_game_state();

				if (s_autosave_enabled && s_instance != null) {
					s_instance.StartCoroutine(save_to_file_coroutine());
				}
			}

			return s_instance;
		}
	}
	#endregion

	#region METHODS
	/// <summary>
	/// s_instance is only assigned lazily in Instance, so a duplicate is destroyed only if
	/// something has already accessed Instance before this Awake runs.
	/// </summary>
	void Awake() {
		if (s_instance != null && s_instance != this) {
			GameObject.Destroy(this.gameObject);
			return;
		}
	}

	/// <summary>
	/// The timer keeps adding frame time while the file is unmodified. After 90 s idle with a 60 s
	/// interval, the first change is saved at the next frame end. The loop exits the first frame
	/// s_autosave_enabled is false.
	/// </summary>
	static private IEnumerator save_to_file_coroutine() {
		float save_timer = 0;
		while (s_autosave_enabled) {
			save_timer += Time.deltaTime;
			if (Instance.m_save_file.Modified && save_timer >= s_autosave_interval_seconds) {
				save_timer = 0;
				save_game_state();
			}

			yield return new WaitForEndOfFrame();
		}
	}

	void load_game_state() {
		load_game_state(SaveFileName);
	}

	//just loads the save file.  must call SaveSystem's load_player_data or whatever before 
	//playing with the save system values.
	public void load_game_state(string file_name) {
		CodeProfiler.start_trace();
		
		// Any load failure falls back to an empty file, so m_save_file is non-null after this
		// call.
		try {
			// Attempt to load/decrypt/deserialize save data using our own serializer and the default server
			//  data source.
			m_save_file = SaveManager.load_blocking<DefaultSaveFile>(new PritezaSaveDataSource(), new PritezaBinaryFormatter());
		} catch (Exception e) {
			//if we cant load a saved file, just load a new empty file
			if (!(e is PritezaSaveException_NoSaveData)) {
				Debug.LogError("SaveSystem: the save file could not be loaded, so an empty one is used: " + e);
			}

			m_save_file = new DefaultSaveFile();
		}

		// register for the applicationQuit event, since we want to save in this case regardless of any cloud
		// save support we currently offer
		SessionManager.OnApplicationQuitEvent += on_application_quit_listener;

		CodeProfiler.end_trace();
	}

	/// <summary>
	/// The backup is written on quit whether or not the file is Modified. Errors are swallowed so
	/// quitting is never interrupted.
	/// </summary>
	void on_application_quit_listener() {

		try {
			// save a copy to the backup file when we quit, this will protect against a corrupt local save file
			SaveManager.save_blocking<DefaultSaveFile>(m_save_file, new PritezaBinaryFormatter(), new PritezaSaveDataTarget(PritezaSaveHelper.SaveFileAppendixType.Tertiary));

		} catch (Exception) {
		}
	}


	static public void save_game_state() {
		save_game_state(SaveFileName);
	}

	/// <summary>
	/// Nothing is written unless the file is Modified. Write errors are swallowed and only leave
	/// the previous file on disk.
	/// </summary>
	static public void save_game_state(string file_name) {
		CodeProfiler.start_trace();

		if (Instance == null) {
			Debug.LogError("Can't save, the save system is not initialized!");
			return;
		}

		// only save to the file if we've updated
		if (Instance.m_save_file.Modified) {
			// save our SaveFile object out to a binary file
			try {
				// Attempt to save our save data (serialization + encryption) out to the default save file.
				SaveManager.save_blocking<DefaultSaveFile>(Instance.m_save_file, new PritezaBinaryFormatter(), new PritezaSaveDataTarget(file_name));
			} catch (Exception) {
			}
		}

		CodeProfiler.end_trace();
	}

	/// <summary>
	/// StopAllCoroutines stops every coroutine on this component, so only one autosave loop runs.
	/// The restarted loop begins its timer at zero.
	/// </summary>
	static public void enable_autosave(float autosave_timer) {
		if (Instance != null) {
			s_autosave_enabled = true;
			s_autosave_interval_seconds = autosave_timer;
			Instance.StopAllCoroutines();
			Instance.StartCoroutine(save_to_file_coroutine());
		}
		else {
			Debug.LogError("Save System is not initialized!");
		}
	}

	/// <summary>
	/// The running loop ends at its next frame check. Only enable_autosave starts it again.
	/// </summary>
	static public void disable_autosave() {
		s_autosave_enabled = false;
	}
	#endregion

	#region GETTERS
	/// <summary>
	/// Every getter logs and returns the caller's default when the save file can't be reached.
	/// </summary>
	static public bool get_bool(string variable_name, bool default_value = false) {
		if (Instance != null && Instance.m_save_file != null) {
			return Instance.m_save_file.get_bool(variable_name, default_value);
		}
		else {
			Debug.LogError("m_save_file is null!");
			return default_value;
		}
	}

	static public int get_int(string variable_name, int default_value = 0) {
		if (Instance != null && Instance.m_save_file != null) {
			return Instance.m_save_file.get_int(variable_name, default_value);
		}
		else {
			Debug.LogError("m_save_file is null!");
			return default_value;
		}
	}

	static public float get_float(string variable_name, float default_value) {
		if (Instance != null && Instance.m_save_file != null) {
			return Instance.m_save_file.get_float(variable_name, default_value);
		}
		else {
			Debug.LogError("m_save_file is null!");
			return default_value;
		}
	}

	static public System.Collections.BitArray get_bit_array(string prefix, int default_size, bool default_value = false) {
		if (Instance != null && Instance.m_save_file != null) {
			return Instance.m_save_file.get_bit_array(prefix, default_size, default_value);
		}
		else {
			Debug.LogError("m_save_file is null!");
			return new System.Collections.BitArray(default_size, default_value);
		}
	}

	static public string get_string(string variable_name, string default_value = "") {
		if (Instance != null && Instance.m_save_file != null) {
			return Instance.m_save_file.get_string(variable_name, default_value);
		}
		else {
			Debug.LogError("m_save_file is null!");
			return default_value;
		}
	}

	/// <summary>
	/// An empty key, a missing or non-numeric value, or a value FromBinary rejects all give
	/// default_date. Values are written by set_date.
	/// </summary>
	static public DateTime get_date(string save_key, DateTime default_date = new DateTime()) {
		if (string.IsNullOrEmpty(save_key)) {
			return default_date;
		}

		if ((Instance != null && Instance.m_save_file == null))
		{
			Debug.LogError("m_save_file is null!");
			return default_date;
		}

		// convert our save data (string) to a DateTime value
		string binary_time = Instance.m_save_file.get_string(save_key, string.Empty);
		if (string.IsNullOrEmpty(binary_time)) {
			return default_date;
		}

		long time;
		if (!long.TryParse(binary_time, out time)) {
			return default_date;
		}

		try
		{
			return DateTime.FromBinary(time);
		}
		catch (Exception) {
			// FromBinary could have thrown an exception due to the save data being malformed or the user modifying
			// their device time radically.  In both cases we want to return the passed-in default value.
		}

		return default_date;
	}
	#endregion

	#region SETTERS
	static public void set_bool(string variable_name, bool save_value) {
		if (Instance != null && Instance.m_save_file != null) {
			Instance.m_save_file.set_bool(variable_name, save_value);
		}
		else {
			Debug.LogError("m_save_file is null!");
		}
	}

	static public void set_int(string variable_name, int save_value) {
		if (Instance != null && Instance.m_save_file != null) {
			Instance.m_save_file.set_int(variable_name, save_value);
		}
		else {
			Debug.LogError("m_save_file is null!");
		}
	}

	static public void set_float(string variable_name, float save_value) {
		if (Instance != null && Instance.m_save_file != null) {
			Instance.m_save_file.set_float(variable_name, save_value);
		}
		else {
			Debug.LogError("m_save_file is null!");
		}
	}

	static public void set_bit_array(string prefix, System.Collections.BitArray bit_array) {
		if (Instance != null && Instance.m_save_file != null) {
			Instance.m_save_file.set_bit_array(prefix, bit_array);
		}
		else {
			Debug.LogError("m_save_file is null!");
		}
	}

	static public void set_string(string variable_name, string save_value) {
		if (Instance != null && Instance.m_save_file != null) {
			Instance.m_save_file.set_string(variable_name, save_value);
		}
		else {
			Debug.LogError("m_save_file is null!");
		}
	}

	/// <summary>
	/// Stored as the decimal text of ToBinary, which keeps the DateTime Kind; get_date reverses it.
	/// </summary>
	static public void set_date(string key, DateTime date) {
		// convert our DateTime (64bit) into a (binary) string representation
		set_string(key, date.ToBinary().ToString());
	}

	static public bool has_key(string key) {
		// The Unity object bool conversion is false for a null or destroyed instance.
		return Instance && Instance.m_save_file.has_key(key, DefaultSaveFile.SaveKeyType.Other);
	}

	static public bool save_system_has_key(string key) {
		return has_key(key);
	}

	/// <summary>
	/// The key is removed from both the save file and PlayerPrefs, even when no instance exists.
	/// </summary>
	static public void delete_key(string key) {
		if (Instance) {
			Instance.m_save_file.delete_key(key, DefaultSaveFile.SaveKeyType.Other);
		}

		PlayerPrefs.DeleteKey(key);
	}

	static public void delete_save_files() {
		SaveManager.delete_blocking(new PritezaSaveDataTarget());
	}

	/// <summary>
	/// Clears every PlayerPrefs key, not only save-system ones, then deletes the save files.
	/// </summary>
	static public void delete_all_save_data() {
		// If there's other stuff stored in PlayerPrefs besides save system values, we probably
		// don't want to delete them all, so have a generic call here that says we should delete
		// all that stuff.

		PlayerPrefs.DeleteAll();

		delete_save_files();
	}
	#endregion
}
