/*
 * On an NGUI click, activates the next panel and then deactivates the current one, skipping either
 * reference when it is unassigned.
 */
using UnityEngine;

public class SwitchMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject currentPanelObject;
    [SerializeField]
    private GameObject nextPanelObject;

    void OnClick()
    {
        if (nextPanelObject)
            NGUITools.SetActive(nextPanelObject, true);

        if (currentPanelObject)
            NGUITools.SetActive(currentPanelObject, false);
    }
}
