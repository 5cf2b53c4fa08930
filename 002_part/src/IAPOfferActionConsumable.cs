/// <summary>
/// An offer action that grants a countable amount, reported by get_num_consumables.
/// </summary>
public abstract class IAPOfferActionConsumable : IAPOfferAction
{
	public abstract int get_num_consumables();
}
