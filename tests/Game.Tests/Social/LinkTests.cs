/*
 * Covers outgoing links: the rate-us popup, cross-promotion download and popup, the affiliate
 * link, and plain link buttons. Each test checks EngineDriver.LastOpenedUrl, saved keys, or the
 * offline error label. The cross-promotion test serves a campaign folder from a local
 * FolderServer, mapped in through PRITEZA_HOST_MAP.
 */
using System;
using System.IO;
using Game.Tests.Framework;
using UnityEngine;
using Xunit;

namespace Game.Tests.Social
{
	public class LinkTests : SocialTest
	{
		/// <summary>
		/// Expected from both the rate-us popup and a link button of type RateUsButton.
		/// </summary>
		const string STORE_LINK = "https://play.google.com/store/apps/details?id=com.example.priteza";
		/// <summary>
		/// One campaign whose user-facing name fills the popup label and whose market URL carries
		/// placeholders for the token and placement.
		/// </summary>
		const string CAMPAIGN_JSON = "{\"cross_promotion_campaign\":{"
			+ "\"general_properties\":{\"user_facing_name\":\"Arcade Game\",\"campaign_revision\":1,\"minimum_level\":0,\"daily_impression_limit\":0,"
			+ "\"recently_shown_cooldown_seconds\":0,\"waterfall_advance_criteria\":\"impressions\",\"criteria_value\":3},"
			+ "\"market_urls\":{\"google\":\"market://details?id=com.example.arcade&referrer={GAME_TOKEN}&placement={PLACEMENT_TYPE}\"},"
			+ "\"package_names\":{\"google\":\"com.example.arcade\"}}}";

		[Fact]
		public void rate_us_opens_the_store_page_and_saves_that_it_was_answered()
		{
			SocialScene.load_game_scene();
			// A fresh save may show rate-us.
			Assert.True(PopupRateUs.can_show_rate_us());
			PopupRateUs popup = SocialScene.popup<PopupRateUs>(PopupBase.PopupType.RateUs);
			popup.show();
			popup.rate_us_clicked();

			Assert.Equal(STORE_LINK, EngineDriver.LastOpenedUrl);
			Assert.True(SaveSystem.get_bool("RateUs::PopupClicked", false));
			// One show is counted, and answering stops any further rate-us.
			Assert.Equal(1, SaveSystem.get_int("RateUs::TimesShown", 0));
			Assert.True(popup.IsDismissed);
			Assert.False(PopupRateUs.can_show_rate_us());
		}

		[Fact]
		public void rate_us_offline_opens_nothing_and_dont_ask_again_and_the_show_limit_stop_it()
		{
			SocialScene.load_game_scene();
			UILabel error = SocialScene.error_label();
			PopupRateUs popup = SocialScene.popup<PopupRateUs>(PopupBase.PopupType.RateUs);
			SocialScene.set_online(false);
			// Offline, rate-us may not show, and a click opens nothing and saves nothing.
			Assert.False(PopupRateUs.can_show_rate_us());
			popup.show();
			popup.rate_us_clicked();
			Assert.Null(EngineDriver.LastOpenedUrl);
			Assert.Equal("Internet Connection Required", error.text);
			Assert.False(SaveSystem.get_bool("RateUs::PopupClicked", false));

			SocialScene.set_online(true);
			SocialScene.set_ab(ABVariables.RATE_US_TIMES_TO_SHOW, 2);
			Assert.True(PopupRateUs.can_show_rate_us());
			popup.show();
			// With the limit set to 2, showing is allowed, and after one more show it is not;
			// passing null drops the override.
			Assert.False(PopupRateUs.can_show_rate_us());
			SocialScene.set_ab(ABVariables.RATE_US_TIMES_TO_SHOW, null);

			ABVariables.RATE_US_DONT_ASK_ENABLED.debug_set_value(true);
			popup.dont_ask_again_clicked();
			popup.dismiss_clicked();
			Assert.True(SaveSystem.get_bool("RateUs::DontAskClicked", false));
			Assert.False(PopupRateUs.can_show_rate_us());
			ABVariables.RATE_US_DONT_ASK_ENABLED.debug_clear_set_value();
			// The saved don't-ask answer only blocks while the option is enabled, so clearing the
			// override allows rate-us again.
			Assert.True(PopupRateUs.can_show_rate_us());
		}

