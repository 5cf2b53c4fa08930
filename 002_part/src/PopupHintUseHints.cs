/*
 * Hint popup whose action spends the SolveLetter power through PowerManager.
 */
using UnityEngine;

public class PopupHintUseHints : PopupHint
{
    public void activate_hints_power()
    {
        PowerManager.Instance.use_power(PowerBase.PowerType.SolveLetter);
    }
}
