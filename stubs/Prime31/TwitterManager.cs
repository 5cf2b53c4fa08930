// Stand-in for the Prime31 Twitter plugin's TwitterManager events (Prime31), written for this project; not the vendor's code.
using System;

namespace Prime31
{
	public static class TwitterManager
	{
		public static event Action<string> loginSucceededEvent;
		public static event Action<string> loginFailedEvent;
		public static event Action<string> requestDidFailEvent;

		internal static void raise_login_succeeded(string message)
		{
			loginSucceededEvent?.Invoke(message);
		}

		internal static void raise_login_failed(string error)
		{
			loginFailedEvent?.Invoke(error);
		}

		internal static void raise_request_failed(string error)
		{
			requestDidFailEvent?.Invoke(error);
		}
	}
}
