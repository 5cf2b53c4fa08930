/*
 * Keeps a GameObject inactive while m_stay_disabled is set. Start sets the flag when
 * m_stay_off_forever is on, the stay_disabled setter changes flag and active state together, and
 * OnEnable switches the object straight back off while the flag holds.
 */
using UnityEngine;

public class ForceDeactivate : MonoBehaviour
{
  [SerializeField]
  private bool m_stay_off_forever;

  private bool m_stay_disabled = false;

	void Start ()
  {
    if (m_stay_off_forever)
    {
      m_stay_disabled = true;
      gameObject.SetActive(false);
    }
	}

  public bool stay_disabled
  {
    get{ return m_stay_disabled; }
    set
    {
      m_stay_disabled = value;
      gameObject.SetActive(!value);
    }
  }

  public bool stay_off_forever
  {
    set{ m_stay_off_forever = value; }
  }

  public void OnEnable()
  {
    if (m_stay_disabled)
    {
      gameObject.SetActive(false);
    }
    else
    {
      gameObject.SetActive(true);
    }
  }
}
