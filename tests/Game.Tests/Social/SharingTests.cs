/*
 * Checks the text, links and images of Twitter and Facebook shares posted through
 * SocialNetworkingManager. The test controls on TwitterAndroid and GCFacebookManager allow or
 * refuse log-in and collect the posts. Shares built from the current puzzle quote its blanks and
 * letter pool, while shares given a group quote its record count and best time. Missing log-in and
 * offline cases show messages through the error popup, whose label SocialScene.error_label
 * attaches so its text can be read.
 */
using System;
using Prime31;
using UnityEngine;
using Xunit;

namespace Game.Tests.Social
{
	public class SharingTests : SocialTest
	{
		/// <summary>
		/// Expected after the share text of every tweet and before the hashtag.
		/// </summary>
		const string STORE_LINK = "https://play.google.com/store/apps/details?id=com.example.priteza";

		static PopupSocialNetworking load_with_twitter()
		{
			// The scene data adds the GCTwitter object before the first step; the confirmation
			// popup is then fetched from the popup manager.
			SocialScene.load_game_scene(() => TestScene.make<GCTwitter>("GCTwitter"));
			return SocialScene.popup<PopupSocialNetworking>(PopupBase.PopupType.TwitterConfirmation);
		}

		static PuzzleGroup platinum_group()
		{
			PuzzleGroup group = SocialScene.add_current_group("Group 5", "Artist", "NEW SONG");
			// Two records and a best time of 95 seconds, which the brag texts render as "double
			// stars" and "01:35".
			TestScene.set(group, "<CurrentPlatinumRecords>k__BackingField", 2);
			TestScene.set(group, "m_best_platinum_group_timer", 95f);
			return group;
		}

		[Fact]
		public void a_logged_in_tweet_carries_the_text_store_link_hashtag_and_the_halved_screenshot()
		{
			PopupSocialNetworking popup = load_with_twitter();
			TwitterAndroid.test_set_can_log_in("fan");
			SocialNetworkingManager.Instance.post_to_twitter();
			// The manager only opens the confirmation popup. Nothing is posted until the popup's
			// own post_to_twitter runs and a step passes.
			Assert.False(popup.IsDismissed);

			popup.post_to_twitter();
			EngineDriver.step();
			var post = Assert.Single(TwitterAndroid.Posts);
			Assert.Equal("Do you know music? Help me figure out this puzzle! " + STORE_LINK + " #4pics1song", post.Status);
			// Bytes 16 to 19 of the image are read as a big-endian integer and must equal half the
			// screen width, for example 512 on a 1024-wide screen.
			Assert.Equal(Screen.width / 2, post.Image[16] << 24 | post.Image[17] << 16 | post.Image[18] << 8 | post.Image[19]);
			// A successful log-in stores the user name in PlayerPrefs.
			Assert.Equal("fan", PlayerPrefs.GetString("Twit::login"));
		}

		[Fact]
		public void a_platinum_brag_names_the_records_group_and_best_time()
		{
			PopupSocialNetworking popup = load_with_twitter();
			TwitterAndroid.test_set_can_log_in("fan");
			SocialNetworkingManager.Instance.post_to_twitter(false, platinum_group());
			popup.post_to_twitter();
			Assert.Equal("I got double stars in group Group 5! Can you beat my best time of 01:35? " + STORE_LINK + " #4pics1song", Assert.Single(TwitterAndroid.Posts).Status);
		}

		[Fact]
		public void without_a_twitter_log_in_the_error_shows_and_a_later_log_in_still_works()
		{
			PopupSocialNetworking popup = load_with_twitter();
			UILabel error = SocialScene.error_label();
			SocialNetworkingManager.Instance.post_to_twitter();
			// Posting without a log-in shows the error text and dismisses the popup. A later
			// allowed log-in opens it again, and logging out from the popup posts nothing.
			Assert.Equal("We're sorry. Twitter has had an error logging in.", error.text);
			Assert.True(popup.IsDismissed);

			TwitterAndroid.test_set_can_log_in("fan");
			SocialNetworkingManager.Instance.post_to_twitter();
			Assert.False(popup.IsDismissed);
			popup.log_out_of_twitter();
			Assert.False(TwitterAndroid.isLoggedIn());
			Assert.Empty(TwitterAndroid.Posts);
		}

		[Fact]
		public void a_logged_in_facebook_help_request_posts_the_puzzle_and_saves_the_log_in()
		{
			SocialScene.load_game_scene();
			SocialScene.add_current_group("Group 5", "Artist", "NEW SONG");
			GCFacebookManager.test_set_can_log_in(true);
			SocialNetworkingManager.Instance.post_to_facebook();

			FacebookPostData post = Assert.Single(GCFacebookManager.Posts);
			Assert.Equal("Do you know this song?", post.Message);
			Assert.Equal("4 Pics 1 Song", post.Name);
			// For "NEW SONG" each letter becomes an underscore and the word break becomes an
			// ideographic space. The letter pool is the unspaced solution plus "XQ", as
			// add_current_group sets it.
			Assert.Equal("_ _ _ \u3000_ _ _ _. Possible letters: N E W S O N G X Q. Think you know music? Play for free today!", post.Description);
			Assert.StartsWith("https://go.onelink.me/", post.Link.AbsoluteUri);
			Assert.Equal(new Uri("http://puzzle-images.example/song.jpg"), post.Picture);
			Assert.True(SocialNetworkingManager.HasEverLoggedIntoFacebook);
			// The log-in flag reaches the save system only through save_instance_data.
			SocialNetworkingManager.Instance.save_instance_data();
			Assert.True(SaveSystem.get_bool("PGM::m_has_ever_logged_into_facebook"));
		}

		[Fact]
		public void without_a_facebook_log_in_nothing_is_posted_and_a_later_score_post_works()
		{
			SocialScene.load_game_scene();
			PuzzleGroup group = platinum_group();
			// Without a log-in nothing is posted and the flag stays false. Allowing log-in and
			// posting again yields exactly one post, using the group's double-star image.
			SocialNetworkingManager.Instance.post_to_facebook(false, group);
			Assert.Empty(GCFacebookManager.Posts);
			Assert.False(SocialNetworkingManager.HasEverLoggedIntoFacebook);

			GCFacebookManager.test_set_can_log_in(true);
			SocialNetworkingManager.Instance.post_to_facebook(false, group);
			FacebookPostData post = Assert.Single(GCFacebookManager.Posts);
			Assert.StartsWith("I got double stars in group Group 5!", post.Description);
			Assert.Equal(new Uri("http://images.example/Double.png"), post.Picture);
		}

		[Fact]
		public void offline_sharing_shows_the_no_internet_dialog_and_tries_no_log_in()
		{
			SocialScene.load_game_scene();
			UILabel error = SocialScene.error_label();
			SocialScene.set_online(false);
			GCFacebookManager.test_set_can_log_in(true);
			TwitterAndroid.test_set_can_log_in("fan");
			// Offline, both shares stop at the no-connection message and neither service ends up
			// logged in, even though both log-ins are allowed.
			SocialNetworkingManager.Instance.post_to_facebook();
			SocialNetworkingManager.Instance.post_to_twitter();
			Assert.Equal("Internet Connection Required", error.text);
			Assert.False(GCFacebookManager.Instance.IsLoggedIn);
			Assert.False(TwitterAndroid.isLoggedIn());
		}
	}
}
