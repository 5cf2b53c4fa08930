/*
 * Sets up the Leanplum SDK, starts a session with a device id and core user attributes, and passes
 * its callbacks on to the rest of the game. When the SDK reports that variables changed with no
 * downloads pending, a comma-separated A/B variable fills the set of disabled event names, and
 * then OnDownloadsFinished subscribers run. The state, pause and user-attribute calls do nothing
 * until initialize has set Initialized, so initialize must run first. The static half walks the
 * public static fields of ABVariables by reflection, reads each variable's Name, value and
 * RawValue, and packs them into size-limited JSON chunks for metrics events or file export.
 */
using System.Text;
using System.Collections.Generic;
using System.Reflection;
using System;

/// <summary>
/// This class will initialize Leanplum and manage our connection to it.
/// </summary>
public class ABTestManager : Singleton<ABTestManager>
{
	/// <summary>
	/// Attribute names sent with Start; the save key is the PlayerPrefs slot that holds the version
	/// recorded on the very first run.
	/// </summary>
	private const string PLATFORM_ATTRIBUTE_KEY = "platform";
	private const string CURRENT_VERSION_ATTRIBUTE_KEY = "current_version";
	private const string FIRST_RUN_VERSION_ATTRIBUTE_KEY = "first_run_version";
	private const string FIRST_RUN_VERSION_ATTRIBUTE_SAVE_KEY = "CT.Leanplum.FirstRunVersion";

	/// <summary>
	/// Static backing delegate, so handlers can subscribe before or after the singleton is built;
	/// it is invoked only from the no-downloads-pending listener.
	/// </summary>
	private static Action s_on_downloads_finished = null;
	
	public static event Action OnDownloadsFinished
	{
		add
		{
			s_on_downloads_finished += value;
		}

		remove
		{
			s_on_downloads_finished -= value;
		}
	}

	/// <summary>
	/// Set only at the end of initialize; it blocks a second initialization and gates the
	/// forwarding calls below.
	/// </summary>
	public bool Initialized { get; private set; }

	/// <summary>
	/// Filled from the disabled-events variable; names are only ever added, so once an event is
	/// disabled it stays disabled for this instance.
	/// </summary>
	private HashSet<string> m_disabled_event_names = new HashSet<string>();

	// Use this for initialization.
	public ABTestManager()
	{
		// Runs at construction, so the SDK implementation is installed before any Var is defined
		// or Start is called.
		set_leanplum_sdk();
	}
	
	/// <summary>
	/// ABVariables.initialize runs before any SDK setup; the app version, device id and app keys
	/// are set before Start, and the listeners are attached after Start.
	/// </summary>
	public void initialize(string advertiser_id, Dictionary<string, object> attributes = null)
	{
		// A repeat call returns at once, so the listeners are never attached twice.
		if (Initialized)
		{
			return;
		}

		ABVariables.initialize();

		LeanplumSDK.Leanplum.SetAppVersion(AppInfo.Instance.Version.ToString());
		// With ad tracking off, the system device identifier is used in place of the advertiser
		// id.
		string device_id = DeviceUtilities.IsAdTrackingEnabled ? advertiser_id : DeviceUtilities.get_system_info_device_unique_identifier();
		LeanplumSDK.Leanplum.SetDeviceId(device_id);
		
		// Debug builds use the development key, and other builds use the production key.
		if (UnityEngine.Debug.isDebugBuild)
		{
			LeanplumSDK.Leanplum.SetAppIdForDevelopmentMode(AppIDs.LeanPlumID, AppIDs.LeanPlumDevelopmentKey);
		}
		else
		{
			LeanplumSDK.Leanplum.SetAppIdForProductionMode(AppIDs.LeanPlumID, AppIDs.LeanPlumProductionKey);
		}

		attributes = setup_core_user_attributes(attributes);

		// Under automation the advertiser id is also passed to Start along with the attributes.
		if (Automation.Instance.IsEnabled)
		{
			LeanplumSDK.Leanplum.Start(advertiser_id, attributes);
		}
		else
		{
			LeanplumSDK.Leanplum.Start(attributes);
		}
		
		LeanplumSDK.Leanplum.VariablesChangedAndNoDownloadsPending += on_variables_changed_and_no_downloads_pending_listener;
		LeanplumSDK.Leanplum.VariablesChanged += on_variables_changed_listener;
		LeanplumSDK.Leanplum.Started += on_started_listener;
		Initialized = true;
	}

	/// <summary>
	/// Leaves an SDK that is already set in place; otherwise it assigns the Android SDK and the
	/// socket utilities together.
	/// </summary>
	private void set_leanplum_sdk()
	{
		if (LeanplumSDK.LeanplumFactory.SDK != null)
		{
			return;
		}

		LeanplumSDK.LeanplumFactory.SDK = new LeanplumSDK.LeanplumAndroid();
		LeanplumSDK.SocketUtilsFactory.Utils = new LeanplumSDK.SocketUtils();
	}

