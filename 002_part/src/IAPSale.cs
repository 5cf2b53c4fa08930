/*
 * A sale that can be switched on or off. set_active calls the matching hook only when the state
 * actually changes.
 */
using UnityEngine;

public abstract class IAPSale : MonoBehaviour
{
	public bool IsActive { get; private set; }

	public void set_active(bool active)
	{
		if (active != IsActive)
		{
			IsActive = active;

			if (active)
			{
				activate_internal();
			}
			else
			{
				deactivate_internal();
			}
		}
	}

	public abstract bool should_activate();

	protected abstract void activate_internal();

	protected abstract void deactivate_internal();
}
