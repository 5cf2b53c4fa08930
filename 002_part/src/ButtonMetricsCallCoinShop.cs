/*
 * Before each click's metrics event, chooses the sale name while a coin sale is active and the
 * normal name otherwise.
 */
using UnityEngine;

public class ButtonMetricsCallCoinShop : ButtonMetricsCall
{
    [SerializeField]
    protected string m_sale_button_name = string.Empty;

    protected override void OnClick()
    {
        ButtonName = MonoBehaviourSingleton<SalesManager>.Instance.is_sale_active(SalesManager.SaleType.CoinSale)
            ? m_sale_button_name
            : m_button_name;

        base.OnClick();
    }
}