	/// <summary>
	/// Returns the given dictionary, or a new one when it is null, with the three core keys added;
	/// these overwrite any caller values under the same keys.
	/// </summary>
	private Dictionary<string, object> setup_core_user_attributes(Dictionary<string, object> attributes)
	{
		if (attributes == null)
		{
			attributes = new Dictionary<string, object>();
		}

		// The version is stored only when no value exists, so first_run_version stays fixed across
		// updates while current_version follows the build. Example: first run at 1.2, then an
		// update to 1.3, gives 1.2 and 1.3.
		if (!UnityEngine.PlayerPrefs.HasKey(FIRST_RUN_VERSION_ATTRIBUTE_SAVE_KEY))
		{
			UnityEngine.PlayerPrefs.SetFloat(FIRST_RUN_VERSION_ATTRIBUTE_SAVE_KEY, AppInfo.Instance.Version);
			UnityEngine.PlayerPrefs.Save();
		}

		attributes[FIRST_RUN_VERSION_ATTRIBUTE_KEY] = UnityEngine.PlayerPrefs.GetFloat(FIRST_RUN_VERSION_ATTRIBUTE_SAVE_KEY);
		attributes[CURRENT_VERSION_ATTRIBUTE_KEY] = AppInfo.Instance.Version;
		attributes[PLATFORM_ATTRIBUTE_KEY] = get_platform_attribute();

		return attributes;
	}

	public void set_user_attributes(Dictionary<string, object> attributes)
	{
		if (Initialized)
		{
			LeanplumSDK.Leanplum.SetUserAttributes(attributes);
		}
	}

	public void set_user_id(string user_id)
	{
		// The content update follows the id change, so that variables are requested again for the
		// new user.
		LeanplumSDK.Leanplum.SetUserId(user_id);
		LeanplumSDK.Leanplum.ForceContentUpdate();
	}

	public void set_network_timeout(int start_timeout_seconds, int download_timeout_seconds)
	{
		LeanplumSDK.Leanplum.SetNetworkTimeout(start_timeout_seconds, download_timeout_seconds);
	}

	/// <summary>
	/// The editor always reports Standalone, Android splits into Amazon or GooglePlay, and any
	/// other platform uses its enum name.
	/// </summary>
	private string get_platform_attribute()
	{
		if (UnityEngine.Application.isEditor)
		{
			return "Standalone";
		}

		if (Platforms.platform == Platform.Android)
		{
			if (Platforms.IsAmazon)
			{
				return "Amazon";
			}

			return "GooglePlay";
		}
		else
		{
			return Platforms.platform.ToString();
		}
	}

	/// <summary>
	/// Disabled events are refreshed before subscribers are notified, so handlers already see the
	/// updated set.
	/// </summary>
	private void on_variables_changed_and_no_downloads_pending_listener()
	{
		check_for_disabled_events();

		if (s_on_downloads_finished != null)
		{
			s_on_downloads_finished();
		}
	}

	/// <summary>
	/// Example: "a,,b" splits into "a", "", "b"; the empty entry is skipped, so a and b are added.
	/// Entries are not trimmed, so "a, b" adds " b" with its leading space.
	/// </summary>
	private void check_for_disabled_events()
	{
		string disabled_events = ABVariables.LEANPLUM_DISABLED_EVENTS.Value;

		if (!string.IsNullOrEmpty(disabled_events))
		{
			string[] event_names = disabled_events.Split(',');
			
			foreach (string name in event_names)
			{
				if (!string.IsNullOrEmpty(name))
				{
					m_disabled_event_names.Add(name);
				}
			}
		}
	}

	/// <summary>
	/// Each variables-changed callback adds a handler to Metrics.OnInitializedEvent; the variable
	/// dump is sent when that event fires.
	/// </summary>
	private void on_variables_changed_listener()
	{
		Metrics.OnInitializedEvent += metrics_on_initialized_listener;
	}

	private void metrics_on_initialized_listener()
	{
		// Dashboard values are split into JSON chunks of at most 1400 characters, and each chunk
		// is sent as its own vital ABTest metric event.
		List<string> output = get_all_variables_as_json(1400, true);
		foreach (string json in output)
		{
			MetricEventData event_data = new MetricEventData(
				"Variables",
				"ABTest",
				new Dictionary<string, string>
				{
					{ "AdditionalData", json }
				}
			);
			Metrics.track_event(event_data, MetricsLevel.Vital);
		}
	}

	/// <summary>
	/// A name counts as enabled unless the disabled-events variable has listed it.
	/// </summary>
	public bool is_event_enabled(string event_name)
	{
		if (m_disabled_event_names != null)
		{
			return !m_disabled_event_names.Contains(event_name);
		}

		return true;
	}

