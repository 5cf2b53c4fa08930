/*
 * Boolean A/B variable: it defines a Leanplum bool Var with the default. If the override file
 * holds a real JSON boolean under this name, it enables the override and fixes the cached value to
 * that boolean. Exceptions during setup are swallowed.
 */
using System;

public class ABVariableBool : ABVariable<bool>
{
	public ABVariableBool(string name, bool default_value)
	: base(name, default_value)
	{
		try
		{
			m_internal_variable = LeanplumSDK.Var.Define(name, default_value);

			var override_enabled_value = Singleton<ABVariableFileOverrides>.Instance.get_bool_variable_override(name);
			if (override_enabled_value != null)
			{
				OverrideEnabled = true;
				m_value = override_enabled_value.GetValueOrDefault();
				if (ABVariableFileOverrides.VerboseLoggingEnabled)
				{
				}
			}

			m_internal_variable.ValueChanged += var_value_changed_listener;
		}
		catch (Exception)
		{
		}
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_set_value(bool val)
	{
		OverrideEnabled = true;
		m_value = val;
		if (ABVariableFileOverrides.VerboseLoggingEnabled)
		{
		}
	}
}
