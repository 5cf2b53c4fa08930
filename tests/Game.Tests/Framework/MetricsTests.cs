using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
	public class MetricsTests
	{
		[Fact]
		public void events_at_or_above_the_level_are_kept_as_a_packet_file_on_pause()
		{
			EngineDriver.reset();
			if (Directory.Exists(GCMetricsAdapter.SaveDirectory))
				Directory.Delete(GCMetricsAdapter.SaveDirectory, true);
			Metrics.initialize("advertiser", true, false);
			bool reported = false;
			Metrics.OnInitializedEvent += () => reported = true;
			Assert.True(reported);
			Metrics.add_global_event_data("CoinBalance", "500");
			Metrics.track_event(new MetricEventData("Gained", "Resources", "Coins", new Dictionary<string, string> { { "Type", "Debug" } }, 5));
			Metrics.track_event(new MetricEventData("Debug", "CyleBex", "CrossPromo", new Dictionary<string, string>()), MetricsLevel.Debug);

			EngineDriver.pause_application(true);

			string[] packets = Directory.GetFiles(GCMetricsAdapter.SaveDirectory);
			Assert.Single(packets);
			var packet = (Hashtable)JSONUtility.decode_json(File.ReadAllText(packets[0]));
			Assert.Equal("advertiser", ((Hashtable)packet["header"])["advertiser_id"]);
			var events = (ArrayList)packet["events_block"];
			Assert.Single(events);
			var metric_event = (Hashtable)events[0];
			Assert.Equal("Resources:Coins:Gained", metric_event["name"]);
			Assert.Equal("5", metric_event["event_value"]);
			var data = (Hashtable)metric_event["event_data"];
			Assert.Equal("500", data["CoinBalance"]);
			Assert.Equal("5", data["Value"]);
		}
	}
}