	private void on_started_listener(bool success)
	{
	}

	public void advance_to_state(string state_name)
	{
		if (Initialized)
		{
			LeanplumSDK.Leanplum.AdvanceTo(state_name);
		}
	}

	public void advance_to_state(string state_name, Dictionary<string, object> parameters)
	{
		if (Initialized)
		{
			LeanplumSDK.Leanplum.AdvanceTo(state_name, parameters);
		}
	}

	public void advance_to_state(string state_name, string info)
	{
		if (Initialized)
		{
			LeanplumSDK.Leanplum.AdvanceTo(state_name, info);
		}
	}

	public void advance_to_state(string state_name, string info, Dictionary<string, object> parameters)
	{
		if (Initialized)
		{
			LeanplumSDK.Leanplum.AdvanceTo(state_name, info, parameters);
		}
	}

	public void begin_pause_state()
	{
		if (Initialized)
		{
			LeanplumSDK.Leanplum.PauseState();
		}
	}


	public void end_pause_state()
	{
		if (Initialized)
		{
			LeanplumSDK.Leanplum.ResumeState();
		}
	}

	/// <summary>
	/// One variable read by reflection: LocalName is the ABVariables field name, LeanplumName the
	/// variable's Name, Value its parsed value (or its comma string for arrays), and RawValue the
	/// SDK value or the default.
	/// </summary>
	public class ABVariableData
	{
		public object Value = null;
		public object RawValue = null;
		public string LeanplumName = string.Empty;
		public string LocalName = string.Empty;

		public ABVariableData(string local_name)
		{
			LocalName = local_name;
		}

		public override string ToString()
		{
			return string.Format("LocalName: {0}, LeanplumName: {1}, Value: {2}, RawValue: {3}", LocalName, LeanplumName, Value, RawValue);
		}
	}

	/// <summary>
	/// Null fields are skipped. Collection fields are walked element by element, using only the
	/// values of a dictionary. Any other field is recorded when it derives from ABVariable&lt;&gt;
	/// or ABVariableArray&lt;&gt;. Any exception ends the scan and returns whatever was collected
	/// up to that point.
	/// </summary>
	public static List<ABVariableData> get_all_ab_variable_data()
	{
		var info = new List<ABVariableData>();

		try
		{
			const BindingFlags search_flags = BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static;
			FieldInfo[] fields = typeof(ABVariables).GetFields(search_flags);

			foreach (FieldInfo field_info in fields)
			{
				object field_value = field_info.GetValue(null);
				if (field_value == null)
				{
					continue;
				}

				// Collections are checked first; a string field is also enumerable, but its chars
				// match neither variable type and are skipped.
				bool is_enumerable = is_assignable_to_generic_type(field_info.FieldType, typeof(IEnumerable<>));
				if (is_enumerable)
				{
					var iterable = field_value as System.Collections.IEnumerable;
					if (iterable != null)
					{
						var dict = field_value as System.Collections.IDictionary;
						if (dict != null)
						{
							iterable = dict.Values;
						}

						foreach (object inner_variable in iterable)
						{
							// Array elements pass is_array, so their UnparsedValue string is read
							// in place of the typed array.
							bool is_array_type = is_assignable_to_generic_type(inner_variable.GetType(), typeof(ABVariableArray<>));
							if (is_array_type)
							{
								parse_ab_variable_info(inner_variable, field_info.Name, info, true);
							}
							else
							{
								var variable_base = inner_variable as ABVariableBase;
								if (variable_base != null)
								{
									parse_ab_variable_info(variable_base, field_info.Name, info);
								}
							}
						}
					}
				}
				else
				{
					bool is_ab_variable = is_assignable_to_generic_type(field_info.FieldType, typeof(ABVariable<>));
					if (is_ab_variable)
					{
						parse_ab_variable_info(field_value, field_info.Name, info);
						continue;
					}

					bool is_ab_array = is_assignable_to_generic_type(field_info.FieldType, typeof(ABVariableArray<>));
					if (is_ab_array)
					{
						parse_ab_variable_info(field_value, field_info.Name, info, true);
						continue;
					}
				}
			}
		}
		catch (Exception)
		{
		}

		return info;
	}

	/// <summary>
	/// Looks the property up as public or non-public, calls its getter, and returns null when the
	/// property or getter is missing.
	/// </summary>
	private static object get_property_value(object ab_variable_obj, string field_name, string property_name)
	{
		const BindingFlags search_flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		var property_info = ab_variable_obj.GetType().GetProperty(property_name, search_flags);
		if (property_info == null)
		{
			return null;
		}

		object property_value = null;
		MethodInfo getter_method_info = property_info.GetGetMethod(true);
		if (getter_method_info != null)
		{
			property_value = getter_method_info.Invoke(ab_variable_obj, null);
		}

