/*
 * Holds the download manifest for puzzle bundles (a root name, one base record, and lists of
 * regular and special group records) and converts it to and from JSON. parse_download_info_json
 * decodes the text and expects exactly one top-level key whose value is an array of single-key
 * objects. It dispatches each object by its key to a per-record parser, sorts both group lists by
 * group number, and returns the result only if validate accepts it. serialize_data_to_json builds
 * the same shape by reflecting over public fields, so field names double as JSON keys and must
 * match the strings the parsers compare.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;

public class BundleDownloadInfo {

	/// <summary>
	/// Default for BaseInfo.base_url, and also the fixed prefix of ManifestJSONURL, which does not
	/// read the parsed base record.
	/// </summary>
	public const string BASE_DOWNLOAD_URL_PRITEZA		= "http://cdn.priteza.example/priteza/android/";
	public const string BASE_BUNDLE_NAME			= "bundle_Puzzles";
	public const string SPECIAL_BASE_BUNDLE_NAME	= "bundle_Premium";

	public const string BASE_UNITY_4_DIRECTORY		= "Unity_4_3_4/";
	public const string BASE_UNITY_5_DIRECTORY		= "Unity_5_3_3/";
	public const string BASE_JSON_NAME				= "manifest.json";

	/// <summary>
	/// Keys that wrap each record in the manifest array; serialize and parse must use the same
	/// strings, and an entry whose key matches none of them is skipped on parse.
	/// </summary>
	private const string BASE_INFO_ENCLOSURE_NAME			= "base_info";
	private const string GROUP_INFO_ENCLOSURE_NAME			= "group_info";
	private const string SPECIAL_GROUP_INFO_ENCLOSURE_NAME	= "special_group_info";

	/// <summary>
	/// Only compared in validate, where a mismatch logs a warning but does not reject the manifest.
	/// </summary>
	private const int CURRENT_JSON_FILE_VERSION = 3;

	/// <summary>
	/// Serialized through reflection, so each public field name becomes a JSON key; the
	/// initializers are what a manifest keeps when it omits base_url, base_filename or
	/// special_base_filename.
	/// </summary>
	public class BaseInfo {
		public int		json_file_version;
		public int		latest_downloadable_group;
		public int		latest_special_group;
		public string	base_url				= BASE_DOWNLOAD_URL_PRITEZA;
		public string	base_filename			= BASE_BUNDLE_NAME;
		public string	special_base_filename	= SPECIAL_BASE_BUNDLE_NAME;
	}

	/// <summary>
	/// Becomes the single top-level JSON key; validate rejects the manifest unless this contains a
	/// required substring, so the empty default fails that check.
	/// </summary>
	public string			RootNodeName { get; set; }
	public BaseInfo			BaseInfoProperty { get; private set; }
	public List<GroupInfo>	GroupInfoList { get; private set; }

	public List<SpecialGroupInfo>	SpecialGroupInfoList { get; private set; }

	public BundleDownloadInfo() {
		RootNodeName = string.Empty;
		BaseInfoProperty = new BaseInfo();
		GroupInfoList = new List<GroupInfo>();
		SpecialGroupInfoList = new List<SpecialGroupInfo>();
	} // BundleDownloadInfo()

	/// <summary>
	/// Produces {RootNodeName: [{base_info: {...}}, {group_info: {...}}, ..., {special_group_info:
	/// {...}}, ...]}, with the base record first, then regular groups, then special groups, each in
	/// list order.
	/// </summary>
	public string serialize_data_to_json() {
		Hashtable root_node = new Hashtable();
		ArrayList info_objects = new ArrayList();

		Hashtable base_info_hashtable = new Hashtable();
		FieldInfo[] base_info_fields = BaseInfoProperty.GetType().GetFields();
		foreach (FieldInfo field in base_info_fields) {
			// Values are stored boxed with their field types, so ints, strings and bools reach the
			// encoder unchanged.
			base_info_hashtable.Add(field.Name, field.GetValue(BaseInfoProperty));
		}

		Hashtable base_info_enclosure = new Hashtable();
		base_info_enclosure.Add(BASE_INFO_ENCLOSURE_NAME, base_info_hashtable);

		info_objects.Add(base_info_enclosure);

		foreach (GroupInfo info in GroupInfoList) {
			info.serialize(info_objects);
		} // foreach( info )

		foreach (SpecialGroupInfo info in SpecialGroupInfoList) {
			info.serialize(info_objects);
		}

		root_node.Add(RootNodeName, info_objects);

		return JSONUtility.encode_json(root_node);
	} // serialize_data_to_json()

	/// <summary>
	/// Only raises the two latest counters to the highest group number in each list; it never
	/// lowers them, so removing groups leaves the old maximum in place.
	/// </summary>
	public void update_latest_downloadable_group() {
		foreach (GroupInfo info in GroupInfoList) {
			if (info.group_number > BaseInfoProperty.latest_downloadable_group) {
				BaseInfoProperty.latest_downloadable_group = info.group_number;
			} // info.group_number > BaseInfoProperty.latest_downloadable_group
		} // foreach (info)

		foreach (SpecialGroupInfo info in SpecialGroupInfoList) {
			if (info.group_number > BaseInfoProperty.latest_special_group) {
				BaseInfoProperty.latest_special_group = info.group_number;
			}
		}
	} // update_latest_downloadable_group()

	/// <summary>
	/// Checks, in order, three things: the root name contains the required substring, the regular
	/// group count equals latest_downloadable_group minus the packaged groups, and the groups run
	/// without gaps or duplicates starting just after the packaged ones. Example: 2 packaged groups
	/// and a latest of 5 expect exactly three entries numbered 3, 4, 5; entries 3, 5, 6 pass the
	/// count but fail at index 1.
	/// </summary>
	public bool validate() {
		if (!RootNodeName.Contains("priteza")) {
			return false;
		} // if RootNode doesn't contain the substring "priteza"

		// Subtract the packaged groups, since JSON doesn't necessarily need to
		// contain info for them.
		int expected_group_count = BaseInfoProperty.latest_downloadable_group - PuzzleGroupManager.NumPackagedPuzzleGroups;
		if (expected_group_count != GroupInfoList.Count) {
			Debug.LogError("# groups in JSON should be " + expected_group_count + ", but GroupInfoList has " + GroupInfoList.Count + ". Lastest Downloadable Group: " + BaseInfoProperty.latest_downloadable_group);
			return false;
		} // different # of groups in GroupInfoList

		// Now make sure they're ordered correctly.
		int group_number = PuzzleGroupManager.NumPackagedPuzzleGroups + 1;
		// Relies on the list already being sorted, which parse_download_info_json does before
		// calling this.
		for (int i = 0; i < GroupInfoList.Count; i++) {
			if (GroupInfoList[i].group_number != group_number) {
				Debug.LogError("expected info for group #" + group_number + " at GroupInfoList[" + i + "]");
				return false;
			} // different order for GroupInfoList
			group_number++;
		} // for(i)

		if (BaseInfoProperty.json_file_version != CURRENT_JSON_FILE_VERSION) {
			Debug.LogWarning("file version in JSON (" + BaseInfoProperty.json_file_version + ") doesn't match CURRENT_JSON_FILE_VERSION (" + CURRENT_JSON_FILE_VERSION + ")");
		} // json_file_version != CURRENT_JSON_FILE_VERSION

		return true;
	} // validate()

	/// <summary>
	/// Linear search that returns the first match, or null when no regular group has that number,
	/// so callers must check the result.
	/// </summary>
	public GroupInfo get_group_info(int group_number) {
		foreach (GroupInfo info in GroupInfoList) {
			if (info.group_number == group_number) {
				return info;
			} // if (info.group_number == group_number)
		} // foreach GroupInfo

		// No errors form the core gameplay
		return null;
	} // get_group_info()

	public SpecialGroupInfo get_special_group_info(int group_number) {
		foreach (SpecialGroupInfo info in SpecialGroupInfoList) {
			if (info.group_number == group_number) {
				return info;
			}
		}

		return null;
	} // get_special_group_info()

	/// <summary>
	/// Static, so it uses the built-in base URL and Unity 5 directory rather than any parsed
	/// base_url; debug builds read the manifest from a test subfolder instead.
	/// </summary>
	public static string ManifestJSONURL {
		get {
			string base_url = BASE_DOWNLOAD_URL_PRITEZA;

			// Check to see if this is a debug build or not.
			if (Debug.isDebugBuild) {
				return base_url + "test/" + BASE_UNITY_5_DIRECTORY + BASE_JSON_NAME;
			}

			return base_url + BASE_UNITY_5_DIRECTORY + BASE_JSON_NAME;
		} // get
	} // ManifestJSONURL

	// should we rely on PuzzleGroup to know the group number?
	// not sure if the text building in the download manager should be done here, due to the static base url...
	public string get_unsigned_url(int group_number) {
		// Concatenates base_url, base_filename, the group number zero-padded to at least two
		// digits, and the .unity3d extension. With the default file name, group 7 gives
		// bundle_Puzzles07.unity3d after the base URL, while group 123 stays 123. Both parts come
		// from the parsed base record, so a manifest can redirect downloads.
		string url = BaseInfoProperty.base_url;

		url += BaseInfoProperty.base_filename + group_number.ToString("D2");

		url += ".unity3d";

		return url;
	} // get_unsigned_url()

	/// <summary>
	/// Same scheme as get_unsigned_url but uses special_base_filename, giving
	/// bundle_Premium04.unity3d for group 4 with the default name.
	/// </summary>
	public string get_special_unsigned_url(int group_number) {
		string url = BaseInfoProperty.base_url;

		url += BaseInfoProperty.special_base_filename + group_number.ToString("D2");

		url += ".unity3d";

		return url;
	} // get_special_unsigned_url()

	/// <summary>
	/// Returns null on any failure: undecodable text, a top-level object with zero or several keys,
	/// an array entry with no keys, an exception while reading, or a manifest that validate
	/// rejects.
	/// </summary>
	public static BundleDownloadInfo parse_download_info_json(string json_string) {
		Hashtable top_level_hashtable = JSONUtility.decode_json(json_string) as Hashtable;
		if (top_level_hashtable == null) {
			Debug.LogError("Failed to parse JSON!");
			return null;
		} // hashtable_from_json == null

		if (top_level_hashtable.Count != 1) {
			Debug.LogError("JSON has multiple top-level keys!");
			return null;
		} // hashtable_from_json.count != 1

		IEnumerator enumerator = top_level_hashtable.Keys.GetEnumerator();

		if (!enumerator.MoveNext()) {
			Debug.LogError("Failed to get top-level node!");
			return null;
		} // if( !hash_enumerator.MoveNext() )

		try {
			BundleDownloadInfo download_info = new BundleDownloadInfo();

			// The root name is named after the bundle dump folder.
			download_info.RootNodeName = enumerator.Current as string;

			// A missing or non-array value makes the foreach throw, and a non-object entry fails
			// the Hashtable cast; both cases land in the catch below.
			ArrayList base_hashtable_info_objects = top_level_hashtable[download_info.RootNodeName] as ArrayList;
			foreach (Hashtable info_object in base_hashtable_info_objects) {
				// Only the first key of each entry is read, so an entry with extra keys is parsed
				// by whichever key the enumerator yields first; unrecognized keys are skipped
				// silently.
				IEnumerator info_enumerator = info_object.Keys.GetEnumerator();
				if (!info_enumerator.MoveNext()) {
					Debug.LogError("Failed to get entry info!");
					return null;
				} // if( !entry_enumerator.MoveNext() )

				string entry_key = info_enumerator.Current as string;
				if (entry_key == BASE_INFO_ENCLOSURE_NAME) {
					parse_base_info(download_info, (Hashtable)info_object[entry_key]);
				} // if (entry_key == BASE_INFO_ENCLOSURE_NAME)
				else if (entry_key == GROUP_INFO_ENCLOSURE_NAME) {
					parse_group_info(download_info, (Hashtable)info_object[entry_key]);
				} // else if (entry_key == GROUP_INFO_ENCLOSURE_NAME)
				else if (entry_key == SPECIAL_GROUP_INFO_ENCLOSURE_NAME) {
					parse_special_group_info(download_info, (Hashtable)info_object[entry_key]);
				} // else if( entry_key == SPECIAL_GROUP_INFO_ENCLOSURE_NAME )
			} // foreach (base_hashtable_info_object)

			// Sorting before validate lets the manifest list groups in any order, so validate only
			// has to check that the numbers are contiguous.
			download_info.GroupInfoList.Sort((GroupInfo x, GroupInfo y) => { return x.group_number.CompareTo(y.group_number); });

			if (download_info.SpecialGroupInfoList.Count > 0) {
				download_info.SpecialGroupInfoList.Sort((SpecialGroupInfo x, SpecialGroupInfo y) => { return x.group_number.CompareTo(y.group_number); });
			}

			return (download_info.validate() ? download_info : null);
		} // try
		catch (Exception e) {
			// parsing threw? oh dear!
			Debug.LogError("Failed to deserialize JSON! " + e.Message);
			return null;
		} // catch
	} // parse_download_info_json()

	/// <summary>
	/// Unknown keys are ignored and missing keys keep the BaseInfo defaults. A value
	/// Convert.ToInt32 cannot handle, or a non-string for a string field, throws, and the caller's
	/// try turns that into a null result.
	/// </summary>
	private static void parse_base_info(BundleDownloadInfo download_info, Hashtable data) {
		foreach (string entry_key in data.Keys) {
			if (entry_key == "json_file_version") {
				download_info.BaseInfoProperty.json_file_version = Convert.ToInt32(data[entry_key]);
			} else if (entry_key == "latest_downloadable_group") {
				download_info.BaseInfoProperty.latest_downloadable_group = Convert.ToInt32(data[entry_key]);
			} else if (entry_key == "latest_special_group") {
				download_info.BaseInfoProperty.latest_special_group = Convert.ToInt32(data[entry_key]);
			} else if (entry_key == "base_url") {
				download_info.BaseInfoProperty.base_url = (string)data[entry_key];
			} else if (entry_key == "base_filename") {
				download_info.BaseInfoProperty.base_filename = (string)data[entry_key];
			} else if (entry_key == "special_base_filename") {
				download_info.BaseInfoProperty.special_base_filename = (string)data[entry_key];
			}
		} // foreach (string entry_key)
	} // parse_base_info()

	/// <summary>
	/// Builds one GroupInfo per group_info entry under the same rules as parse_base_info;
	/// skip_timer is cast rather than converted, so it must decode as a real boolean, and a missing
	/// group_number leaves 0.
	/// </summary>
	private static void parse_group_info(BundleDownloadInfo download_info, Hashtable data) {
		GroupInfo group_info = new GroupInfo();

		foreach (string entry_key in data.Keys) {
			if (entry_key == "group_number") {
				group_info.group_number = Convert.ToInt32(data[entry_key]);
			} // if( entry_key == "group_number" )
			else if (entry_key == "groups_until_unlock") {
				group_info.groups_until_unlock = Convert.ToInt32(data[entry_key]);
			} // else if (entry_key == "groups_until_unlock")
			else if (entry_key == "size_in_kb") {
				group_info.size_in_kb = Convert.ToInt32(data[entry_key]);
			} // else if (entry_key == "size_in_kb")
			else if (entry_key == "bundle_version") {
				group_info.bundle_version = Convert.ToInt32(data[entry_key]);
			} // else if (entry_key == "bundle_version")
			else if (entry_key == "message") {
				group_info.message = (string)data[entry_key];
			} // else if (entry_key == "message")
			else if (entry_key == "skip_timer") {
				group_info.skip_timer = (bool)data[entry_key];
			}
		} // foreach (entry_key)

		// Duplicate group numbers are appended as they are; validate's sequence check is what
		// rejects them.
		download_info.GroupInfoList.Add(group_info);
	} // parse_group_info()

	/// <summary>
	/// Same pattern as parse_group_info; an absent description keeps the default set in
	/// SpecialGroupInfo.
	/// </summary>
	private static void parse_special_group_info(BundleDownloadInfo download_info, Hashtable data) {
		SpecialGroupInfo group_info = new SpecialGroupInfo();

		foreach (string entry_key in data.Keys) {
			if (entry_key == "group_number") {
				group_info.group_number = Convert.ToInt32(data[entry_key]);
			} // if( entry_key == "group_number" )
			else if (entry_key == "size_in_kb") {
				group_info.size_in_kb = Convert.ToInt32(data[entry_key]);
			} // else if (entry_key == "size_in_kb")
			else if (entry_key == "bundle_version") {
				group_info.bundle_version = Convert.ToInt32(data[entry_key]);
			} // else if (entry_key == "bundle_version")
			else if (entry_key == "group_name") {
				group_info.group_name = (string)data[entry_key];
			}
			else if (entry_key == "description") {
				group_info.description = (string)data[entry_key];
			}
			else if (entry_key == "texture_path") {
				group_info.texture_path = (string)data[entry_key];
			}
		} // foreach (entry_key)

		download_info.SpecialGroupInfoList.Add(group_info);
	} // parse_special_group_info()

	/// <summary>
	/// Its public field names are exactly the keys parse_group_info reads, so renaming a field
	/// breaks the round trip through JSON.
	/// </summary>
	public class GroupInfo {
		public int		group_number;
		public int		size_in_kb;
		public int		bundle_version;
		public int		groups_until_unlock;
		public bool		skip_timer;
		public string	message		= string.Empty;

		public void serialize(ArrayList info_objects) {
			Hashtable group_info_hashtable = new Hashtable();
			// base.GetType() returns the runtime type, so this reflects over GroupInfo's own
			// public fields.
			FieldInfo[] group_info_fields = base.GetType().GetFields();
			foreach (FieldInfo field in group_info_fields) {
				group_info_hashtable.Add(field.Name, field.GetValue(this));
			}

			Hashtable group_info_enclosure = new Hashtable();
			group_info_enclosure.Add(GROUP_INFO_ENCLOSURE_NAME, group_info_hashtable);

			info_objects.Add(group_info_enclosure);
		}
	} // Group_Info class

	/// <summary>
	/// Record for a special_group_info entry, addressed by get_special_unsigned_url; its field
	/// names are the keys parse_special_group_info reads.
	/// </summary>
	public class SpecialGroupInfo {
		public int		group_number;
		public int		size_in_kb;
		public int		bundle_version;
		public string	group_name = string.Empty;
		public string	description = "Artist";
		public string	texture_path = string.Empty;

		public void serialize(ArrayList info_objects) {
			Hashtable group_info_hashtable = new Hashtable();
			FieldInfo[] group_info_fields = base.GetType().GetFields();
			foreach (FieldInfo field in group_info_fields) {
				group_info_hashtable.Add(field.Name, field.GetValue(this));
			}

			Hashtable group_info_enclosure = new Hashtable();
			group_info_enclosure.Add(SPECIAL_GROUP_INFO_ENCLOSURE_NAME, group_info_hashtable);

			info_objects.Add(group_info_enclosure);
		}
	} // SpecialGroup_Info class
} // BundleDownloadInfo class
