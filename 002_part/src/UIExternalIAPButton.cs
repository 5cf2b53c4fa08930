/*
 * Registers itself with GameUIManager in Awake and resolves its offer by name through IAPManager.
 * set_iap_offer stores a new name and assigns the resolved offer to Offer.
 */
using UnityEngine;

public class UIExternalIAPButton : UISpecialIAPButton
{
    [SerializeField]
    private bool m_force_close_shop_after_adding = false;

    [SerializeField]
    private string m_iap_offer_name = string.Empty;

    protected override void Awake()
    {
        // If no GameUIManager exists yet, the button is never registered.
        if (GameUIManager.Instance != null)
        {
            GameUIManager.Instance.add_external_iap_button(this, m_force_close_shop_after_adding);
        }
    }

    public IAPOffer get_iap_offer()
    {
        return IAPManager.Instance.get_offer_by_name(m_iap_offer_name);
    }

    public void set_iap_offer(string offer_name)
    {
        m_iap_offer_name = offer_name;
        Offer = get_iap_offer();
    }
}
