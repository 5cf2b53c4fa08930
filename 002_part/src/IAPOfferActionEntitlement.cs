/// <summary>
/// An action bought once; unlock_from_update grants it again on a restore or re-applies a saved
/// one at start.
/// </summary>
public abstract class IAPOfferActionEntitlement : IAPOfferAction
{
	public abstract bool unlock_from_update();

	public abstract string get_entitlement_description();

	protected abstract bool is_entitlement_unlocked();

	public void reapply_if_unlocked()
	{
		if (is_entitlement_unlocked())
		{
			unlock_from_update();
		}
	}
}
