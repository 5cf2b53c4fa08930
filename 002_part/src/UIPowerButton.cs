/*
 * Implements a button that uses one power type when clicked. With the new hint flow enabled, an
 * unaffordable power sends the player to a tutorial tip or the shop instead. Inside a platinum
 * puzzle the power is used at once. Elsewhere it opens a confirmation panel, or with confirmation
 * off it is used directly. Success and failure each play their own sound.
 */
using UnityEngine;

/// <summary>
/// Button that can represent a power.  Clicking will call the PowerManager
/// to use the selected power or open a confirmation panel if needed.
/// </summary>
public class UIPowerButton : UIButtonBase
{
   [SerializeField] private bool m_show_num_purchases_available = false;
   protected override void Awake()
   {
      base.Awake();

      // The label is registered as a hint counter with the HUD only when this button shows
      // purchase counts and the new hint flow is on.
      if (m_show_num_purchases_available && ABVariables.NEW_HINT_FLOW_ENABLED.Value)
      {
         HUDUIManager.Instance.register_hud_element(m_label, HUDUIManager.HudElements.Hints);
      }
   }

   /// <summary>
   /// Fetched from the popup manager on first need and then reused.
   /// </summary>
   private PopupPowerPanel m_power_tab_panel;
   
   [SerializeField] private PowerBase.PowerType m_power_type = PowerBase.PowerType.None;
   [SerializeField] private bool m_confirmation_required = true;
   public PowerBase.PowerType power_type { get { return m_power_type; } }
   
   protected override void OnClick()
   {
      // A button with no power type assigned ignores clicks.
      if(m_power_type == PowerBase.PowerType.None)
         return;

      // When the hint cannot be bought, this opens the shop or a tutorial tip and
      // returns. The rest of the method does not run.
      if (ABVariables.NEW_HINT_FLOW_ENABLED.Value)
      {
         if (!PowerManager.Instance.can_purchase_power(power_type))
         {
            // The shop opens only when no tutorial tip from the buy-more-hints set was played.
            if (!TutorialManager.Instance.play_next_tutorial_tip_in_set(TutorialManager.TutorialTipCategories.BuyMoreHints))
            {
               GameUIManager.Instance.open_shop(ShopScreen.ShopPage.SpecialsShopScreen);
            }
            return;
         }
      }

      // Platinum puzzles skip the confirmation panel even when m_confirmation_required is set.
      if(PuzzleGroupManager.Instance.IsInPlatinumPuzzle)
      {
         if(PowerManager.Instance.can_purchase_power(power_type))
         {
            // The success sound plays only if use_power returns true; a failed use plays no sound.
            if(PowerManager.Instance.use_power(power_type))
               SoundManager.play_sound_static(SoundItem.SoundEnum.USE_POWER, 0f);
         }
         else
         {
            SoundManager.play_sound_static(SoundItem.SoundEnum.GUESS_INCORRECT, 0f);
         }
      }
      else
      {
         if(m_confirmation_required)
         {
            if(m_power_tab_panel == null)
               m_power_tab_panel = PopupUIManager.Instance.get_popup(PopupBase.PopupType.PowerPanel) as PopupPowerPanel;
            
            if(m_power_tab_panel != null)
            {
               // Closes any other open hint before the power panel is shown.
               HintManager.Instance.try_close_misc_hint();
               m_power_tab_panel.show(power_type);
            }
         }
         else
         {
            if(PowerManager.Instance.can_purchase_power(power_type))
            {
               if(PowerManager.Instance.use_power(power_type))
                  SoundManager.play_sound_static(SoundItem.SoundEnum.USE_POWER, 0f);
            }
            else
            {
               // Same failure sound as in the platinum path when the power cannot be bought.
               SoundManager.play_sound_static(SoundItem.SoundEnum.GUESS_INCORRECT, 0f);
            }
         }
      }
   }
}
