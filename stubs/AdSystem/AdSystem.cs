// Stand-in for the ad service facade AdSystem, written for this project; not the vendor's code.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// No ad is filled unless a test's own call test_fill_ads names a provider, and no reward is granted
/// unless a test calls test_grant_reward. Every call is recorded in Requests as "call" or
/// "call:placement".
/// </summary>
public static class AdSystem
{
	public delegate void RewardGrantedHandler(ref RewardInfo reward_info);

	private static readonly List<string> s_requests = new List<string>();
	private static string s_test_fill_provider = null;

	public static event Action<string, string> OnInterstitialDisplayedEvent;
	public static event Action<string, string> OnInterstitialDismissedEvent;
	public static event Action<string, string> OnInterstitialFailedEvent;
	public static event Action<string, string> OnIncentivizedDisplayedEvent;
	public static event Action<string, string> OnIncentivizedDismissedEvent;
	public static event Action<string, string> OnIncentivizedFailedEvent;
	public static event RewardGrantedHandler OnRewardGrantedEvent;

	public static string quit_interstitial_placement { get; set; }

	public static IList<string> Requests
	{
		get
		{
			return s_requests.AsReadOnly();
		}
	}

	public static void test_fill_ads(string provider_name)
	{
		s_test_fill_provider = provider_name;
	}

	public static void test_grant_reward(string provider_name, int amount)
	{
		RewardInfo reward_info = new RewardInfo { m_provider_name = provider_name, m_reward_amount = amount };
		OnRewardGrantedEvent?.Invoke(ref reward_info);
	}

	public static void initialize()
	{
		s_requests.Add("initialize");
	}

	public static void request_profile(string profile_name)
	{
		s_requests.Add("request_profile:" + profile_name);
	}

	public static void enable_banner(string placement)
	{
		s_requests.Add("enable_banner:" + placement);
	}

	public static void disable_banner()
	{
		s_requests.Add("disable_banner");
	}

	public static void show_banner()
	{
		s_requests.Add("show_banner");
	}

	public static void hide_banner()
	{
		s_requests.Add("hide_banner");
	}

	public static void next_banner()
	{
		s_requests.Add("next_banner");
	}

	public static void cache_interstitial(string placement)
	{
		s_requests.Add("cache_interstitial:" + placement);
	}

	public static void show_interstitial(string placement, object extra_data = null)
	{
		s_requests.Add("show_interstitial:" + placement);
		if (s_test_fill_provider == null)
		{
			OnInterstitialFailedEvent?.Invoke(string.Empty, placement);
			return;
		}

		OnInterstitialDisplayedEvent?.Invoke(s_test_fill_provider, placement);
		OnInterstitialDismissedEvent?.Invoke(s_test_fill_provider, placement);
	}

	public static void show_incentivized(string placement)
	{
		s_requests.Add("show_incentivized:" + placement);
		if (s_test_fill_provider == null)
		{
			OnIncentivizedFailedEvent?.Invoke(string.Empty, placement);
			return;
		}

		OnIncentivizedDisplayedEvent?.Invoke(s_test_fill_provider, placement);
		OnIncentivizedDismissedEvent?.Invoke(s_test_fill_provider, placement);
	}

	public static void quit_game()
	{
		s_requests.Add("quit_game");
		if (!string.IsNullOrEmpty(quit_interstitial_placement))
		{
			show_interstitial(quit_interstitial_placement);
		}

		Application.Quit();
	}
}