		[Fact]
		public void the_cross_promotion_popup_sends_to_the_campaigns_store_link_and_the_icon_counts_an_impression()
		{
			SocialScene.clear_cross_promo();
			string folder = Path.Combine(Path.GetTempPath(), "crosspromo-" + Guid.NewGuid().ToString("N"));
			// The campaign folder follows Version1/<campaign> with its json and a small icon.
			Directory.CreateDirectory(Path.Combine(folder, "Version1", "Arcade"));
			File.WriteAllText(Path.Combine(folder, "Version1", "Arcade", "Arcade.json"), CAMPAIGN_JSON);
			File.WriteAllBytes(Path.Combine(folder, "Version1", "Arcade", "Arcade_small.png"), new byte[] { 1, 2, 3 });
			using (var server = new FolderServer(folder))
			{
				// The campaign host is mapped onto the local server's port.
				Environment.SetEnvironmentVariable("PRITEZA_HOST_MAP", TestRun.HOST_MAP + ",crosspromo-cdn.example=127.0.0.1:" + server.Port);
				ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.debug_clear_set_value();
				// The waterfall must be set before the scene loads and is cleared once the
				// download is ready.
				ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.debug_set_value(new object[] { "Arcade" });
				SocialScene.load_game_scene(make_cross_promo_prefab);
				// Waits up to 30 seconds for the download.
				Assert.True(Loopback.run_until(() => CrossPromo.IsCrossPromotionReady, 30f));
				ABVariables.CROSS_PROMO_CAMPAIGN_WATERFALL.debug_clear_set_value();
			}
			Directory.Delete(folder, true);

			UITexture icon_texture = TestScene.make<UITexture>("IconTexture");
			TestScene.set(TestScene.make<UICrossPromoIcon>("CrossPromoIcon"), "m_texture", icon_texture);
			// One step lets the icon take the small texture and record an impression in the
			// waterfall file.
			EngineDriver.step();
			Assert.Same(CrossPromo.DownloadedTextures["small"], icon_texture.mainTexture);
			Assert.Contains("\"total_impressions_ever\":1", File.ReadAllText(Path.Combine(Application.persistentDataPath, "CrossPromo", "CrossPromoWaterfall.json")));

			string declined = null;
			CrossPromo.on_cross_promo_decline_event += campaign => declined = campaign;
			InternalCrossPromoUI button = TestScene.make<InternalCrossPromoUI>("CrossPromoButton");
			button.show_cross_promo_popup();
			var popup = (InternalCrossPromoPopUp)UnityEngine.Object.FindObjectOfType(typeof(InternalCrossPromoPopUp));
			Assert.Equal("Play Arcade Game!", popup.GetComponentInChildren<UILabel>().text);
			// The back button counts as a decline, reported with the campaign name.
			popup.hardware_back_pressed();
			Assert.Equal("Arcade", declined);

			button.show_cross_promo_popup();
			popup.send_to_app_store();
			Assert.StartsWith("market://details?id=com.example.arcade&referrer=", EngineDriver.LastOpenedUrl);
			// The placement placeholder is filled with Internal for this button.
			Assert.EndsWith("&placement=Internal", EngineDriver.LastOpenedUrl);
			// The promoted package is saved as the last download, and the popup closes.
			Assert.Equal("com.example.arcade", PlayerPrefs.GetString("CrossPromo::LastDownload"));
			Assert.True(popup.IsDismissed);

			SocialScene.clear_cross_promo();
		}

