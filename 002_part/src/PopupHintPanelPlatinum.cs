/*
 * Adds a third cost label for the reveal-clue power, filled after the base panel has set up its
 * own labels and its power-use listener.
 */
using UnityEngine;

public class PopupHintPanelPlatinum : PopupHintPanel
{
    [SerializeField] private UILabel m_next_pic_cost_label = null;

    protected override void on_show_start()
    {
        base.on_show_start();
        set_up_power_label(PowerManager.Instance.get_power(PowerBase.PowerType.RevealCluePower), m_next_pic_cost_label);
    }
}
