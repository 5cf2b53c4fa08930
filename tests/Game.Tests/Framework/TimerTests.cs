/*
 * Checks date, stopwatch and network timers. forget_loaded_timers swaps in an empty static timer
 * table, so later queries must load timers from their saved data, which shows what each timer
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyleBex;
using UnityEngine;
using Xunit;

namespace Game.Tests.Framework
{
	public class TimerTests
	{
		static void forget_loaded_timers()
		{
			// A new empty table makes the next lookup read the saved timer instead of the one in
			// memory.
			Loopback.set_static(typeof(TimerManager), "s_timers", new Dictionary<string, CyleBex.Timer>());
		}

		[Fact]
		public void timers_run_out_survive_a_reload_and_are_cancelled()
		{
			EngineDriver.reset();
			TimerManager.init();

			var date_timer = new TimerDate("Direct", TimeSpan.FromMilliseconds(500));
			TimerManager.add_date_timer("Cooldown", DateTime.UtcNow.AddHours(1));
			forget_loaded_timers();
			Assert.True(TimerManager.get_time_remaining("Cooldown").TotalMinutes > 59);
			Assert.True(TimerDate.load("Direct").TimeRemaining > TimeSpan.Zero);
			// The 600 ms sleep outlasts the 500 ms timer on the real clock.
			Thread.Sleep(600);
			Assert.True(TimerDate.load("Direct").TimeRemaining <= TimeSpan.Zero);

			string cancelled = null;
			// Cancel reports the timer's id through this static handler, which is cleared at the
			// end.
			CyleBex.Timer.on_timer_cancelled_event = id => cancelled = id;
			TimerManager.clear_timer("Cooldown");
			forget_loaded_timers();
			Assert.Equal("Cooldown", cancelled);
			Assert.Equal(TimeSpan.Zero, TimerManager.get_time_remaining("Cooldown"));
			// Clearing also removes the saved target date, so the reloaded timer has nothing left.
			Assert.False(TimeSaver.has_data("TimerManager::Timer_Cooldown:TargetDate"));

			string finished = null;
			Action<string> on_finished = id => finished = id;
			TimerStopwatch.on_timer_finished_event += on_finished;
			TimerManager.add_stopwatch_timer("Midnight", TimeSpan.FromSeconds(1));
			EngineDriver.step_seconds(0.9f);
			Assert.Null(finished);
			// 0.9 s of steps stays short of the 1 s stopwatch; 0.2 s more passes it and the finish
			// event fires.
			EngineDriver.step_seconds(0.2f);
			TimerStopwatch.on_timer_finished_event -= on_finished;
			Assert.Equal("Midnight", finished);
			CyleBex.Timer.on_timer_cancelled_event = null;
		}

		[Fact]
		public void unknown_timer_has_no_time_left_and_a_network_timer_counts_its_whole_duration_from_the_network_date()
		{
			EngineDriver.reset();
			Assert.Equal(TimeSpan.Zero, TimerManager.get_time_remaining("Never added"));
			Loopback.set_static(typeof(NetworkTime), "IsLoginDateSet", false);
			// Without a login date the network timer still saves its target and reports its full 5
			// minutes.
			TimerManager.add_network_timer("Regen", TimeSpan.FromMinutes(5));
			Assert.Equal(TimeSpan.FromMinutes(5), TimerManager.get_time_remaining("Regen"));
			Assert.True(TimeSaver.has_data("TimerManager::Timer_Regen:NetworkTargetDate"));

			Loopback.set_static(typeof(NetworkTime), "LastConfirmedDate", new DateTime(2030, 1, 1));
			Loopback.set_static(typeof(NetworkTime), "TimeOfLastConfirmedDate", Time.time);
			Loopback.set_static(typeof(NetworkTime), "IsLoginDateSet", true);
			Assert.Equal(TimeSpan.FromMinutes(5), TimerManager.get_time_remaining("Regen"));
			// Stepping the engine advances the game time the network date is measured from: 60.5 s
			// of steps take the reloaded timer from 5 to 4 minutes.
			EngineDriver.step_seconds(60.5f);
			forget_loaded_timers();
			Assert.Equal(TimeSpan.FromMinutes(4), TimerManager.get_time_remaining("Regen"));
			TimerManager.clear_timer("Regen");
			Loopback.set_static(typeof(NetworkTime), "IsLoginDateSet", false);
		}
	}
}
