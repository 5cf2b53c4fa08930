/*
 * Drives the notifications manager through application pause and resume, then reads what
 * LocalNotificationService has scheduled. make_manager builds one GameObject carrying the manager
 * and its five notification kinds, with their texts and reward amount written by reflection.
 * Passed as load_game_scene's scene data, it is added after the game scene is built and before the
 * first step. The tests check the order, bodies, titles and fire windows of what gets scheduled,
 * reward grants from an opening payload, and NotificationUtility's fire-time clamp.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests.Social
{
	public class NotificationTests : SocialTest
	{
		/// <summary>
		/// The reward kind gets 25 coins and no text, and the hint kind gets nothing. The other
		/// three get one text each, which is the body the tests later expect.
		/// </summary>
		static NotificationsManager make_manager()
		{
			GameObject go = new GameObject("NotificationsManager");
			NotificationsManager manager = go.AddComponent<NotificationsManager>();
			TestScene.set(go.AddComponent<RewardNotification>(), "m_reward_amount", 25);
			TestScene.set(go.AddComponent<NextDayNotification>(), "m_notification_texts", new[] { "Come back!" });
			TestScene.set(go.AddComponent<ThreeDayNotification>(), "m_notification_texts", new[] { "We miss you" });
			TestScene.set(go.AddComponent<TimedUnlockNotification>(), "m_notification_texts", new[] { "Unlocked" });
			go.AddComponent<HintNotification>();
			return manager;
		}

		[Fact]
		public void the_start_creates_the_managers_and_pausing_schedules_notifications_that_resume_cancels()
		{
			SocialScene.load_game_scene(() => make_manager());
			// SongMetrics exists after loading alone, while SocialNetworkingManager appears only
			// once instantiate_plugins has run.
			Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(SongMetrics)));
			SocialScene.instantiate_plugins();
			Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(SocialNetworkingManager)));
			NotificationsManager manager = NotificationsManager.Instance;
			Assert.Same(manager, TestScene.get<NotificationsManager>(UnityEngine.Object.FindObjectOfType(typeof(PuzzleMain)), "s_notification_instance"));
			SocialScene.add_current_group("Group 5", "Artist", "SONG");

			EngineDriver.pause_application(true);
			var scheduled = LocalNotificationService.Scheduled;
			// The reward notification comes first, with an empty body, about three days out; the
			// next-day text follows. The next-day time must fall between 23 hours and one day plus
			// 17 hours ahead, and inside the 9 to 17 hour window.
			Assert.Equal(new[] { "", "Come back!" }, scheduled.Select(n => n.Body));
			Assert.All(scheduled, n => Assert.Equal("4 Pics 1 Song", n.Title));
			Assert.InRange(scheduled[1].FireTime, DateTime.Now.AddHours(23), DateTime.Now.AddDays(1).AddHours(17));
			Assert.InRange(scheduled[1].FireTime.Hour, 9, 17);
			Assert.InRange(scheduled[0].FireTime, DateTime.Now.AddDays(3).AddHours(-1), DateTime.Now.AddDays(3).AddHours(17));
			Assert.Contains("\"reward\":\"25\"", scheduled[0].CustomDataJson);

			// Resuming cancels every scheduled notification.
			EngineDriver.pause_application(false);
			Assert.Empty(LocalNotificationService.Scheduled);
		}

		[Fact]
		public void opening_from_the_reward_notification_grants_its_coins_three_times_then_the_three_day_reminder_takes_over()
		{
			int coins = ABVariables.STARTING_COINS.Value, rewarded = 0;
			RewardNotification reward = null;
			SocialScene.load_game_scene(() =>
			{
				// This is set before the manager exists, so the opening payload is handled at
				// launch and grants 25 coins.
				LocalNotificationService.test_open_from("{\"reward\":\"25\",\"alert_type_id\":\"RewardNotification\"}");
				reward = make_manager().GetComponent<RewardNotification>();
			});
			SocialScene.add_current_group("Group 5", "Artist", "SONG");
			// The handler is subscribed after the launch grant, so rewarded is set to 25 by hand
			// to count it. Two more grants bring it to 75 and the saved grant count to 3.
			RewardNotification.s_reward_notification_awarded += amount => rewarded += amount;
			Assert.Equal(coins + 25, PlayerResourceManager.Instance.CurrentCurrency);
			rewarded = 25;
			reward.process_notification(new Hashtable { { "reward", "25" } });
			reward.process_notification(new Hashtable { { "reward", "25" } });
			Assert.Equal(75, rewarded);
			Assert.Equal(3, SaveSystem.get_int(RewardNotification.REWARD_SAVE_STRING, 0));

			EngineDriver.pause_application(true);
			// After three grants the reward notification is no longer scheduled, and the three-day
			// text follows the next-day one.
			Assert.Equal(new[] { "Come back!", "We miss you" }, LocalNotificationService.Scheduled.Select(n => n.Body));
		}

		[Fact]
		public void bad_reward_payloads_grant_nothing_and_the_legacy_disabled_setting_schedules_nothing()
		{
			NotificationsManager manager = null;
			SocialScene.load_game_scene(() => manager = make_manager());
			int coins = PlayerResourceManager.Instance.CurrentCurrency;
			RewardNotification reward = manager.GetComponent<RewardNotification>();
			// A negative amount, a non-numeric amount and a null table each leave the coins and
			// the saved grant count unchanged.
			reward.process_notification(new Hashtable { { "reward", "-5" } });
			reward.process_notification(new Hashtable { { "reward", "many" } });
			reward.process_notification(null);
			Assert.Equal(coins, PlayerResourceManager.Instance.CurrentCurrency);
			Assert.Equal(0, SaveSystem.get_int(RewardNotification.REWARD_SAVE_STRING, 0));

			// The legacy key holding 0 is read when the plugins start: it turns notifications off
			// and is deleted, and pausing then schedules nothing.
			PlayerPrefs.SetInt("notifications_enabled", 0);
			SocialScene.instantiate_plugins();
			Assert.False(manager.NotificationsEnabled);
			Assert.False(PlayerPrefs.HasKey("notifications_enabled"));
			EngineDriver.pause_application(true);
			Assert.Empty(LocalNotificationService.Scheduled);
		}

		[Fact]
		public void a_stuck_player_gets_the_hint_reminder_instead_of_the_next_day_one_and_a_timed_unlock_its_own()
		{
			SocialScene.load_game_scene(() => make_manager());
			PuzzleGroup stuck = SocialScene.add_current_group("Group 5", "Artist", "NEW SONG");
			// 200 seconds on the current puzzle, with this group recorded as the last one started,
			// counts as stuck. The hint text naming the solution's first letter then replaces
			// "Come back!".
			TestScene.set(stuck.CurrentPuzzle, "m_time_elapsed", 200f);
			TestScene.set(PuzzleGroupManager.Instance, "<LastPuzzleGroupStarted>k__BackingField", stuck);
			PuzzleGroup locked = SocialScene.add_current_group("Group 6", "Artist", "OTHER SONG");
			// This group stays locked until one more group is done and 30 hours pass, so its
			// unlock notice fires no earlier than about 30 hours out and inside the daily window.
			TestScene.set(locked, "m_puzzle_groups_to_complete_before_unlocking", 1);
			TestScene.set(locked, "m_time_to_unlock", DateTime.Now.AddHours(30));

			EngineDriver.pause_application(true);
			var bodies = LocalNotificationService.Scheduled.Select(n => n.Body).ToList();
			Assert.Equal(new[] { "", "Unlocked", "Need a hint? The first letter is N" }, bodies);
			Assert.InRange(LocalNotificationService.Scheduled[1].FireTime, DateTime.Now.AddHours(29.9), DateTime.Now.AddHours(46));
			Assert.InRange(LocalNotificationService.Scheduled[1].FireTime.Hour, 9, 17);
		}

		[Fact]
		public void the_fire_time_moves_into_the_daily_window()
		{
			// Only the time of day of min and max matters here. 06:30 moves forward to 09:30 the
			// same day, 23:30 moves to 09:30 the next day with the minutes kept, and 12:00,
			// already inside the window, is unchanged.
			DateTime min = DateTime.Today.AddHours(9), max = DateTime.Today.AddHours(17);
			Assert.Equal(new DateTime(2030, 1, 2, 9, 30, 0), NotificationUtility.get_ideal_notification_fire_time(new DateTime(2030, 1, 2, 6, 30, 0), min, max));
			Assert.Equal(new DateTime(2030, 1, 3, 9, 30, 0), NotificationUtility.get_ideal_notification_fire_time(new DateTime(2030, 1, 2, 23, 30, 0), min, max));
			Assert.Equal(new DateTime(2030, 1, 2, 12, 0, 0), NotificationUtility.get_ideal_notification_fire_time(new DateTime(2030, 1, 2, 12, 0, 0), min, max));
		}
	}
}
