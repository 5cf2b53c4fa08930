// Stand-in for the Prime31 Twitter plugin's TwitterAndroid (Prime31), written for this project; not the vendor's code.
using System.Collections.Generic;

namespace Prime31
{
	/// <summary>
	/// Never logged in unless a test's own call test_set_can_log_in names a user; posts are recorded,
	/// never sent.
	/// </summary>
	public static class TwitterAndroid
	{
		private static string s_test_user_name = null;
		private static bool s_logged_in = false;
		private static readonly List<(string Status, byte[] Image)> s_posts = new List<(string Status, byte[] Image)>();

		public static IList<(string Status, byte[] Image)> Posts
		{
			get
			{
				return s_posts.AsReadOnly();
			}
		}

		public static void test_set_can_log_in(string user_name)
		{
			s_test_user_name = user_name;
		}

		public static void test_reset()
		{
			s_test_user_name = null;
			s_logged_in = false;
			s_posts.Clear();
		}

		public static void init(string consumer_key, string consumer_secret, string callback_scheme)
		{
		}

		public static bool isLoggedIn()
		{
			return s_logged_in;
		}

		public static void showLoginDialog(bool use_external_browser)
		{
			if (s_test_user_name == null)
			{
				TwitterManager.raise_login_failed("no Twitter account on this device");
				return;
			}

			s_logged_in = true;
			TwitterManager.raise_login_succeeded("login successful: " + s_test_user_name);
		}

		public static void logout()
		{
			s_logged_in = false;
		}

		public static void postStatusUpdate(string status)
		{
			postStatusUpdate(status, null);
		}

		public static void postStatusUpdate(string status, byte[] image)
		{
			if (!s_logged_in)
			{
				TwitterManager.raise_request_failed("not logged in");
				return;
			}

			s_posts.Add((status, image));
		}
	}
}
