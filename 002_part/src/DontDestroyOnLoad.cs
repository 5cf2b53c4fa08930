/*
 * Keeps this component's GameObject alive across scene loads from Awake.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour {
  public void Awake() {
    DontDestroyOnLoad(gameObject);
  }
}
