/*
 * Every public constructor funnels into the private one. It joins the non-empty parts of category,
 * sub_category and name with ":", copies the data and, when there is a value, stores it under
 * "Value". Example: name "Open", category "Menu", no sub-category, value 5 gives Name "Menu:Open"
 * and Data["Value"] "5".
 */
using System.Collections.Generic;

/// <summary>
/// One metric event; its full name is "category:sub_category:name" (empty parts left out), and a
/// value is also reported in the event data as "Value".
/// </summary>
public class MetricEventData
{
	public string Name { get; private set; }
	public Dictionary<string, string> Data { get; private set; }
	public int? Value { get; private set; }

	public MetricEventData(string name, Dictionary<string, string> data)
	: this(name, null, null, data, null)
	{}

	public MetricEventData(string name, string category)
	: this(name, category, null, null, null)
	{}

	public MetricEventData(string name, string category, Dictionary<string, string> data)
	: this(name, category, null, data, null)
	{}

	public MetricEventData(string name, string category, Dictionary<string, string> data, int value)
	: this(name, category, null, data, value)
	{}

	public MetricEventData(string name, string category, string sub_category, Dictionary<string, string> data)
	: this(name, category, sub_category, data, null)
	{}

	/// <summary>
	/// The int? cast selects the private constructor; with a plain int the call would bind back to
	/// this same constructor.
	/// </summary>
	public MetricEventData(string name, string category, string sub_category, Dictionary<string, string> data, int value)
	: this(name, category, sub_category, data, (int?)value)
	{}

	private MetricEventData(string name, string category, string sub_category, Dictionary<string, string> data, int? value)
	{
		// Null or empty parts are skipped, so there is no leading colon and no doubled colon; with
		// every part empty, Name is "".
		var parts = new List<string>();
		foreach (string part in new string[] { category, sub_category, name })
		{
			if (!string.IsNullOrEmpty(part))
			{
				parts.Add(part);
			}
		}

		Name = string.Join(":", parts.ToArray());
		// The copy keeps later changes to the caller's dictionary, and the "Value" entry added
		// below, apart from each other.
		Data = data != null ? new Dictionary<string, string>(data) : new Dictionary<string, string>();
		Value = value;
		if (value != null)
		{
			// Replaces any "Value" entry the caller's data already had.
			Data["Value"] = value.ToString();
		}
	}
}