		[Fact]
		public void offline_the_cross_promotion_button_shows_the_no_internet_message_and_opens_no_popup()
		{
			SocialScene.load_game_scene(() =>
			{
				GameObject prefab = new GameObject("ErrorMessage");
				UILabel label = TestScene.make<UILabel>("Label", prefab);
				EngineDriver.register_resource("ErrorMessage", prefab);
				PopupError error = prefab.AddComponent<PopupError>();
				TestScene.set(error, "m_error_label", label);
				TestScene.set(error, "m_popup_type", PopupBase.PopupType.ErrorMessage);
				TestScene.set(prefab.AddComponent<PopupMessagePriteza>(), "m_popup_error", error);
				// The error prefab is registered and wired into UIPrefabReferences before the
				// scene needs it.
				TestScene.set(UnityEngine.Object.FindObjectOfType(typeof(UIPrefabReferences)), "m_error_message", prefab);
			});
			EngineDriver.step_seconds(6f);
			SocialScene.set_online(false);
			TestScene.make<InternalCrossPromoUI>("CrossPromoButton").show_cross_promo_popup();

			Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(InternalCrossPromoPopUp)));
			var shown = (PopupError)UnityEngine.Object.FindObjectOfType(typeof(PopupError));
			Assert.Equal("Internet Connection Required", shown.GetComponentInChildren<UILabel>().text);
		}

		static void make_cross_promo_prefab()
		{
			GameObject prefab = new GameObject("InternalCrossPromo");
			UILabel label = TestScene.make<UILabel>("Description", prefab);
			// A format string that the popup fills with the campaign's user-facing name.
			label.text = "Play {0}!";
			UITexture texture = TestScene.make<UITexture>("Texture", prefab);
			EngineDriver.register_resource("InternalCrossPromo", prefab);
			InternalCrossPromoPopUp popup = prefab.AddComponent<InternalCrossPromoPopUp>();
			TestScene.set(popup, "m_description_label", label);
			TestScene.set(popup, "m_promo_game_texture", texture);
			TestScene.set(popup, "m_popup_type", PopupBase.PopupType.InternalCrossPromo);
			TestScene.set(UnityEngine.Object.FindObjectOfType(typeof(UIPrefabReferences)), "m_internal_cross_promo", prefab);
		}

		[Fact]
		public void a_missing_link_table_leaves_the_affiliate_button_off()
		{
			SocialScene.load_game_scene();
			SocialScene.add_current_group("Group 5", "Artist", "NEW SONG");
			PopupSuccess popup = SocialScene.popup<PopupSuccess>(PopupBase.PopupType.Success);
			GameObject google_link = new GameObject("GoogleLink");
			TestScene.set(popup, "m_google_link", google_link);
			popup.show();

			// With no link table the affiliate button stays off, a click opens nothing, and no
			// table file is written.
			Assert.False(google_link.activeSelf);
			popup.on_affiliate_link_clicked();
			Assert.Null(EngineDriver.LastOpenedUrl);
			Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "affiliate_links.json")));
		}

		[Fact]
		public void a_link_button_opens_its_url_and_offline_shows_the_dialog_instead()
		{
			SocialScene.load_game_scene();
			UIWWWButton link = TestScene.make<UIWWWButton>("LinkButton");
			TestScene.set(link, "m_hyperlink", "http://www.example.com/privacy");
			link.SendMessage("OnClick");
			Assert.Equal("http://www.example.com/privacy", EngineDriver.LastOpenedUrl);

			// This link type replaces the hyperlink with the store link.
			TestScene.set(link, "m_url_data_app_type", AppType.RateUsButton);
			link.SendMessage("OnClick");
			Assert.Equal(STORE_LINK, EngineDriver.LastOpenedUrl);

			UILabel error = SocialScene.error_label();
			SocialScene.set_online(false);
			// Clearing the last URL lets the null check prove the offline click opened nothing.
			EngineDriver.LastOpenedUrl = null;
			link.SendMessage("OnClick");
			Assert.Null(EngineDriver.LastOpenedUrl);
			Assert.Equal("Internet Connection Required", error.text);
		}
	}
}
