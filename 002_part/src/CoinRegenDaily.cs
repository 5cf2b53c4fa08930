/*
 * Daily coin regeneration: each check-in day since the last stored one adds the base award, up to
 * the cap. The current date comes from the network clock or the device's UTC clock, depending on a
 * configuration variable. It is snapped to a check-in date and compared with the saved last
 * check-in date on startup and on app resume. The award amount and the last check-in date are
 * saved together.
 */
using System;
using UnityEngine;

public class CoinRegenDaily : CoinRegenBase 
{
    private const string LAST_CHECK_IN_DATE_SAVE_KEY = "CoinRegen::LastCheckIn";


    private DateTime m_last_check_in_date = DateTime.MinValue;



    public override int MaxStorableAmount
    {
        get { return ABVariables.COIN_REGEN_MAX_AWARD_AMOUNT.Value; }
    }

    public override TimeSpan TimeRemaining
    {
        get 
        {
            if (ImmediateCollectFirstSession)
            {
                return new TimeSpan();
            }

            // The next award is due one day after the last stored check-in; a due time in the past
            // yields zero.
            DateTime next_check_in = m_last_check_in_date.AddDays(1);

            DateTime current_date;
            if(ABVariables.COIN_REGEN_REQUIRE_NETWORK.Value)
            {
                current_date = NetworkTime.ProjectedDate;
            }
            else
            {
                current_date = DateTime.UtcNow;
            }
            
            TimeSpan time_remaining = (next_check_in - current_date);
            if (time_remaining.TotalSeconds > 0)
            {
                return time_remaining;
            }
            return new TimeSpan();

        }
    }

    public DateTime LastCheckInDate
    {
        get { return m_last_check_in_date; }
    }

    public override void initialize()
    {
        // The base initialize calls this class's load, so the saved last check-in date is ready
        // before any date is processed below.
        base.initialize();

        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;

        if(ABVariables.COIN_REGEN_REQUIRE_NETWORK.Value)
        {
            if(NetworkTime.IsLoginDateSet)
            {
                on_date_query_success_listener(NetworkTime.ProjectedDate);
            }
            else
            {
                // When the network date is not yet known, this waits for the query event; the
                // listener unsubscribes itself, so it runs once per subscription.
                NetworkTime.on_date_query_success_event += on_date_query_success_listener;
                NetworkTime.update_network_date();
            }
        }
        else
        {
            on_date_query_success_listener(DateTime.UtcNow);
        }
    }

    public override void debug_set_time_remaining(int seconds)
    {
    }

    public override bool collect()
    {
        if(!base.collect())
        {
            return false;
        }
        save();
        return true;
    }

    public override void load()
    {
        base.load();

        m_last_check_in_date = SaveSystem.get_date(LAST_CHECK_IN_DATE_SAVE_KEY, DateTime.MinValue);
    }

    public override void save()
    {
        base.save();
         
        SaveSystem.set_date(LAST_CHECK_IN_DATE_SAVE_KEY, m_last_check_in_date);
    }

    /// <summary>
    /// With network time required, this only subscribes; the date is processed when the next query
    /// success event fires.
    /// </summary>
    private void on_application_resume_listener(bool new_session)
    {
        if(ABVariables.COIN_REGEN_REQUIRE_NETWORK.Value)
        {
            NetworkTime.on_date_query_success_event += on_date_query_success_listener;
        }
        else
        {
            on_date_query_success_listener(DateTime.UtcNow);
        }
    }


    // Acquires the date from the network and saves it.
    private void on_date_query_success_listener(DateTime current_date)
    {
        NetworkTime.on_date_query_success_event -= on_date_query_success_listener;

        DateTime current_check_in_date = convert_to_check_in_date(current_date);


        if(ImmediateCollectFirstSession)
        {
            CurrentAvailableAwardAmount = BaseAwardAmount;
            alert_on_ready_to_collect(CurrentAvailableAwardAmount);
            m_last_check_in_date = current_check_in_date;
            return;
        }

        // Both values are check-in dates, so an equal value means the same day, and an earlier one
        // awards nothing and leaves the saved state unchanged.
        if (current_check_in_date == m_last_check_in_date)
        {
            return;
        }
        if (current_check_in_date < m_last_check_in_date)
        {
            return;
        }


        // Adds one base award per elapsed check-in day and stops once maxed. For example, with the
        // last check-in on day 0, today on day 3, a base of 10 and a cap of 25, the amount goes
        // 10, 20, 30, and the clamp below gives 25. A MinValue last date keeps looping until the
        // cap is reached.
        while (!IsMaxed && m_last_check_in_date < current_check_in_date)
        {
            CurrentAvailableAwardAmount += BaseAwardAmount;

            m_last_check_in_date = m_last_check_in_date.AddDays(1);
        }
        CurrentAvailableAwardAmount = Mathf.Min(CurrentAvailableAwardAmount, MaxStorableAmount);

        if (CurrentAvailableAwardAmount > 0)
        {
            alert_on_ready_to_collect(CurrentAvailableAwardAmount);
        }

        // The stored date jumps to today even when the cap stopped the loop early, so the skipped
        // days are not counted later.
        m_last_check_in_date = current_check_in_date;
        save();
    }


    private DateTime convert_to_check_in_date(DateTime date)
    {
        if(date == DateTime.MinValue)
        {
            return date;
        }

        // Converts to local time, lets MathHelper.floor_to_time apply the configured reset hour,
        // then converts back to UTC so the result matches the stored dates.
        DateTime local_time = TimeZone.CurrentTimeZone.ToLocalTime(date);
        DateTime hourly_adjusted_time = MathHelper.floor_to_time(local_time, ABVariables.COIN_REGEN_DAILY_RESET_HOUR.Value, 0, 0);

        return TimeZone.CurrentTimeZone.ToUniversalTime(hourly_adjusted_time);
    }

}