		if (property_value == null)
		{
			return null;
		}

		return property_value;
	}

	/// <summary>
	/// An entry is added only when Name is non-empty and both values are non-null; otherwise the
	/// variable is dropped without notice.
	/// </summary>
	private static void parse_ab_variable_info(object ab_variable_obj, string field_name, List<ABVariableData> all_variable_data, bool is_array = false)
	{
		var instance = new ABVariableData(field_name);

		instance.LeanplumName = get_property_value(ab_variable_obj, field_name, "Name") as string;
		if (string.IsNullOrEmpty(instance.LeanplumName))
		{
			return;
		}

		instance.Value = get_property_value(ab_variable_obj, field_name, is_array?"UnparsedValue":"Value");
		if (instance.Value == null)
		{
			return;
		}

		instance.RawValue = get_property_value(ab_variable_obj, field_name, "RawValue");
		if (instance.RawValue == null)
		{
			return;
		}

		all_variable_data.Add(instance);
	}

	public static void debug_log_variable_values()
	{
		var unparsed_value_output = new System.Text.StringBuilder();

		var all_variables = get_all_ab_variable_data();
		foreach (ABVariableData variable_data in all_variables)
		{
			unparsed_value_output.Append(variable_data.LocalName + " = " + variable_data.LeanplumName + ": " + Metrics.object_to_formatted_json_string(variable_data.Value, string.Empty) + "\n");
		}
	}

	/// <summary>
	/// Each pair is budgeted at its length plus 3, and a pair over the limit on its own is dropped.
	/// Example with limit 20: pairs of 10 and 8 characters cost 13 and 11. The first is appended
	/// with a comma, giving length 11. Since 11+11 &gt; 20, {first} is emitted and the second pair
	/// starts a new chunk.
	/// </summary>
	public static List<string> get_all_variables_as_json(int character_limit = int.MaxValue, bool use_dashboard_values = true)
	{
		var all_variables = get_all_ab_variable_data();

		var output = new List<string>();
		var current_output = new StringBuilder();
		foreach (ABVariableData variable in all_variables)
		{
			string encoded_key_string = JSONUtility.encode_json(variable.LeanplumName);
			string encoded_val_string;
			
			// RawValue is the SDK value or default and ignores file and debug overrides; Value
			// reflects them.
			if (use_dashboard_values)
			{
				encoded_val_string = JSONUtility.encode_json(variable.RawValue);
			}
			else
			{
				encoded_val_string = JSONUtility.encode_json(variable.Value);
			}

			string json_encoded_pair = $"{encoded_key_string}:{encoded_val_string}";

			// Add 3 to allow for the '{}' brackets and ',' characters.
			int json_encoded_pair_total_length = json_encoded_pair.Length + 3;
			if (json_encoded_pair_total_length > character_limit)
			{
				continue;
			}

			if (current_output.Length + json_encoded_pair_total_length <= character_limit)
			{
				current_output.Append(json_encoded_pair);
				current_output.Append(",");
			}
			else
			{
				if( current_output.Length > 0 )
				{
					// remove last comma
					current_output.Length--;
				}

				output.Add("{" + current_output.ToString() + "}");
				current_output.Length = 0;
				current_output.Append(json_encoded_pair);
				current_output.Append(",");
			}
		}

		// Flushes the last partial chunk; with no variables, the result is an empty list.
		if (current_output.Length > 0)
		{
			// remove last comma
			current_output.Length--;

			output.Add("{" + current_output.ToString() + "}");
		}

		return output;
	}

	// Function to determine if given type is assignable to the generic type.
	public static bool is_assignable_to_generic_type(Type given_type, Type generic_type)
	{
		Type[] interface_types = given_type.GetInterfaces();

		foreach (Type it in interface_types)
		{
			if (it.IsGenericType && it.GetGenericTypeDefinition() == generic_type)
			{
				return true;
			}
		}

		if (given_type.IsGenericType && given_type.GetGenericTypeDefinition() == generic_type)
		{
			return true;
		}

		Type base_type = given_type.BaseType;
		if (base_type == null)
		{
			return false;
		}

		return is_assignable_to_generic_type(base_type, generic_type);
	}

	/// <summary>
	/// Walks from type up through its bases, always adding NonPublic, and returns the first match
	/// or null. The default flags are Instance only, so public fields match only if the caller adds
	/// Public.
	/// </summary>
	public static FieldInfo get_private_field_in_hierarchy(Type type, string field_name, BindingFlags flags = BindingFlags.Instance)
	{
		FieldInfo info = null;
		for ( ; type != null; type = type.BaseType)
		{
			info = type.GetField(field_name, flags | BindingFlags.NonPublic);
			if (info != null)
			{
				break;
			}
		}

		return info;
	}
}
