/*
 * Typed array A/B variables backed by one Leanplum string Var that holds comma-separated values.
 * The constructor joins the default array into that string, and a file override string replaces it
 * when present. Value parses the current string through each subclass's parse_values on first read
 * or after a change. Two dirty flags split the work: m_value_is_dirty makes UnparsedValue re-read
 * the SDK string, and m_parse_is_dirty makes Value parse again.
 */
using System;
using System.Linq;

public class ABVariableArrayBool : ABVariableArray<bool>
{
	public ABVariableArrayBool(string name, bool[] default_value)
	: base(name, default_value)
	{}

	/// <summary>
	/// A null or empty string returns DefaultValue itself. Entries that fail to parse become false,
	/// so "true,x" gives [true, false].
	/// </summary>
	protected override bool[] parse_values()
	{
		var input = UnparsedValue;
		var result = DefaultValue;
		if (!string.IsNullOrEmpty(input))
		{
			var separated = input.Split(',');
			result = new bool[separated.Length];
			for (int i = 0; i < separated.Length; ++i)
			{
				if (!bool.TryParse(separated[i], out result[i]))
				{
				}
			}
		}

		return result;
	}
}

public class ABVariableArrayFloat : ABVariableArray<float>
{
	public ABVariableArrayFloat(string name, float[] default_value)
	: base(name, default_value)
	{}

	/// <summary>
	/// Entries that fail to parse become 0, for example "1,x" gives [1, 0]; float.TryParse uses the
	/// current culture.
	/// </summary>
	protected override float[] parse_values()
	{
		var input = UnparsedValue;
		var result = DefaultValue;
		if (!string.IsNullOrEmpty(input))
		{
			var separated = input.Split(',');
			result = new float[separated.Length];
			for (int i = 0; i < separated.Length; ++i)
			{
				if (!float.TryParse(separated[i], out result[i]))
				{
				}
			}
		}

		return result;
	}
}

public class ABVariableArrayInt : ABVariableArray<int>
{
	public ABVariableArrayInt(string name, int[] default_value)
	: base(name, default_value)
	{}

	/// <summary>
	/// As with the other arrays, entries that fail to parse become 0, so "4,,5" gives [4, 0, 5].
	/// </summary>
	protected override int[] parse_values()
	{
		var input = UnparsedValue;
		var result = DefaultValue;
		if (!string.IsNullOrEmpty(input))
		{
			var separated = input.Split(',');
			result = new int[separated.Length];
			for (int i = 0; i < separated.Length; ++i)
			{
				if (!int.TryParse(separated[i], out result[i]))
				{
				}
			}
		}

		return result;
	}
}

public class ABVariableArrayString : ABVariableArray<string>
{
	public ABVariableArrayString(string name, string[] default_value)
	: base(name, default_value)
	{}

	protected override string[] parse_values()
	{
		var input = UnparsedValue;
		var result = DefaultValue;
		if (!string.IsNullOrEmpty(input))
		{
			// Split without trimming, so "a, b" gives "a" and " b".
			result = input.Split(',');
		}

		return result;
	}
}

public abstract class ABVariableArray<T> : ABVariableBase
{
	public T[] DefaultValue { get; private set; }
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

	protected T[] m_value_array = null;
	protected string m_unparsed_value = null;
	protected string m_unparsed_default_value = null;

	protected bool m_parse_is_dirty = true;
	protected bool m_value_is_dirty = true;

	/// <summary>
	/// A single string Var; typed arrays are built only on the client.
	/// </summary>
	protected LeanplumSDK.Var<string> m_internal_variable = null;

	public T[] Value
	{
		get
		{
			// A null cache forces a parse even when the flag is clear.
			if (m_parse_is_dirty || m_value_array == null)
			{
				m_parse_is_dirty = false;
				m_value_array = parse_values();
			}

			return m_value_array;
		}
	}

	protected string UnparsedValue
	{
		get
		{
			// Under an override the SDK string is not re-read, so the override string stays in
			// force.
			if (!OverrideEnabled && m_value_is_dirty)
			{
				m_unparsed_value = RawValue;
				m_value_is_dirty = false;
			}

			return m_unparsed_value;
		}
	}

	protected string RawValue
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

			return m_unparsed_default_value;
		}
	}


	public ABVariableArray(string name, T[] default_value)
	{
		Singleton<ABTestManager>.instantiate();
		Name = name;
		DefaultValue = default_value;

		// Example: default [1, 2, 3] becomes "1,2,3", used both as the Var default and as the
		// RawValue fallback.
		m_unparsed_default_value = string.Join(",", default_value.Select(x => x.ToString()).ToArray());
		m_parse_is_dirty = true;
		m_value_is_dirty = true;

		// Failures while defining the Var or looking up an override are swallowed; the variable is
		// still registered and falls back to the default string.
		try
		{
			m_internal_variable = LeanplumSDK.Var.Define(name, m_unparsed_default_value);

			// A non-empty override string turns on OverrideEnabled and fills the unparsed cache
			// directly.
			var override_enabled_value = Singleton<ABVariableFileOverrides>.Instance.get_string_variable_override(name);
			if (!string.IsNullOrEmpty(override_enabled_value))
			{
				OverrideEnabled = true;
				m_unparsed_value = override_enabled_value;
				if (ABVariableFileOverrides.VerboseLoggingEnabled)
				{
				}
			}

			m_internal_variable.ValueChanged += var_value_changed_listener;
		}
		catch (Exception)
		{
		}

		@add(this);
	}

	/// <summary>
	/// An SDK change always marks the raw string dirty, but parsing again is skipped under an
	/// override. Subscribers are notified in both cases.
	/// </summary>
	protected void var_value_changed_listener()
	{
		m_value_is_dirty = true;
		if (!OverrideEnabled)
		{
			m_parse_is_dirty = true;
		}

		if (m_on_value_changed != null)
		{
			m_on_value_changed();
		}
	}

	protected abstract T[] parse_values();

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	[System.Diagnostics.Conditional("DEBUG")]
	public void debug_set_value(object[] vals)
	{
		OverrideEnabled = true;
		// The objects' string forms are joined with commas into the string that parse_values
		// reads.
		m_unparsed_value = string.Join(",", vals.Select(x => x.ToString()).ToArray());
		if (ABVariableFileOverrides.VerboseLoggingEnabled)
		{
		}
	}

	[System.Diagnostics.Conditional("DEBUG")]
	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void debug_clear_set_value()
	{
		// Both flags are set, so the next Value read re-reads the SDK string and parses it again.
		OverrideEnabled = false;
		m_value_is_dirty = true;
		m_parse_is_dirty = true;

		if (ABVariableFileOverrides.VerboseLoggingEnabled)
		{
		}
	}
}
