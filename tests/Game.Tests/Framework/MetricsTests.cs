/*
 * Starts the A/B service and metrics with an advertiser id, tracks two events, then pauses the
 * application and checks that one packet file was written holding the header, the A/B variables
 * event and the coin event with its global data, but not the debug-level event.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
	public class MetricsTests
	{
		[Fact]
		public void ab_service_start_reports_variables_and_events_are_kept_as_a_packet_file_on_pause()
		{
			EngineDriver.reset();
			// Pending events are static and would carry over from other tests, so they are
			// cleared.
			TestScene.get<List<Dictionary<string, object>>>(typeof(Metrics), "s_pending_events").Clear();
			if (Directory.Exists(GCMetricsAdapter.SaveDirectory))
				Directory.Delete(GCMetricsAdapter.SaveDirectory, true);
			bool downloads_finished = false;
			ABTestManager.OnDownloadsFinished += () => downloads_finished = true;
			ABTestManager.Instance.initialize("advertiser");
			EngineDriver.step(2);
			Assert.True(downloads_finished);

			Metrics.initialize("advertiser", true, false);
			Metrics.add_global_event_data("CoinBalance", "500");
			Metrics.track_event(new MetricEventData("Gained", "Resources", "Coins", new Dictionary<string, string> { { "Type", "Debug" } }, 5));
			// This debug-level event does not reach the packet.
			Metrics.track_event(new MetricEventData("Debug", "CyleBex", "CrossPromo", new Dictionary<string, string>()), MetricsLevel.Debug);
			EngineDriver.pause_application(true);

			string[] packets = Directory.GetFiles(GCMetricsAdapter.SaveDirectory);
			Assert.Single(packets);
			var packet = (Hashtable)JSONUtility.decode_json(File.ReadAllText(packets[0]));
			Assert.Equal("advertiser", ((Hashtable)packet["header"])["advertiser_id"]);
			List<Hashtable> events = ((ArrayList)packet["events_block"]).Cast<Hashtable>().ToList();
			Assert.Contains(events, e => (string)e["name"] == "ABTest:Variables" && ((string)((Hashtable)e["event_data"])["AdditionalData"]).Contains("\"StartingCoins\":500"));
			Assert.DoesNotContain(events, e => (string)e["name"] == "CyleBex:CrossPromo:Debug");
			// The event name is the second and third arguments followed by the first:
			// Resources:Coins:Gained.
			Hashtable gained = events.Single(e => (string)e["name"] == "Resources:Coins:Gained");
			Assert.Equal("5", gained["event_value"]);
			var data = (Hashtable)gained["event_data"];
			// Global data is added to each event's data beside its value, both as strings.
			Assert.Equal("500", data["CoinBalance"]);
			Assert.Equal("5", data["Value"]);
		}
	}
}
