using UnityEngine;

/// <summary>
/// What an IAPOffer grants; the catalogue value is handed to initialize.
/// </summary>
public abstract class IAPOfferAction : MonoBehaviour
{
	public abstract bool initialize(string val);

	public abstract void unlock_from_purchase();
}
