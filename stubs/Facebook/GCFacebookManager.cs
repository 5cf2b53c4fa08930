// Stand-in for the Facebook SDK wrapper GCFacebookManager, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Never logged in unless a test's own call test_set_can_log_in(true) allows it; feed posts are
/// recorded, never sent.
/// </summary>
public class GCFacebookManager : MonoBehaviour
{
	private static GCFacebookManager s_instance = null;
	private static bool s_test_can_log_in = false;
	private static readonly List<FacebookPostData> s_posts = new List<FacebookPostData>();

	public static event Action on_login_complete_event;
	public static event Action on_logout_complete_event;
	public static event Action on_feed_post_successful_event;
	public static event Action<string> on_login_failed_event;
	public static event Action<string> on_feed_post_failed_event;

	public static GCFacebookManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				GameObject manager_object = new GameObject("GCFacebookManager");
				DontDestroyOnLoad(manager_object);
				s_instance = manager_object.AddComponent<GCFacebookManager>();
			}

			return s_instance;
		}
	}

	public static IList<FacebookPostData> Posts
	{
		get
		{
			return s_posts.AsReadOnly();
		}
	}

	public bool IsLoggedIn { get; private set; }

	public static void test_set_can_log_in(bool can_log_in)
	{
		s_test_can_log_in = can_log_in;
	}

	public static void test_reset()
	{
		s_test_can_log_in = false;
		s_posts.Clear();
	}

	public void initialize(bool option)
	{
	}

	public void login()
	{
		if (!s_test_can_log_in)
		{
			on_login_failed_event?.Invoke("no Facebook account on this device");
			return;
		}

		IsLoggedIn = true;
		on_login_complete_event?.Invoke();
	}

	public void logout()
	{
		IsLoggedIn = false;
		on_logout_complete_event?.Invoke();
	}

	public void post_to_feed(FacebookPostData data)
	{
		if (!IsLoggedIn)
		{
			on_feed_post_failed_event?.Invoke("not logged in");
			return;
		}

		s_posts.Add(data);
		on_feed_post_successful_event?.Invoke();
	}
}
