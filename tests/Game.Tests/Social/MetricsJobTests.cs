/*
 * Checks how gameplay events become queued metrics and attribution calls. Each test raises
 * PuzzleGroupManager's private static completion delegates or sends OnClick to a
 * ButtonMetricsCall, then reads Metrics' private pending queue through reflection. Every test
 * loads a fresh scene via SocialScene and builds a group whose identifier is 4. It clears the
 * queue so only the events under test are counted, then inspects each event's "name" and its
 * "event_data" string map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests.Social
{
	public class MetricsJobTests : SocialTest
	{
		/// <summary>
		/// Returns the live queue object, so Clear() on it empties the same list Metrics itself
		/// holds.
		/// </summary>
		static List<Dictionary<string, object>> pending()
		{
			return (List<Dictionary<string, object>>)typeof(Metrics).GetField("s_pending_events", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		}

		/// <summary>
		/// Invokes the delegate stored in the private static field directly. If nothing has
		/// subscribed since SocialScene.reset nulled it, the call throws NullReferenceException.
		/// </summary>
		static void complete_puzzle(PuzzleGroup group, int wrong_guesses)
		{
			((Action<PuzzleGroup, int>)typeof(PuzzleGroupManager).GetField("s_puzzle_completed_event", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))(group, wrong_guesses);
		}

		static List<Dictionary<string, object>> puzzle_events()
		{
			return pending().Where(e => ((string)e["name"]).StartsWith("Puzzles:")).ToList();
		}

		static Dictionary<string, string> data(Dictionary<string, object> metric_event)
		{
			return (Dictionary<string, string>)metric_event["event_data"];
		}

		[Fact]
		public void a_completed_puzzle_tracks_its_metrics_event_at_the_level_the_ab_variable_sets()
		{
			SocialScene.load_game_scene();
			EngineDriver.step();
			PuzzleGroup group = SocialScene.add_current_group("Group 5", "Artist", "NEW SONG");
			// With the AMPLITUDE level set through the override, a single solved event is
			// expected, carrying the wrong-guess count as GuessCount.
			SocialScene.set_ab(ABVariables.METRICS_LEVEL, (int)MetricsLevel.AMPLITUDE);
			Metrics.Instance.MetricsLevel = ABVariables.MetricsLevel;
			Game.Tests.Framework.Loopback.set_static(typeof(Metrics), "s_advertiser_id", null);
			pending().Clear();

			complete_puzzle(group, 2);
			Dictionary<string, object> solved = Assert.Single(puzzle_events());
			Assert.Equal("Puzzles:PuzzleSolved", solved["name"]);
			Assert.Equal("2", data(solved)["GuessCount"]);
			// add_current_group sets the identifier to 4, which the event reports as the two-digit
			// "04".
			Assert.Equal("04", data(solved)["GroupNumber"]);
			Assert.Contains("\"Answer\":\"NEW SONG\"", data(solved)["AdditionalData"]);
			Assert.Equal(PlayerResourceManager.Instance.CurrentCurrency.ToString(), data(solved)["CoinBalance"]);

			// Null turns the override off, so the default level applies. Completing with 0 wrong
			// guesses then queues a guessed event before the solved one, and the guessed event has
			// no GuessCount key.
			SocialScene.set_ab(ABVariables.METRICS_LEVEL, null);
			Metrics.Instance.MetricsLevel = ABVariables.MetricsLevel;
			pending().Clear();
			complete_puzzle(group, 0);
			Assert.Equal(new object[] { "Puzzles:PuzzleGuessed", "Puzzles:PuzzleSolved" }, puzzle_events().Select(e => e["name"]));
			Assert.False(data(puzzle_events()[0]).ContainsKey("GuessCount"));
		}

		[Fact]
		public void a_completed_group_reports_its_milestone_and_level_to_attribution_except_a_setlist()
		{
			SocialScene.load_game_scene();
			EngineDriver.step();
			PuzzleGroup group = SocialScene.add_current_group("Group 5", "Artist", "NEW SONG");
			var completed = typeof(PuzzleGroupManager).GetField("s_puzzle_group_completed_event", BindingFlags.Static | BindingFlags.NonPublic);
			int events = AppsFlyer.Events.Count;
			pending().Clear();

			((Action<PuzzleGroup>)completed.GetValue(null))(group);
			// With identifier 4 and group name "Group 5", the attribution event and player level
			// expect 5, while the metrics event keeps "04".
			Assert.Equal("SongGroup5", AppsFlyer.Events.Last());
			Assert.Equal(5, AppsFlyer.PlayerLevel);
			Assert.Contains(pending(), e => (string)e["name"] == "PuzzleGroups:GroupCompleted" && data(e)["GroupNumber"] == "04");

			// Once the group is marked as a special pack, the second completion adds no
			// attribution event, so the count rises by one only.
			TestScene.set(group, "m_is_special_pack", true);
			((Action<PuzzleGroup>)completed.GetValue(null))(group);
			Assert.Equal(events + 1, AppsFlyer.Events.Count);
		}

		[Fact]
		public void a_metrics_button_tracks_its_name_and_only_debug_builds_can_suppress_metrics()
		{
			SocialScene.load_game_scene();
			EngineDriver.step();
			ButtonMetricsCall named = TestScene.make<ButtonMetricsCall>("ShopButton");
			TestScene.set(named, "m_button_name", "Shop");
			TestScene.set(named, "m_button_location", "MainScreen");
			ButtonMetricsCall unnamed = TestScene.make<ButtonMetricsCall>("PlayButton");
			EngineDriver.step();
			pending().Clear();

			named.SendMessage("OnClick");
			unnamed.SendMessage("OnClick");
			// The button with no m_button_name set reports its GameObject name instead.
			Assert.Equal(new[] { "Shop", "PlayButton" }, pending().Select(e => data(e)["ButtonName"]));
			Assert.Equal("MainScreen", data(pending()[0])["ButtonLocation"]);

			// In a non-debug build SuppressMetrics is ignored and the click is still queued,
			// taking the count from 2 to 3. In a debug build the flag holds the count at 3. The
			// flag is static, so it is set back to false before asserting.
			EngineDriver.IsDebugBuild = false;
			SongMetrics.SuppressMetrics = true;
			named.SendMessage("OnClick");
			Assert.Equal(3, pending().Count);
			EngineDriver.IsDebugBuild = true;
			SongMetrics.SuppressMetrics = true;
			named.SendMessage("OnClick");
			SongMetrics.SuppressMetrics = false;
			Assert.Equal(3, pending().Count);
		}
	}
}
