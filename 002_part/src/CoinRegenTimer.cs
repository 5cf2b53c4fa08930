/*
 * Timer-based coin regeneration: after each collection, a countdown of the configured minutes
 * restarts, and a per-frame check fills the award once the countdown reaches zero. The award size
 * is chosen from the player's current currency by bucket thresholds plus a small random offset,
 * and the same amount also serves as the cap.
 */
using System;
using CyleBex;
using UnityEngine;

public class CoinRegenTimer : CoinRegenBase 
{
    public const string REGEN_TIMER_KEY = "CoinRegen::limited_currency_regen_timer";



    public TimeSpan MaturityTimeSpan
    {
        get { return TimeSpan.FromMinutes(ABVariables.COIN_REGEN_TIME_MINUTES.Value); }
    }

    public override int BaseAwardAmount
    {
        get { return get_reward_amount(); }
    }

    /// <summary>
    /// Each read calls get_reward_amount again, so the cap can differ between reads by the random
    /// offset.
    /// </summary>
    public override int MaxStorableAmount
    {
        get { return BaseAwardAmount; }
    }

    public override TimeSpan TimeRemaining
    {
        get 
        {
            if (ImmediateCollectFirstSession)
            {
                return new TimeSpan();
            }
            TimeSpan time_remaining = TimerManager.get_time_remaining(REGEN_TIMER_KEY);
            if (time_remaining.TotalSeconds >= 0)
            {
                return time_remaining;
            }
            return new TimeSpan();
        }
    }



    public override void initialize()
    {
        // Hooks into per-frame updates before the base loads the saved award.
        UnityEventManager.Instance.on_unity_update_event += on_unity_update_listener;
        base.initialize();
    }

    private void on_unity_update_listener(float delta_time)
    {
        // Once an award is pending, no further timer checks run until collect sets the award back
        // to zero.
        if(CurrentAvailableAwardAmount > 0)
        {
            return;
        }

        if(TimerManager.get_time_remaining(REGEN_TIMER_KEY).TotalSeconds <= 0)
        {
            CurrentAvailableAwardAmount = get_reward_amount();
            if (CurrentAvailableAwardAmount > 0)
            {
                alert_on_ready_to_collect(CurrentAvailableAwardAmount);
            }
        }
    }

    public override void debug_set_time_remaining(int seconds)
    {
        TimerManager.clear_timer(REGEN_TIMER_KEY);
        if(ABVariables.COIN_REGEN_REQUIRE_NETWORK.Value)
        {
            TimerManager.add_network_timer(REGEN_TIMER_KEY, TimeSpan.FromSeconds(seconds));
        }
        else
        {
            TimerManager.add_date_timer(REGEN_TIMER_KEY, DateTime.UtcNow.Add(TimeSpan.FromSeconds(seconds)), true);
        }
    }

    public override bool collect()
    {
        if(!base.collect())
        {
            return false;
        }

        // Restarts the countdown from now, using a network timer or a UTC date timer to match the
        // network requirement, then saves the zeroed award.
        TimerManager.clear_timer(REGEN_TIMER_KEY);
        if (ABVariables.COIN_REGEN_REQUIRE_NETWORK.Value)
        {
            TimerManager.add_network_timer(REGEN_TIMER_KEY, MaturityTimeSpan);
        }
        else
        {
            TimerManager.add_date_timer(REGEN_TIMER_KEY, DateTime.UtcNow.Add(MaturityTimeSpan), true);
        }
        save();
        return true;
    }

    private int get_reward_amount()
    {
        int currency = MonoBehaviourSingleton<PlayerResourceManager>.Instance.CurrentCurrency;

        // Bucket D is the default. Thresholds A, B and C are tried in that order, and the first
        // one the currency reaches sets the amount; for example, with A=1000, B=500, C=100 and 600
        // coins, bucket B applies.
        int reward_amount = ABVariables.COIN_REGEN_REWARD_AMOUNT_BUCKET_D.Value;

        if (currency >= ABVariables.COIN_REGEN_PLAYER_COINS_BUCKET_A.Value)
        {
            reward_amount = ABVariables.COIN_REGEN_REWARD_AMOUNT_BUCKET_A.Value;
        }
        else if (currency >= ABVariables.COIN_REGEN_PLAYER_COINS_BUCKET_B.Value)
        {
            reward_amount = ABVariables.COIN_REGEN_REWARD_AMOUNT_BUCKET_B.Value;
        }
        else if (currency >= ABVariables.COIN_REGEN_PLAYER_COINS_BUCKET_C.Value)
        {
            reward_amount = ABVariables.COIN_REGEN_REWARD_AMOUNT_BUCKET_C.Value;
        }

        // The integer Range excludes its upper bound, so the offset runs from -5 to 4.
        reward_amount += UnityEngine.Random.Range(-5, 5);

        if(reward_amount <= 0)
        {
            reward_amount = ABVariables.COIN_REGEN_REWARD_AMOUNT_BUCKET_A.DefaultValue - 6;
        }

        return reward_amount;
    }
}
