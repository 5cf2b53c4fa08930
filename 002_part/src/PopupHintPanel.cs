/*
 * Shows the costs of the RemoveLetter and SolveLetter powers, and switches the footer between its
 * default and Amazon layouts by platform. From show until dismissal it listens to
 * PowerBase.s_power_used, so using any power closes it. The shop and free-coin actions dismiss the
 * panel before routing elsewhere.
 */
using UnityEngine;

public class PopupHintPanel : PopupBase
{
    [SerializeField] private UILabel  m_remove_letter_cost_label = null;
    [SerializeField] private UILabel  m_solve_letter_cost_label  = null;

    //Layout Container Switching for Amazon Payment Integration
    [SerializeField] GameObject m_footer_default_layout = null;
    [SerializeField] GameObject m_footer_amazon_unlocked_layout = null;

    protected override void on_show_start()
    {        
        // Removed again in on_dismiss_start, so only an open panel reacts to power use.
        PowerBase.s_power_used += power_activated_listener;

        // Exactly one of the two footers is active, chosen by Platforms.IsAmazon.
        m_footer_default_layout.SetActive( !Platforms.IsAmazon );
        m_footer_amazon_unlocked_layout.SetActive( Platforms.IsAmazon ); 

        set_up_power_label(PowerManager.Instance.get_power(PowerBase.PowerType.RemoveLetter), m_remove_letter_cost_label);
        set_up_power_label(PowerManager.Instance.get_power(PowerBase.PowerType.SolveLetter),  m_solve_letter_cost_label);        
    }

    /// <summary>
    /// Skips quietly if the power or label is missing. Free uses take priority over price: 2 free
    /// uses left shows "FREE", 0 left shows currency_cost, e.g. "25".
    /// </summary>
    protected void set_up_power_label(PowerBase power, UILabel ui_label)
    {
        if (power == null || ui_label == null)
        {
            return;
        }

        string label;

        if (power.FreePowerUsesRemaining > 0)
        {
            label = "FREE";
        }
        else
        {
            label = power.currency_cost.ToString();
        }

        ui_label.text = label;
    }

    /// <summary>
    /// Any power use closes the panel, whichever power it was.
    /// </summary>
    public void power_activated_listener(PowerBase power)
    {
        dismiss();
    }


    protected override void on_dismiss_start()
    {
        PowerBase.s_power_used -= power_activated_listener;
    }

    private void open_shop()
    {
        dismiss();

        // The entry source is set before opening so the shop records that this panel opened it.
        ShopScreen.ShopEntrySource = ShopScreen.EntrySource.PopupHintShop;
        GameUIManager.Instance.open_shop(ShopScreen.ShopPage.IAPShopScreen);
    }

    private void free_coins()
    {
        dismiss();

        SongAdLogic.on_free_coins_button_click("OfferWallHintPanel");
    }
}
