// Stand-in for the native device utilities plugin's DeviceUtilities, written for this project; not the vendor's code.
using System;
using UnityEngine;

/// <summary>
/// The advertiser id reaches each subscriber once, on the first frame after it subscribed, as the
/// device reports it once after start. It is PRITEZA_ADVERTISER_ID if set, else an id made once and
/// kept in PlayerPrefs, as is the device's own identifier. The internal storage path is
/// PRITEZA_INTERNAL_STORAGE, else empty.
/// </summary>
public static class DeviceUtilities
{
	private const string ADVERTISER_ID_ENV = "PRITEZA_ADVERTISER_ID";
	private const string INTERNAL_STORAGE_ENV = "PRITEZA_INTERNAL_STORAGE";
	private const string ADVERTISER_ID_PREF = "DeviceUtilities::AdvertiserID";
	private const string DEVICE_ID_PREF = "DeviceUtilities::DeviceUniqueIdentifier";

	private static Action<string> s_pending_advertiser_id_listeners = null;
	private static GameObject s_responder = null;

	public static event Action<string> OnAdvertiserIDObtained
	{
		add
		{
			s_pending_advertiser_id_listeners += value;
			if (s_responder == null)
			{
				s_responder = new GameObject("DeviceUtilitiesResponder");
				UnityEngine.Object.DontDestroyOnLoad(s_responder);
				s_responder.AddComponent<AdvertiserIDResponder>();
			}
		}

		remove
		{
			s_pending_advertiser_id_listeners -= value;
		}
	}

	public static string AdvertiserID { get; private set; }

	public static bool IsAdTrackingEnabled
	{
		get
		{
			return true;
		}
	}

	public static string get_system_info_device_unique_identifier()
	{
		return read_stored_id(DEVICE_ID_PREF);
	}

	public static string get_internal_storage_path()
	{
		return Environment.GetEnvironmentVariable(INTERNAL_STORAGE_ENV) ?? string.Empty;
	}

	private static string read_advertiser_id()
	{
		string id = Environment.GetEnvironmentVariable(ADVERTISER_ID_ENV);
		return string.IsNullOrEmpty(id) ? read_stored_id(ADVERTISER_ID_PREF) : id;
	}

	private static string read_stored_id(string pref_key)
	{
		string id = PlayerPrefs.GetString(pref_key, string.Empty);
		if (string.IsNullOrEmpty(id))
		{
			id = Guid.NewGuid().ToString();
			PlayerPrefs.SetString(pref_key, id);
			PlayerPrefs.Save();
		}

		return id;
	}

	private class AdvertiserIDResponder : MonoBehaviour
	{
		private void Update()
		{
			Destroy(gameObject);
			s_responder = null;
			AdvertiserID = read_advertiser_id();
			Action<string> listeners = s_pending_advertiser_id_listeners;
			s_pending_advertiser_id_listeners = null;
			listeners?.Invoke(AdvertiserID);
		}
	}
}
