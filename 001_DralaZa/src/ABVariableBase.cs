/*
 * Common base for A/B variables, holding the Name and a static registry keyed by it; add throws on
 * a duplicate name, and find returns null when the name is absent.
 */
using System.Collections.Generic;

public abstract class ABVariableBase
{
	private static Dictionary<string, ABVariableBase> s_registry = new Dictionary<string, ABVariableBase>();
	public string Name { get; protected set; } = null;

	protected ABVariableBase()
	{}


	public static void add(ABVariableBase variable)
	{
		s_registry.Add(variable.Name, variable);
	}

	public static ABVariableBase find(string name)
	{
		ABVariableBase result;
		s_registry.TryGetValue(name, out result);
		return result;
	}
}
