/*
 * Generic base for one typed A/B variable that wraps a Leanplum Var<T>. Value copies RawValue into
 * a cache when the SDK's change callback has marked it dirty. RawValue is the Var's value, or
 * DefaultValue when there is no Var or reading it throws. While OverrideEnabled is set, the cache
 * keeps a value set by a file override or debug call. Subclass constructors define the Var and
 * subscribe the listener.
 */
using System;


public abstract class ABVariable<T> : ABVariableBase
{
	public T DefaultValue { get; private set; }
	public bool OverrideEnabled { get; protected set; }

	protected Action m_on_value_changed = null;
	public event Action OnValueChanged
	{
		add
		{
			m_on_value_changed += value;
		}

		remove
		{
			m_on_value_changed -= value;
		}
	}

	protected T m_value = default(T);
	protected bool m_value_is_dirty = true;

	public virtual T Value
	{
		get
		{
			if (!OverrideEnabled && m_value_is_dirty)
			{
				m_value = RawValue;
				m_value_is_dirty = false;
			}

			return m_value;
		}
	}

	protected T RawValue
	{
		get
		{
			if (m_internal_variable != null)
			{
				try
				{
					return m_internal_variable.Value;
				}
				catch (Exception)
				{
				}
			}

			return DefaultValue;
		}
	}

	protected LeanplumSDK.Var<T> m_internal_variable = null;

	protected ABVariable(string name, T default_value)
	{
		// Makes sure the manager exists first, and with it the SDK setup done in its constructor.
		Singleton<ABTestManager>.instantiate();
		Name = name;
		DefaultValue = default_value;
		m_value_is_dirty = true;
		// Registration throws if a variable with the same Name already exists.
		@add(this);
	}

	protected virtual void var_value_changed_listener()
	{
		m_value_is_dirty = true;

		if (m_on_value_changed != null)
		{
			m_on_value_changed();
		}
	}

	public override string ToString()
	{
		return string.Format("ABVariable: {0}\nType: <{1}>\nValue: {2}\nInternal: {3}\nDefault: {4}", Name, typeof(T).ToString(), Value, m_internal_variable != null ? RawValue.ToString() : "(null)", DefaultValue);
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public virtual void debug_clear_set_value()
	{
		OverrideEnabled = false;
		m_value_is_dirty = true;

		if (ABVariableFileOverrides.VerboseLoggingEnabled)
		{
		}
	}
}
