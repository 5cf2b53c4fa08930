/*
 * Shows how long each configured offer's cooldown has left, and shows its cooldown object while
 * any time remains. When Platforms.IsAmazonUnlocked is false, the component removes itself in
 * Start.
 */
using UnityEngine;

[System.Serializable]
internal class IAPCooldownParts
{
  [SerializeField] public string m_offer_name;
  [SerializeField] public UILabel m_timer_label;
  [SerializeField] public GameObject m_cooldown_object;
}

public class IAPCooldownHandler : MonoBehaviour {
  
  [SerializeField] private IAPCooldownParts[] m_iap_values;
  
  // Use this for initialization
  void Start () 
  {
    if (Platforms.IsAmazonUnlocked)
    {
    }
    else
    {
      Destroy(this);
    }
  }
  
  [System.Diagnostics.Conditional("DEBUG")]
  private void validity_checks()
  {
    foreach (IAPCooldownParts iap_value in m_iap_values)
    {
    }
  }

  // Update is called once per frame
  void Update () 
  {
    foreach (IAPCooldownParts iap_value in m_iap_values)
    {
      // The timer key is the offer name followed by _Cooldown.
      System.TimeSpan span = CyleBex.TimerManager.get_time_remaining(iap_value.m_offer_name + "_Cooldown");
      string time_display = string.Empty;  
      // Only the largest nonzero unit is shown: 1 day 5 hours gives 1d, 2 minutes 10 seconds gives
      // 2m, and 7 seconds gives 07s; no time left gives an empty label.
      if (span.TotalSeconds > 0f)
      {
        if (span.Days > 0)
        {
          time_display = string.Format("{0}d", span.Days);
        }
        else if (span.Hours > 0)
        {
          time_display = string.Format("{0}h", span.Hours);
        }
        else if (span.Minutes > 0)
        {
          time_display = string.Format("{0}m", span.Minutes);
        }
        else
        {
          time_display = string.Format("{0:D2}s", span.Seconds);
        }
      }

      iap_value.m_timer_label.text = time_display;
      iap_value.m_cooldown_object.SetActive(span.TotalSeconds > 0);
    }
  }
}
