/*
 * Checks the coin and hint wallet and the coin regen manager after launch(): gains and spends are
 * checked against SaveSystem keys and HUD labels, and regen settings set through ab() before
 * launch() choose daily or timer mode.
 */
using System;
using System.Threading;
using CyleBex;
using Game.Tests.Start;
using UnityEngine;
using Xunit;

namespace Game.Tests.Wallet
{
	public class WalletTests : GameTest
	{
		private static PlayerResourceManager Wallet
		{
			get { return MonoBehaviourSingleton<PlayerResourceManager>.Instance; }
		}

		private static CoinRegenManager Regen
		{
			get { return MonoBehaviourSingleton<CoinRegenManager>.Instance; }
		}

		[Fact]
		public void coins_and_hints_are_saved_at_once_shown_on_the_hud_and_a_spend_beyond_the_balance_is_refused()
		{
			launch();
			UILabel coins = TestScene.make<UILabel>("Coins");
			UILabel hints = TestScene.make<UILabel>("Hints");
			HUDUIManager.Instance.register_hud_element(coins, HUDUIManager.HudElements.Currency);
			HUDUIManager.Instance.register_hud_element(hints, HUDUIManager.HudElements.Hints);

			// The 50 coins are saved at once (500 to 550), but the label counts up: after one step
			// it reads between 501 and 549, and after 200 more it shows 550.
			Wallet.gain_currency(50, false, false, PlayerResourceManager.CurrencyGainSource.Video);
			Assert.Equal(550, SaveSystem.get_int("PM::currency_amount"));
			EngineDriver.step();
			Assert.InRange(int.Parse(coins.text), 501, 549);
			EngineDriver.step(200);
			Assert.Equal("550", coins.text);

			// A spend of exactly the balance is allowed and one coin more is refused.
			Assert.False(Wallet.can_spend_currency_amount(551));
			Assert.True(Wallet.can_spend_currency_amount(550));
			Wallet.spend_currency(550, false, true, PlayerResourceManager.CurrencySpendSource.Theme);
			Assert.Equal(0, SaveSystem.get_int("PM::currency_amount", -1));

			// Four hint spends bring the saved count to 0, after which can_spend_hint is false.
			for (int i = 0; i < 4; i++)
			{
				Wallet.spend_hint(PlayerResourceManager.HintSpendSource.Power);
			}
			Assert.False(Wallet.can_spend_hint());
			Assert.Equal(0, SaveSystem.get_int("RM::hints_amount", -1));
			Wallet.gain_hints(2, false, true, PlayerResourceManager.HintGainSource.InGameStore);
			Assert.Equal(2, SaveSystem.get_int("RM::hints_amount"));
			EngineDriver.step();
			Assert.Equal("0", coins.text);
			Assert.Equal("2", hints.text);
		}

		[Fact]
		public void infinite_coins_pin_the_balance_and_show_the_sideways_eight()
		{
			launch();
			UILabel coins = TestScene.make<UILabel>("Coins");
			HUDUIManager.Instance.register_hud_element(coins, HUDUIManager.HudElements.Currency);
			// With infinite coins, a spend leaves the balance at int.MaxValue, the label shows
			// "8", and nothing is written under the currency key, so the -1 default comes back.
			Wallet.InfiniteCoinsEnabled = true;
			Wallet.spend_currency(100, false, true, PlayerResourceManager.CurrencySpendSource.Theme);
			EngineDriver.step();
			Assert.Equal(int.MaxValue, Wallet.CurrentCurrency);
			Assert.True(Wallet.can_spend_currency_amount(int.MaxValue));
			Assert.Equal("8", coins.text);
			Assert.Equal(-1, SaveSystem.get_int("PM::currency_amount", -1));
		}

		/// <summary>
		/// The regen variables are set before launch() so the regen manager starts with them.
		/// </summary>
		private void regen(string type, bool first_collect_instant)
		{
			ab(ABVariables.COIN_REGEN_ENABLED, true);
			ab(ABVariables.COIN_REGEN_TYPE, type);
			ab(ABVariables.COIN_REGEN_REQUIRE_NETWORK, false);
			ab(ABVariables.COIN_REGEN_FIRST_COLLECT_INSTANT, first_collect_instant);
			launch();
		}

		[Fact]
		public void daily_regen_grants_once_a_day_and_nothing_for_a_clock_set_backwards()
		{
			const string LAST_CHECK_IN = "CoinRegen::LastCheckIn";
			regen(ABVariables.COIN_REGEN_TYPE_DAILY, true);
			Assert.Equal(CoinRegenManager.RegenTypes.Daily, Regen.RegenType);
			Assert.Equal(30, Regen.get_current_award_amount());
			// An instant first collect adds 30 coins to the 500 start, giving 530.
			Assert.True(Regen.collect_reward());
			Assert.Equal(530, Wallet.CurrentCurrency);
			Assert.Equal(1, SaveSystem.get_int("CoinRegen::times_collected"));

			// Initializing again on the same day offers nothing.
			Regen.initialize();
			Assert.Equal(0, Regen.get_current_award_amount());
			Assert.False(Regen.collect_reward());

			DateTime today = SaveSystem.get_date(LAST_CHECK_IN);
			// Moving the last check-in back one day makes the 30-coin award available again, and
			// collecting stamps today's date.
			SaveSystem.set_date(LAST_CHECK_IN, today.AddDays(-1));
			Regen.initialize();
			Assert.Equal(30, Regen.get_current_award_amount());
			Assert.True(Regen.collect_reward());
			Assert.Equal(today, SaveSystem.get_date(LAST_CHECK_IN));

			// A last check-in two days in the future gives no award and is left unchanged.
			SaveSystem.set_date(LAST_CHECK_IN, today.AddDays(2));
			Regen.initialize();
			Assert.Equal(0, Regen.get_current_award_amount());
			Assert.Equal(today.AddDays(2), SaveSystem.get_date(LAST_CHECK_IN));
		}

		[Fact]
		public void timer_regen_builds_up_an_award_when_the_timer_runs_out_and_collecting_restarts_it()
		{
			regen(ABVariables.COIN_REGEN_TYPE_TIMER, false);
			EngineDriver.step();
			int award = Regen.get_current_award_amount();
			// After one step the timer award is between 15 and 24, and collecting restarts a timer
			// of more than 239 minutes.
			Assert.InRange(award, 15, 24);
			Assert.True(Regen.collect_reward());
			Assert.Equal(500 + award, Wallet.CurrentCurrency);
			EngineDriver.step(5);
			Assert.Equal(0, Regen.get_current_award_amount());
			Assert.True(Regen.get_time_remaining() > TimeSpan.FromMinutes(239));

			// Replacing the timer with one ending 200 ms ahead shows no award until 250 ms of real
			// time have passed and the engine steps again.
			TimerManager.add_date_timer(CoinRegenTimer.REGEN_TIMER_KEY, DateTime.UtcNow.AddMilliseconds(200));
			EngineDriver.step();
			Assert.Equal(0, Regen.get_current_award_amount());
			Thread.Sleep(250);
			EngineDriver.step();
			Assert.True(Regen.can_collect_reward());
		}
	}
}
