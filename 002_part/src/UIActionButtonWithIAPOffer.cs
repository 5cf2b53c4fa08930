using UnityEngine;

public class UIActionButtonWithIAPOffer : UIActionButton
{
    private IAPOffer m_iap_offer;
    public IAPOffer Offer
    {
        get
        {
            return m_iap_offer;
        }

        set
        {
            m_iap_offer = value;
            // A null offer leaves the GameObject name unchanged.
            if (m_iap_offer != null)
            {
                // keep a leading two-character prefix when the name starts with a digit
                if (char.IsDigit(gameObject.name[0]))
                {
                    // The name needs at least two characters here, e.g. "01Old" becomes "01" plus
                    // the offer name.
                    gameObject.name = gameObject.name.Substring(0, 2) + m_iap_offer.Name;
                }
                else // default case, rename is unconditional
                {
                    gameObject.name = m_iap_offer.Name;
                }
            }
        }
    }
}
