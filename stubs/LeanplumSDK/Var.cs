// Stand-in for the Leanplum Unity SDK's Var and Var<T> (LeanplumSDK), written for this project; not the vendor's code.
using System;

namespace LeanplumSDK
{
	public abstract class Var
	{
		public event Action ValueChanged;

		public static Var<U> Define<U>(string name, U default_value)
		{
			return new Var<U>(default_value);
		}
	}

	/// <summary>With no server the value is always the default given to Define.</summary>
	public class Var<T> : Var
	{
		internal Var(T default_value)
		{
			Value = default_value;
		}

		public T Value { get; private set; }
	}
}
