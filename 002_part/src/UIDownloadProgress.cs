/*
 * Mirrors a 0-to-1 download fraction onto an optional slider and an optional percentage label.
 */
using UnityEngine;

public class UIDownloadProgress : MonoBehaviour
{
    [SerializeField]
    private UISlider m_progress_bar;

    [SerializeField]
    private UILabel m_progress_label;

    public float ProgressFillAmount
    {
        get
        { 
            // Reads 0 when no slider is assigned, even after a value was set.
            return m_progress_bar != null ? m_progress_bar.value : 0f;
        }
        set
        {
            if(m_progress_bar != null)
            {
                m_progress_bar.value =  value;
            }

            if(m_progress_label != null)
            {
                // The fraction becomes a rounded percentage of at least two digits: 0.456 shows
                // 46%, 0.05 shows 05%, and 1 shows 100%.
                m_progress_label.text = (value * 100).ToString("00") + "%";
            }
        }
    }

    public void update_progress_amount(float progress_amount)
    {
        ProgressFillAmount = progress_amount;
    }
}
