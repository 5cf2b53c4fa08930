using System;

/// <summary>
/// The name a sale goes by in IAPManager's catalogue.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class IAPSaleNameAttribute : Attribute
{
	public string Name { get; private set; }

	public IAPSaleNameAttribute(string name)
	{
		Name = name;
	}
}
