/*
 * String A/B variable registered with the Leanplum SDK, set from a file override when one exists,
 * then subscribed to service changes; an exception skips the remaining steps.
 */
using System;

public class ABVariableString : ABVariable<string>
{
	public ABVariableString(string name, string default_value)
	: base(name, default_value)
	{
		try
		{
			m_internal_variable = LeanplumSDK.Var.Define(name, default_value);

			var override_enabled_value = Singleton<ABVariableFileOverrides>.Instance.get_string_variable_override(name);
			if (override_enabled_value != null)
			{
				OverrideEnabled = true;
				m_value = override_enabled_value;
			}

			m_internal_variable.ValueChanged += var_value_changed_listener;
		}
		catch (Exception)
		{
		}
	}
}
