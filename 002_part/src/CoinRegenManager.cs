/*
 * Singleton that, when the coin regen variable is on, picks a timer or daily regen object from
 * configuration, forwards its ready event and pays out collections. It also counts collections,
 * which the regen objects read to decide the first-session instant award, and it saves that count
 * with the game state.
 */
using System;
using UnityEngine;

public class CoinRegenManager : MonoBehaviourSingleton<CoinRegenManager> 
{
    private const string COLLECTION_COUNT_KEY = "CoinRegen::times_collected";


    public event Action<int> on_coins_ready_event;
    public event Action<int> on_coins_collected_event;

    public CoinRegenBase RegenTimer { get; private set; }
    public RegenTypes RegenType { get; private set; }

    public int TimesCollected { get; protected set; }


    private void Awake()
    {
        MonoBehaviourSingleton<CoinRegenManager>.Instance = this;
    }

    public void initialize()
    {
        // Set to Disabled first, so an early return or an unknown type value leaves the manager
        // disabled with no regen object.
        RegenType = RegenTypes.Disabled;
        if(!ABVariables.COIN_REGEN_ENABLED.Value)
        {
            return;
        }

        

        // Loaded before the regen object initializes, because its first-session check reads this
        // count through the singleton.
        TimesCollected = SaveSystem.get_int(COLLECTION_COUNT_KEY, 0);

        if(ABVariables.COIN_REGEN_TYPE.Value == ABVariables.COIN_REGEN_TYPE_TIMER)
        {
            RegenType = RegenTypes.Timer;
            RegenTimer = new CoinRegenTimer();
        }
        else if(ABVariables.COIN_REGEN_TYPE.Value == ABVariables.COIN_REGEN_TYPE_DAILY)
        {
            RegenType = RegenTypes.Daily;
            RegenTimer = new CoinRegenDaily();
        }

        if(ABVariables.COIN_REGEN_REQUIRE_NETWORK.Value)
        {
            NetworkTime.update_network_date();
        }

        if (RegenTimer != null)
        {
            // Subscribed before initialize, so a ready event raised during initialization already
            // reaches this manager's listeners.
            RegenTimer.on_coins_ready_event += on_coins_ready_listener;
            RegenTimer.initialize();
        }
    }

    public TimeSpan get_time_remaining()
    {
        
        // With regen disabled or no regen object, this reports the largest span, so callers see
        // nothing as due.
        if(RegenType == RegenTypes.Disabled)
        {
            return TimeSpan.MaxValue;
        }
        if(RegenTimer == null)
        {
            return TimeSpan.MaxValue;
        }

        return RegenTimer.TimeRemaining;
    }

    public int get_current_award_amount()
    {
        if(RegenType == RegenTypes.Disabled)
        {
            return 0;
        }
        if(RegenTimer == null)
        {
            return 0;
        }

        return RegenTimer.CurrentAvailableAwardAmount;
    }


    private void on_coins_ready_listener(int available_coins)
    {
        if (on_coins_ready_event != null)
        {
            on_coins_ready_event(available_coins);
        }
    }

    public bool collect_reward()
    {
        if(!can_collect_reward())
        {
            return false;
        }

        // Read before collect, which zeroes the stored amount.
        int collected_coins = RegenTimer.CurrentAvailableAwardAmount;
        MonoBehaviourSingleton<PlayerResourceManager>.Instance.gain_currency(collected_coins, false, false, PlayerResourceManager.CurrencyGainSource.Regen);
        
        RegenTimer.collect();

        // Incrementing ends the first-session instant award for later checks.
        TimesCollected++;

        if (on_coins_collected_event != null)
        {
            on_coins_collected_event(collected_coins);
        }

        SaveSystem.set_int(COLLECTION_COUNT_KEY, TimesCollected);
        SaveSystem.save_game_state();

        return true;
    }

    public bool can_collect_reward()
    {
        if(RegenTimer != null)
        {
            return RegenTimer.CanCollect;
        }
        return false;
    }

    [System.Diagnostics.Conditional("DEBUG")]
    public void debug_set_time_remaining(int seconds)
    {
        if(RegenTimer != null)
        {
            RegenTimer.debug_set_time_remaining(seconds);
        }
    }


    public enum RegenTypes
    {
        Disabled,
        Timer,
        Daily
    }
}
