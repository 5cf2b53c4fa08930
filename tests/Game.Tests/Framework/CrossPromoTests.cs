/*
 * Serves a cross-promotion campaign from a temporary folder on a local HTTP server, maps the CDN
 * host to it, and checks that setup skips a campaign with no files, picks the served one,
 * downloads its small texture and saves the impression counter to the waterfall file.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
	public class CrossPromoTests
	{
		/// <summary>
		/// Campaign file served for Other; its user_facing_name is what DisplayName returns.
		/// </summary>
		const string CAMPAIGN_JSON = "{\"cross_promotion_campaign\":{"
			+ "\"general_properties\":{\"user_facing_name\":\"Other Game\",\"campaign_revision\":1,\"minimum_level\":0,\"daily_impression_limit\":0,"
			+ "\"recently_shown_cooldown_seconds\":0,\"waterfall_advance_criteria\":\"impressions\",\"criteria_value\":3},"
			+ "\"market_urls\":{\"google\":\"market://details?id=com.example.other&referrer={GAME_TOKEN}\"},"
			+ "\"package_names\":{\"google\":\"com.example.other\"}}}";

		[Fact]
		public void picks_a_campaign_served_on_loopback_and_saves_its_counters()
		{
			EngineDriver.reset();
			string folder = Path.Combine(Path.GetTempPath(), "crosspromo-" + Guid.NewGuid().ToString("N"));
			// The folder mirrors the host's paths: Version1, then the campaign name, holding its
			// JSON and its small image.
			Directory.CreateDirectory(Path.Combine(folder, "Version1", "Other"));
			File.WriteAllText(Path.Combine(folder, "Version1", "Other", "Other.json"), CAMPAIGN_JSON);
			File.WriteAllBytes(Path.Combine(folder, "Version1", "Other", "Other_small.png"), new byte[] { 1, 2, 3 });
			string save_file = Path.Combine(Application.persistentDataPath, "CrossPromo", "CrossPromoWaterfall.json");
			// An old waterfall file is removed so that the impression count starts from none.
			if (File.Exists(save_file))
				File.Delete(save_file);

			using (var server = new FolderServer(folder))
			{
				// The test entry stays first and the CDN host maps to the server's port, since WWW
				// reaches only loopback or mapped hosts.
				Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", TestRun.HOST_MAP + ",crosspromo-cdn.example=127.0.0.1:" + server.Port);
				Loopback.set_static(typeof(NetworkStateManager), "s_currently_connected", true);
				ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.debug_clear_set_value();
				// Missing has no files on the server, so the pick must go past it to Other.
				ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.debug_set_value(new object[] { "Missing", "Other" });
				bool? available = null;
				CrossPromo.on_cross_promo_is_available += is_available => available = is_available;

				CrossPromo.setup("small");
				// The availability event fires after background downloads; run_until waits for it
				// up to 30 seconds.
				Assert.True(Loopback.run_until(() => available != null, 30f));
				Assert.True(available);
				Assert.True(CrossPromo.IsCrossPromotionReady);
				Assert.Equal("Other Game", CrossPromo.DisplayName);
				Assert.True(CrossPromo.DownloadedTextures.ContainsKey("small"));

				CrossPromo.increase_campaign_impression_count();
				// One impression is written to the waterfall file at once.
				Assert.Contains("\"total_impressions_ever\":1", File.ReadAllText(save_file));
			}
			// The host map and connection flag are put back for later tests.
			Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", TestRun.HOST_MAP);
			Loopback.set_static(typeof(NetworkStateManager), "s_currently_connected", false);
			Directory.Delete(folder, true);
		}
	}
}
