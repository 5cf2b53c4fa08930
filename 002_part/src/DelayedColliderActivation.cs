/*
 * Counts a delay down each frame, then enables the assigned collider, if one is set, and removes
 * this component.
 */
using UnityEngine;

public class DelayedColliderActivation : MonoBehaviour {
  [SerializeField] private Collider m_collider_to_enable;
  [SerializeField] private float m_time_before_enable = 0.2f;

  private void Update() {
    if ((m_time_before_enable -= Time.deltaTime) <= 0.0f) {
      if (m_collider_to_enable) {
        m_collider_to_enable.enabled = true;
      }
      Destroy(this);
    }
  }
}
