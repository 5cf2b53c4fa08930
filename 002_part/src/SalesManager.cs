/*
 * Tracks the remaining time of two timed sales, each tied to an ABVariableString holding its end
 * date. setup registers both sales and computes their remaining seconds. It also subscribes to
 * network-time, ABTestManager download and reconnection events that recompute them. Each active
 * sale gets one countdown coroutine that ticks a local value down and re-reads the source when it
 * runs out. Changes are announced through on_sale_change_event and IAPManager.process_sales.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SalesManager : MonoBehaviourSingleton<SalesManager>
{
  public enum SaleType
  {
    Invalid       = -1,

    TapjoySale    = 0,
    CoinSale      = 1,
  }
  
  private class SaleInfo
  {
    public ABVariableString ABVariableConnection;
    /// <summary>
    /// Seconds left; any nonzero value counts as active.
    /// </summary>
    public float  TimeRemaining;
    /// <summary>
    /// Prevents a second countdown coroutine for the same sale.
    /// </summary>
    public bool   IsCoroutineStarted;

    public SaleInfo(ABVariableString connection)
    {
      ABVariableConnection = connection;
    }
    
    public bool IsActive
    {
      get
      {
        return (TimeRemaining != 0);
      }
    }
  }

  public static event Action<SaleType, bool> on_sale_change_event;

  private const     string SALE_TIME_SAVE_KEY_PREFIX = "SalesManager::";
  public  const     float  TIMER_POLL_RATE          = 0.5f;
  
  private Dictionary<SaleType, SaleInfo> m_sale_info_table = new Dictionary<SaleType,SaleInfo>();

  ///////////////////////////////////////////////////////////////////////////////////////////////////////
  // public functions

  public void setup()
  {
    m_sale_info_table[SaleType.TapjoySale] = new SaleInfo(ABVariables.TAPJOY_SALE_END_DATE);
    m_sale_info_table[SaleType.CoinSale] = new SaleInfo(ABVariables.COIN_SALE_END_DATE);
    fetch_seconds();
    IAPManager.Instance.process_sales();
    NetworkTime.on_date_query_success_event += on_date_changed_listener;
    ABTestManager.OnDownloadsFinished += on_variables_changed_listener;
    NetworkStateManager.OnConnectedEvent += on_connection_changed_listener;
  }
  
  private float get_sale_remaining_seconds(SaleType sale_type)
  {
    float time_remaining = 0.0f;
    // Saved end date, defaulting to now so a never-saved sale yields 0 seconds.
    var end_date         = SaveSystem.get_date(SALE_TIME_SAVE_KEY_PREFIX + sale_type, DateTime.UtcNow);
    var current_date     = DateTime.UtcNow;

    // When online, a parseable end date from the ABVariableString is used and saved for offline
    // use, and NetworkTime.ProjectedDate replaces device UTC time.
    if (NetworkStateManager.isConnected)
    {
      SaleInfo data;
      if (m_sale_info_table.TryGetValue(sale_type, out data) &&
        DateTime.TryParse(data.ABVariableConnection.Value, out end_date))
      {
        SaveSystem.set_date(SALE_TIME_SAVE_KEY_PREFIX + sale_type, end_date);
      }

      current_date = NetworkTime.ProjectedDate;
    }

    if (current_date < end_date)
    {
      // For example, an end of 12:00:00 with a current time of 11:59:30 gives 30 seconds.
      time_remaining = (float)(end_date - current_date).TotalSeconds;
    }

    return Mathf.Max(time_remaining, 0.0f);
  }
  
  private void fetch_seconds()
  {
    foreach (KeyValuePair<SaleType, SaleInfo> pair in m_sale_info_table)
    {
      pair.Value.TimeRemaining = get_sale_remaining_seconds(pair.Key);

      // Starts a countdown only for an active sale without one and announces it as active; a sale
      // already counting just gets its value refreshed.
      if(pair.Value.IsActive && !pair.Value.IsCoroutineStarted)
      {
        pair.Value.IsCoroutineStarted = true;
        CoroutineManager.Instance.start_coroutine(this, pair.Key.ToString(), timer_decay_coroutine(pair.Key));
        if (on_sale_change_event != null)
        {
          on_sale_change_event(pair.Key, pair.Value.IsActive);
        }
      }
    }
  }
  
  private IEnumerator timer_decay_coroutine(SaleType sale_type)
  {
    // This nested fetch_seconds starts no duplicate, because IsCoroutineStarted was set before
    // this coroutine began.
    fetch_seconds();
    SaleInfo sale_info;
    if (!m_sale_info_table.TryGetValue(sale_type, out sale_info))
    {
      yield break;
    }
    
    while(sale_info.TimeRemaining > 0.0f)
    {
      // Ticks down locally per wait; at zero the value is re-read, so an extended end date keeps
      // the loop going. For example, 1.2 goes to 0.7, 0.2, then -0.3, then refetches.
      sale_info.TimeRemaining -= TIMER_POLL_RATE;
      yield return new WaitForSeconds(TIMER_POLL_RATE);
      if (sale_info.TimeRemaining <= 0.0f)
      {
        fetch_seconds();
      }
    }
    
    yield return new WaitForSeconds(TIMER_POLL_RATE);
    
    on_timer_complete(sale_type);
  }
  
  private void on_timer_complete(SaleType sale_type)
  {
    SaleInfo sale_info;
    if (!m_sale_info_table.TryGetValue(sale_type, out sale_info))
    {
      return;
    }
    
    // Clearing IsCoroutineStarted lets a later fetch_seconds start a new countdown if the sale
    // returns.
    sale_info.TimeRemaining = 0.0f;
    sale_info.IsCoroutineStarted = false;
    IAPManager.Instance.process_sales();
    if (on_sale_change_event != null)
    {
      on_sale_change_event(sale_type, false);
    }
  }
  
  private void on_variables_changed_listener()
  {
    refresh_timer();
  }

  private void on_date_changed_listener(DateTime date_update)
  {
    refresh_timer();
  }

  private void on_connection_changed_listener(bool is_connected)
  {
    if (is_connected)
    {
      refresh_timer();
    }
  }

  private void refresh_timer()
  {
    fetch_seconds();
    IAPManager.Instance.process_sales();
    if (on_sale_change_event != null)
    {
      // Unlike fetch_seconds, this announces every sale's state, active or not.
      foreach (KeyValuePair<SaleType, SaleInfo> pair in m_sale_info_table)
      {
        on_sale_change_event(pair.Key, pair.Value.IsActive);
      }
    }
  }

  public float get_sale_display_time(SaleType sale_type)
  {
    SaleInfo sale_info;
    if (!m_sale_info_table.TryGetValue(sale_type, out sale_info))
    {
      // Unregistered types, including every type before setup, read as 0.
      return 0;
    }
    return sale_info.TimeRemaining;
  }
  
  public bool is_sale_active(SaleType sale_type)
  {
    if (sale_type == SaleType.Invalid)
    {
      return false;
    }

    return get_sale_display_time(sale_type) > 0;
  }

  public static IAPOffer CurrentSaleOffer
  {
    get
    {
      IAPOffer result = null;

      if (IAPManager.Instance.CurrentSale != null)
      {
        // The same offer is returned for any current sale, whatever its type.
        result = IAPIDs.IAPCoinsTier2SaleID;
      }

      return result;
    }
  }

  ///////////////////////////////////////////////////////////////////////////////////////////////////////
  // MonoBehaviour functions
  
  void Awake()
  {
    Instance = this;
  }
}
