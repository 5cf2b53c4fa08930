/*
 * decode_json parses with System.Text.Json and converts the element tree recursively into
 * non-generic collections and plain values before the document is disposed. encode_json and
 * to_json hand the value to JsonSerializer.
 */
using System.Collections;
using System.Text.Json;

/// <summary>
/// JSON text to and from Hashtable (objects), ArrayList (arrays), double, string, bool and null;
/// text that is not JSON decodes to null.
/// </summary>
public static class JSONUtility
{
	public static object decode_json(string json)
	{
		try
		{
			using (JsonDocument document = JsonDocument.Parse(json))
			{
				return to_object(document.RootElement);
			}
		}
		catch (JsonException)
		{
			// Only JSON syntax errors are turned into null here.
			return null;
		}
	}

	public static string encode_json(object value)
	{
		return JsonSerializer.Serialize(value);
	}

	public static string to_json(this IDictionary dictionary)
	{
		return encode_json(dictionary);
	}

	public static Hashtable hash_table_from_json(this string json)
	{
		// Valid JSON whose root is not an object, such as an array, also gives null.
		return decode_json(json) as Hashtable;
	}

	private static object to_object(JsonElement element)
	{
		switch (element.ValueKind)
		{
		case JsonValueKind.Object:
			Hashtable table = new Hashtable();
			foreach (JsonProperty property in element.EnumerateObject())
			{
				// With duplicate property names, the indexer keeps the last value.
				table[property.Name] = to_object(property.Value);
			}
			return table;
		case JsonValueKind.Array:
			ArrayList list = new ArrayList();
			foreach (JsonElement item in element.EnumerateArray())
			{
				list.Add(to_object(item));
			}
			return list;
		case JsonValueKind.String:
			return element.GetString();
		case JsonValueKind.Number:
			// Every number becomes a double, so 3 decodes as 3.0, and integers beyond 2^53 lose
			// precision.
			return element.GetDouble();
		case JsonValueKind.True:
			return true;
		case JsonValueKind.False:
			return false;
		default:
			return null;
		}
	}
}
