/*
 * Float A/B variable with optional bounds. It sets up a Leanplum float Var and an optional numeric
 * file override, as the bool variant does. Its Value falls back to DefaultValue whenever the
 * cached value lies below min or above max.
 */
using System;

public class ABVariableFloat : ABVariable<float>
{
	private float? m_min = null;
	private float? m_max = null;

	public ABVariableFloat(string name, float default_value, float? min = null, float? max = null)
	: base(name, default_value)
	{
		m_min = min;
		m_max = max;

		try
		{
			m_internal_variable = LeanplumSDK.Var.Define(name, default_value);

			var override_enabled_value = Singleton<ABVariableFileOverrides>.Instance.get_float_variable_override(name);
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

	public override float Value
	{
		get
		{
			// A null bound is skipped. Example: with min 0 and max 1, a value of 1.5 returns the
			// default, while 0.5 is returned as is.
			if (m_min != null && base.Value < m_min)
			{
				return DefaultValue;
			}
			else if (m_max != null && base.Value > m_max)
			{
				return DefaultValue;
			}

			return base.Value;
		}
	}

	public override string ToString()
	{
		return base.ToString() + string.Format("\nMin Value: {0}\nMax Value: {1}", m_min == null ? "None" : m_min.Value.ToString(), m_max == null ? "None" : m_max.Value.ToString());
	}
	
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_set_value(float val)
	{
		OverrideEnabled = true;
		m_value = val;
		if (ABVariableFileOverrides.VerboseLoggingEnabled)
		{
		}
	}
}
