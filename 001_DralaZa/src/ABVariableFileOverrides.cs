/*
 * Loads optional A/B variable overrides once, when the singleton is built, from
 * ABTestOverrides.json in a per-platform folder named after the bundle identifier. The JSON object
 * becomes Variables. The typed getters return null when there are no overrides, the key is
 * missing, or the value does not convert. Variable constructors call these getters, and
 * export_variable_state writes current values in the same format.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;

public class ABVariableFileOverrides : Singleton<ABVariableFileOverrides>
{
	private const string FILE_NAME = "ABTestOverrides.json";

	public bool HasOverrides { get; private set; }
	public Dictionary<string, object> Variables { get; private set; }

	private static bool s_verbose_logging_enabled = true;
	public static bool VerboseLoggingEnabled
	{
		get { return s_verbose_logging_enabled; }
		set { s_verbose_logging_enabled = value; }
	}

	private string OverrideFilePath
	{
		get
		{
			return DirectoryPath + $"/{FILE_NAME}";
		}
	}

	/// <summary>
	/// Example in the editor: a dataPath of .../Proj/Assets gives .../Proj/&lt;bundle
	/// identifier&gt;.
	/// </summary>
	private string DirectoryPath
	{
		get
		{
			var directory_path = string.Empty;

			if (UnityEngine.Application.isEditor)
			{
				directory_path = Path.GetDirectoryName(UnityEngine.Application.dataPath);
			}
			else if (Platforms.platform == Platform.Android)
			{
				directory_path = "/sdcard";
			}
			else
			{
				directory_path = UnityEngine.Application.persistentDataPath;
			}

			directory_path += "/" + UnityEngine.Application.bundleIdentifier;

			return directory_path;
		}
	}

	public ABVariableFileOverrides()
	{
		Variables = new Dictionary<string, object>();

		if (File.Exists(OverrideFilePath))
		{
			read_config_file();
		}
	}	

	/// <summary>
	/// Read failures and non-object JSON are swallowed, leaving Variables empty and HasOverrides
	/// false.
	/// </summary>
	private void read_config_file()
	{
		try
		{
			var file_contents = string.Empty;
			using (var reader = new StreamReader(OverrideFilePath))
			{
				file_contents = reader.ReadToEnd();
			}

			if (!string.IsNullOrEmpty(file_contents))
			{
				var output_variants = file_contents.hash_table_from_json();

				if (output_variants != null)
				{
					Variables = output_variants.Cast<DictionaryEntry>().ToDictionary(kvp => kvp.Key as string, kvp => kvp.Value);
					HasOverrides = Variables.Count > 0;
				}
				else
				{
				}
			}
		}
		catch (Exception)
		{
		}
	}

	public int? get_int_variable_override(string variable_key)
	{
		if (!HasOverrides)
		{
			return null;
		}
		
		object output;
		if (!Variables.TryGetValue(variable_key, out output))
		{
			if (!VerboseLoggingEnabled && Automation.Instance.IsEnabled)
			{
			}

			return null;
		}

		int parsed_output;
		// The value goes through its string form, so both 5 and "5" parse, while 5.5 fails and
		// gives null.
		if (!int.TryParse(output.ToString(), out parsed_output))
		{
			return null;
		}

		return parsed_output;
	}

	public float? get_float_variable_override(string variable_key)
	{
		if (!HasOverrides)
		{
			return null;
		}
		
		object output;
		if (!Variables.TryGetValue(variable_key, out output))
		{
			if (!VerboseLoggingEnabled && Automation.Instance.IsEnabled)
			{
			}

			return null;
		}

		float parsed_output;
		// Also parses the string form, using the current culture.
		if (!float.TryParse(output.ToString(), out parsed_output))
		{
			return null;
		}

		return parsed_output;
	}

	public bool? get_bool_variable_override(string variable_key)
	{
		if (!HasOverrides)
		{
			return null;
		}
		
		object output;
		if (!Variables.TryGetValue(variable_key, out output))
		{
			if (!VerboseLoggingEnabled && Automation.Instance.IsEnabled)
			{
			}

			return null;
		}

		bool? parsed_output = null;

		// Only a real JSON boolean counts; the string "true" gives null.
		if (output is bool)
		{
			parsed_output = (bool)output;
		}
		else
		{
		}
		return parsed_output;
	}

	public string get_string_variable_override(string variable_key)
	{
		if (!HasOverrides)
		{
			return null;
		}
		
		object output;
		if (!Variables.TryGetValue(variable_key, out output))
		{
			if (!VerboseLoggingEnabled && Automation.Instance.IsEnabled)
			{
			}

			return null;
		}

		// Any value is returned as its string form, so numbers and booleans come back as text.
		return output.ToString();
	}

	// In Editor, outputs the values to <project folder's parent>/<bundle identifier>/ABTestOverrides.json
	// On Android, outputs the values to /sdcard/<bundle identifier>/ABTestOverrides.json

	// Format:
	// "other_variable_name" : "hello there"
	public string export_variable_state(string file_name = "", bool use_dashboard_values = false)
	{
		// An empty file_name writes to the override file itself, so the export is read back as
		// overrides on the next run.
		var output_file_name = string.IsNullOrEmpty(file_name) ? OverrideFilePath : DirectoryPath + "/" + file_name;

		if (!Directory.Exists(DirectoryPath))
		{
			Directory.CreateDirectory(DirectoryPath);
		}

		if (File.Exists(output_file_name))
		{
		}

		List<string> export_values;
		// Unlimited length yields at most one chunk holding every variable; use_dashboard_values
		// defaults to false here, so overridden values are exported.
		export_values = ABTestManager.get_all_variables_as_json(int.MaxValue, use_dashboard_values);
		if (export_values.Count == 0)
		{
			return string.Empty;
		}

		try
		{
			File.WriteAllText(output_file_name, JSONFormatter.format(export_values[0]));
			return output_file_name;
		}
		catch (Exception)
		{
			return string.Empty;
		}
	}
}
