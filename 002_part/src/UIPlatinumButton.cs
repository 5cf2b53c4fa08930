/*
 * Shows the countdown and lock state of the button that opens the platinum puzzle. set_timer_value
 * writes the remaining seconds as text and as a fill fraction. set_timer_enabled shows one group
 * of objects and hides the other, tagging the hidden ones, and sets the ribbon to an unlock or
 * locked caption.
 */
using UnityEngine;

/// <summary>
/// UI Element representing the things within the solution buttons that allow
/// access to the Platinum puzzle.
/// </summary>
public class UIPlatinumButton : UIActionButton
{
   [SerializeField] private UILabel m_timer_label;
   [SerializeField] private UISprite m_timer_filled_sprite;
   
   /// <summary>
   /// Example: 7.6 of 60 seconds shows "08" and fills the sprite to about 0.127; each target is
   /// skipped if unassigned.
   /// </summary>
   public void set_timer_value(float seconds_left, float total_seconds)
   {
      if(m_timer_label != null)
         m_timer_label.text = Mathf.RoundToInt(seconds_left).ToString("00");
      
      if(m_timer_filled_sprite != null)
         m_timer_filled_sprite.fillAmount = seconds_left / total_seconds;
   }

   [SerializeField] private GameObject[] m_gameobjects_to_hide_if_inactive;
   [SerializeField] private GameObject[] m_gameobjects_to_hide_if_active;
   [SerializeField] private UILabel m_ribbon_label;
   
   private const string LOCKED_STRING = "LOCKED";
   private const string UNLOCK_NOW_STRING = "UNLOCK";
   public void set_timer_enabled(bool enabled)
   {
      for(int i = 0; i < m_gameobjects_to_hide_if_inactive.Length; ++i)
      {
         if(m_gameobjects_to_hide_if_inactive[i] != null)
         {
            // Hidden objects get the tag "Keep Off" and shown ones "Untagged", so other code can
            // tell deliberately hidden objects by tag.
            m_gameobjects_to_hide_if_inactive[i].tag = enabled ? "Untagged" : "Keep Off";
            NGUITools.SetActive(m_gameobjects_to_hide_if_inactive[i], enabled);
         }
      }
      
      for(int i = 0; i < m_gameobjects_to_hide_if_active.Length; ++i)
      {
         if(m_gameobjects_to_hide_if_active[i] != null)
         {
            // Opposite group: these are shown only while the timer is disabled.
            m_gameobjects_to_hide_if_active[i].tag = !enabled ? "Untagged" : "Keep Off";
            NGUITools.SetActive(m_gameobjects_to_hide_if_active[i], !enabled);
         }
      }
      
      if(m_ribbon_label != null)
         m_ribbon_label.text = enabled ? UNLOCK_NOW_STRING : LOCKED_STRING;
   }
}
