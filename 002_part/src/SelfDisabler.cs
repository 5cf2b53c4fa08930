/*
 * On Awake, deactivates its own GameObject when the flag for the detected platform is set; Amazon
 * is checked before iOS, and any other platform uses GooglePlay.
 */
using UnityEngine;

public class SelfDisabler : MonoBehaviour
{
	[Space(1)]
	[Header("Disable if Platform is:", order = 0)]
	[SerializeField] private bool GooglePlay = false;
	[SerializeField] private bool iOS = false;
	[SerializeField] private bool Amazon = false;

	private void Awake()
	{
		if (Platforms.IsAmazon) {
			gameObject.SetActive(!Amazon);
		}
		else if (Platforms.IsiOS) {
			gameObject.SetActive(!iOS);
		}
		else {
			gameObject.SetActive(!GooglePlay);
		}
	}
}
