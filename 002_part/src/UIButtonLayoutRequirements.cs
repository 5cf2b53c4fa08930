/*
 * Hides its GameObject in Awake and describes one combination of three layout flags;
 * are_layout_requirements_met is true only when all three given flags equal the serialized ones.
 */
using UnityEngine;

public class UIButtonLayoutRequirements : MonoBehaviour
{
    [SerializeField]
    private bool m_social_active = false;

    [SerializeField]
    private bool m_promo_button_active = false;

    [SerializeField]
    private bool m_new_hint_flow_active = false;

    public void Awake()
    {
        this.gameObject.SetActive(false);
    }

    public bool are_layout_requirements_met(bool social_active, bool promo_active, bool new_hint_flow_active)
    {
        return m_social_active == social_active &&
               m_promo_button_active == promo_active &&
               m_new_hint_flow_active == new_hint_flow_active;
    }
}
