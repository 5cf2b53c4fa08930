// Stand-in for the Leanplum Unity SDK's Leanplum class (LeanplumSDK), written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LeanplumSDK
{
	/// <summary>
	/// No server: every variable keeps its default. Start answers on the next frame with Started(true),
	/// VariablesChanged and VariablesChangedAndNoDownloadsPending, so handlers attached right after Start
	/// still hear it.
	/// </summary>
	public static class Leanplum
	{
		public static event Action<bool> Started;
		public static event Action VariablesChanged;
		public static event Action VariablesChangedAndNoDownloadsPending;

		public static void SetAppIdForDevelopmentMode(string app_id, string access_key)
		{
		}

		public static void SetAppIdForProductionMode(string app_id, string access_key)
		{
		}

		public static void SetAppVersion(string version)
		{
		}

		public static void SetDeviceId(string device_id)
		{
		}

		public static void SetUserId(string user_id)
		{
		}

		public static void SetUserAttributes(IDictionary<string, object> attributes)
		{
		}

		public static void SetNetworkTimeout(int seconds, int download_seconds)
		{
		}

		public static void ForceContentUpdate()
		{
		}

		public static void Start(IDictionary<string, object> attributes)
		{
			Start(null, attributes);
		}

		public static void Start(string user_id, IDictionary<string, object> attributes)
		{
			GameObject responder = new GameObject("LeanplumStartResponder");
			UnityEngine.Object.DontDestroyOnLoad(responder);
			responder.AddComponent<StartResponder>();
		}

		public static void AdvanceTo(string state)
		{
		}

		public static void AdvanceTo(string state, IDictionary<string, object> parameters)
		{
		}

		public static void AdvanceTo(string state, string info)
		{
		}

		public static void AdvanceTo(string state, string info, IDictionary<string, object> parameters)
		{
		}

		public static void PauseState()
		{
		}

		public static void ResumeState()
		{
		}

		private class StartResponder : MonoBehaviour
		{
			private void Update()
			{
				Destroy(gameObject);
				Started?.Invoke(true);
				VariablesChanged?.Invoke();
				VariablesChangedAndNoDownloadsPending?.Invoke();
			}
		}
	}
}
