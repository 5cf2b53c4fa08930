/*
 * Shared base for coin regeneration modes: holds the pending award, persists it under one save
 * key, and raises a ready event when coins can be collected. Subclasses supply the cap, the
 * countdown and the debug timer hook, and may override the award size, loading, saving and
 * collecting.
 */
using System;
using UnityEngine;
using System.Diagnostics;

public abstract class CoinRegenBase 
{
    private const string CURRENT_AWARD_AMOUNT_KEY = "CoinRegen::coins_to_be_collected";

    public event Action<int> on_coins_ready_event;


    public abstract int MaxStorableAmount { get; }

    public abstract TimeSpan TimeRemaining { get; }
    

    public int CurrentAvailableAwardAmount { get; protected set; }


    public virtual int BaseAwardAmount
    {
        get { return ABVariables.COIN_REGEN_BASE_AWARD_AMOUNT.Value; }
    }

    public bool ImmediateCollectFirstSession
    {
        // True only before the player has ever collected and while the first-collect-instant
        // variable is on.
        get { return MonoBehaviourSingleton<CoinRegenManager>.Instance.TimesCollected == 0 && ABVariables.COIN_REGEN_FIRST_COLLECT_INSTANT.Value; }
    }

    public bool IsMaxed
    {
        get { return CurrentAvailableAwardAmount >= MaxStorableAmount; }
    }

    public bool CanCollect
    {
        get { return CurrentAvailableAwardAmount > 0; }
    }


    /// <summary>
    /// Loads first so the saved amount is in place; the first-session instant award then overrides
    /// it, and any positive amount is announced to listeners.
    /// </summary>
    public virtual void initialize()
    {
        load();

        if(ImmediateCollectFirstSession)
        {
            CurrentAvailableAwardAmount = BaseAwardAmount;
        }
        if (CurrentAvailableAwardAmount > 0)
        {
            alert_on_ready_to_collect(CurrentAvailableAwardAmount);
        }
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public abstract void debug_set_time_remaining(int seconds);

    /// <summary>
    /// Returns true here; overrides call this first and stop if it returns false.
    /// </summary>
    public virtual bool collect()
    {
        CurrentAvailableAwardAmount = 0;

        return true;
    }



    protected void alert_on_ready_to_collect(int amount)
    {
        if(on_coins_ready_event != null)
        {
            on_coins_ready_event(CurrentAvailableAwardAmount);
        }
    }

    #region Load_And_Save

    public virtual void load()
    {
        CurrentAvailableAwardAmount = SaveSystem.get_int(CURRENT_AWARD_AMOUNT_KEY, 0);
    }

    public virtual void save()
    {
        SaveSystem.set_int(CURRENT_AWARD_AMOUNT_KEY, CurrentAvailableAwardAmount);
    }
    #endregion
}
