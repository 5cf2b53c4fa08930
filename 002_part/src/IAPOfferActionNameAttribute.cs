using System;

/// <summary>
/// The name an offer action goes by in IAPManager's catalogue.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class IAPOfferActionNameAttribute : Attribute
{
	public string Name { get; private set; }

	public IAPOfferActionNameAttribute(string name)
	{
		Name = name;
	}
}
