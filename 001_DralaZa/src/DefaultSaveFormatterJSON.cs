using System.Collections;
using System.Linq;

/// <summary>
/// Formats a DefaultSaveFile into a JSON string represented as bytes.
/// A hashtable is created which has 3 sub-hashtables: int, float, and string hold encoded versions of the decoded ints, floats, and strings
/// For example, an array with two ints (1 and 44) would be encoded as json as { "int": { "SomeIntKey" : 1, "SomeOtherIntKey" : 44 } }
/// </summary>
public class DefaultSaveFormatterJSON : ISaveDataFormatter<DefaultSaveFile>
{
	/// <summary>
	/// Lazily created on first access and then shared by every caller of Default.
	/// </summary>
	private static DefaultSaveFormatterJSON s_default = null;
	/// <summary>
	/// Get the default formatter for DefaultSaveFile.
	/// </summary>
	public static DefaultSaveFormatterJSON Default 
	{
		get 
		{	
			if (s_default == null)
			{
				s_default = new DefaultSaveFormatterJSON();
			}
			return s_default; 
		}
	}
	
	/// <summary>
	/// Builds one table with three sections, "int", "float" and "string", so unformat can look each
	/// one up by name.
	/// </summary>
	public virtual byte[] format(DefaultSaveFile data)
	{
		Hashtable hashtable = new Hashtable();
		
		Hashtable int_hashtable = new Hashtable();
		foreach(var kvp in data.AllInts)
		{
			// Stores the decoded number, not the obscured wrapper, so the JSON holds plain values.
			// A duplicate key makes Hashtable.Add throw.
			int_hashtable.Add(kvp.Key, kvp.Value.DecodedValue);
		}
		
		hashtable.Add("int", int_hashtable);
		
		Hashtable float_hashtable = new Hashtable();
		foreach(var kvp in data.AllFloats)
		{
			float_hashtable.Add(kvp.Key, kvp.Value.DecodedValue);
		}
		
		hashtable.Add("float", float_hashtable);
		
		Hashtable string_hashtable = new Hashtable();
		foreach(var kvp in data.AllStrings)
		{
			string_hashtable.Add(kvp.Key, kvp.Value);
		}
		
		hashtable.Add("string", string_hashtable);

		// The JSON text becomes bytes by copying the raw char buffer, so each char takes two bytes
		// in the machine's UTF-16 order. For example, "{}" becomes 4 bytes.
		string json_string = hashtable.to_json();
		char[] chars = json_string.ToCharArray();
		// sizeof(char) is 2, so the byte count is always twice the char count.
		byte[] bytes = new byte[chars.Length * sizeof(char)];
		System.Buffer.BlockCopy(chars, 0, bytes, 0, bytes.Length);
		
		return bytes;
	}

	/// <summary>
	/// Reverses format: the byte count is halved to get the char count, and the bytes must come
	/// from the same two-byte char layout.
	/// </summary>
	public virtual DefaultSaveFile unformat(byte[] raw_bytes)
	{
		char[] chars = new char[raw_bytes.Length / sizeof(char)];
		System.Buffer.BlockCopy(raw_bytes, 0, chars, 0, raw_bytes.Length);
		string json_string = new string(chars);
		
		Hashtable result_hash = JSONUtility.decode_json(json_string) as Hashtable;
		
		// All three sections must be present. A section that is missing or not an object gives
		// null here.
		Hashtable int_hash = result_hash["int"] as Hashtable;
		Hashtable float_hash = result_hash["float"] as Hashtable;
		Hashtable string_hash = result_hash["string"] as Hashtable;
		
		// Values are re-wrapped in the encoded types, so they stay obscured in memory again.
		// Convert is used because the JSON decoder may return any numeric type.
		var all_ints = int_hash.Cast<DictionaryEntry>().ToDictionary(kvp => kvp.Key.ToString(), kvp => new DralaZa.SaveManagerEncodedInt(System.Convert.ToInt32(kvp.Value)));
		var all_floats = float_hash.Cast<DictionaryEntry>().ToDictionary(kvp => kvp.Key.ToString(), kvp => new DralaZa.SaveManagerEncodedFloat(System.Convert.ToSingle(kvp.Value)));
		var all_strings = string_hash.Cast<DictionaryEntry>().ToDictionary(kvp => kvp.Key.ToString(), kvp => kvp.Value.ToString());
		
		return new DefaultSaveFile(all_ints, all_floats, all_strings);
	}
}
