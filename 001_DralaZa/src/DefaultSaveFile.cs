/*
 * Keeps save data in three key-value tables (ints, floats and strings) and turns them into an
 * encrypted byte buffer and back. DefaultSaveFile stores each richer type as plain entries under
 * derived keys. Bools and enums become ints, and bit arrays become a length int plus one int per
 * 32 bits. Vectors and transform parts become three floats with letter suffixes, and dates and
 * time spans become number strings. Each write that stores a value sets Modified, and post_save
 * clears it. DefaultSaveFormatterBinary.format writes a 128-byte header and then the int, float
 * and string tables, in that order, and encrypts the whole buffer; unformat decrypts, checks the
 * header's magic bytes and reads the tables back in the same order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Every get_ and set_ method here ends up in one of the three tables, so a composite value is
/// simply a group of primitive entries whose keys share a base.
/// </summary>
public class DefaultSaveFile : ISaveFile
{
	//
	// Constants
	//
	protected const float ONE_OVER_32f = 1.0f / 32.0f;

	/// <summary>
	/// Appended to a bit array's prefix to form the key of its length int, so prefix "flags" stores
	/// its length under "flagslen". The data ints use the prefix plus a two-digit index instead,
	/// such as "flags00".
	/// </summary>
	protected const string BIT_ARRAY_SAVE_KEY_SUFFIX = "len";
	/// <summary>
	/// The position, rotation and scale suffixes go on a base key before the X, Y or Z suffix, so a
	/// position saved under "player" uses "playerTX", "playerTY" and "playerTZ".
	/// </summary>
	protected const string POSITION_SAVE_KEY_SUFFIX = "T";
	protected const string ROTATION_SAVE_KEY_SUFFIX = "R";
	protected const string SCALE_SAVE_KEY_SUFFIX = "S";
	protected const string VECTOR3_X_SAVE_KEY_SUFFIX = "X";
	protected const string VECTOR3_Y_SAVE_KEY_SUFFIX = "Y";
	protected const string VECTOR3_Z_SAVE_KEY_SUFFIX = "Z";

	/// <summary>
	/// Tells has_key and delete_key how to expand a base key into its derived keys. Other uses the
	/// key exactly as given and searches all three tables.
	/// </summary>
	public enum SaveKeyType
	{
		Other,
		BitArray,
		Vector3,
		Transform,
		Position,
		Rotation,
		Scale
	}

	/// <summary>
	/// Member variables for holding save data that gets saved when the owning SaveManager saves.
	/// </summary>
	protected Dictionary<string, DralaZa.SaveManagerEncodedInt> m_int_save_data =
		new Dictionary<string, DralaZa.SaveManagerEncodedInt>();
	protected Dictionary<string, DralaZa.SaveManagerEncodedFloat> m_float_save_data =
		new Dictionary<string, DralaZa.SaveManagerEncodedFloat>();
	protected Dictionary<string, string> m_string_save_data =
		new Dictionary<string, string>();

	#region Constructors & ISaveFile Callbacks
	public DefaultSaveFile()
	{
	}

	/// <summary>
	/// unformat uses this to adopt the tables it has just filled. The dictionaries are kept by
	/// reference, so later changes through this object show in the caller's dictionaries too.
	/// Modified starts false.
	/// </summary>
	public DefaultSaveFile(
		Dictionary<string, DralaZa.SaveManagerEncodedInt> int_save_data,
		Dictionary<string, DralaZa.SaveManagerEncodedFloat> float_save_data,
		Dictionary<string, string> string_save_data)
	{
		this.m_int_save_data = int_save_data;
		this.m_float_save_data = float_save_data;
		this.m_string_save_data = string_save_data;
	}

	void ISaveFile.post_load()
	{
	}

	void ISaveFile.pre_save()
	{
	}

	void ISaveFile.post_save()
	{
		// Only this resets the flag, so Modified tells whether any value was stored since the last
		// completed save or since construction.
		this.Modified = false;
	}
	#endregion

	//
	// Accessors
	//
	public bool Modified
	{
		get;
		protected set;
	}

	/// <summary>
	/// These expose the live tables as key-value sequences; format enumerates them to serialize the
	/// file.
	/// </summary>
	public IEnumerable<KeyValuePair<string, DralaZa.SaveManagerEncodedInt>> AllInts
	{
		get
		{
			return this.m_int_save_data;
		}
	}

	public IEnumerable<KeyValuePair<string, DralaZa.SaveManagerEncodedFloat>> AllFloats
	{
		get
		{
			return this.m_float_save_data;
		}
	}

	public IEnumerable<KeyValuePair<string, string>> AllStrings
	{
		get
		{
			return this.m_string_save_data;
		}
	}

	#region Get From Save
	//
	// Primitive types
	//
	public virtual int get_int(string save_key, int default_value = 0)
	{
		// A null or empty key is never stored, so each getter treats it as a miss and returns the
		// default.
		if (string.IsNullOrEmpty(save_key))
		{
			return default_value;
		}

		DralaZa.SaveManagerEncodedInt managed_value = null;
		if (this.m_int_save_data.TryGetValue(save_key, out managed_value))
		{
			// The table holds wrapper objects; DecodedValue gives back the plain int.
			return managed_value.DecodedValue;
		}

		return default_value;
	}

	public virtual void set_int(string save_key, int save_value)
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return;
		}

		DralaZa.SaveManagerEncodedInt managed_entry = null;
		// On a first write the wrapper is created with the value and the assignment below runs as
		// well; on later writes the existing wrapper is updated in place, so no second entry is
		// ever added.
		if (!this.m_int_save_data.TryGetValue(save_key, out managed_entry))
		{
			managed_entry = new DralaZa.SaveManagerEncodedInt(save_value);
			this.m_int_save_data.Add(save_key, managed_entry);
		}

		managed_entry.DecodedValue = save_value;
		// This is set even when the new value equals the old one.
		this.Modified = true;
	}

	public virtual bool get_bool(string save_key, bool default_value = false)
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return default_value;
		}

		// Bools share the int table: true is stored as 1 and false as 0. On read, any nonzero int
		// gives true, so a key written with set_int(key, 7) reads back as true.
		return Convert.ToBoolean(this.get_int(save_key, Convert.ToInt32(default_value)));
	}

	public virtual void set_bool(string save_key, bool save_value)
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return;
		}

		this.set_int(save_key, Convert.ToInt32(save_value));
	}

	public virtual float get_float(string save_key, float default_value = 0.0f)
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return default_value;
		}

		DralaZa.SaveManagerEncodedFloat managed_value = null;
		if (this.m_float_save_data.TryGetValue(save_key, out managed_value))
		{
			return managed_value.DecodedValue;
		}

		return default_value;
	}

	public virtual void set_float(string save_key, float save_value)
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return;
		}

		DralaZa.SaveManagerEncodedFloat managed_entry = null;
		// Works the same way as set_int, against the float table.
		if (!this.m_float_save_data.TryGetValue(save_key, out managed_entry))
		{
			managed_entry = new DralaZa.SaveManagerEncodedFloat(save_value);
			this.m_float_save_data.Add(save_key, managed_entry);
		}

		managed_entry.DecodedValue = save_value;
		this.Modified = true;
	}

	public virtual string get_string(string save_key, string default_value = "")
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return default_value;
		}

		string managed_value = null;
		if (this.m_string_save_data.TryGetValue(save_key, out managed_value))
		{
			return managed_value;
		}

		return default_value;
	}

	public virtual void set_string(string save_key, string save_value)
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return;
		}

		// A null value is stored as an empty string, so the serializer can always measure and
		// encode it as a zero-length entry.
		if (save_value == null)
		{
			save_value = string.Empty;
		}

		if (m_string_save_data.ContainsKey(save_key))
		{
			m_string_save_data[save_key] = save_value;
		}
		else
		{
			m_string_save_data.Add(save_key, save_value);
		}
		this.Modified = true;
	}

	/**
	 * Reads a BitArray that was stored as a series of ints. If default_size is larger
	 * than the stored size, the array is extended with default_value.
	 */
	public virtual BitArray get_bit_array
	(
		string save_key_prefix,
		int default_size, 
		bool default_value = false
	)
	{
		// An empty prefix gives a zero-length array, not one of default_size.
		if (string.IsNullOrEmpty(save_key_prefix))
		{
			return new BitArray(0);
		}

		// Get the number of bits needed for this bit array
		int size_as_read_from_save = this.get_int(save_key_prefix + BIT_ARRAY_SAVE_KEY_SUFFIX, -1);
		// The -1 default means a missing length entry falls through to the fresh array at the end.
		// A stored length of zero falls through too.
		if (size_as_read_from_save > 0)
		{
			BitArray bit_array = null;
			// The array takes the larger of the stored and requested sizes, so a save written with
			// fewer bits can be read into a longer array. With 40 stored bits and default_size
			// 100, two chunks fill indices 0 to 63 and indices 64 to 99 keep default_value.
			if (default_size > size_as_read_from_save)
			{
				bit_array = new BitArray(default_size, default_value);
			}
			else
			{
				bit_array = new BitArray(size_as_read_from_save, default_value);
			}

			// Deserialize the bit array from the stored ints
			for (int i = 0; i < Mathf.CeilToInt(((float) size_as_read_from_save) * ONE_OVER_32f); ++i)
			{
				// Chunk i is stored under the prefix plus i formatted with at least two digits, so
				// chunk 0 is "flags00" and chunk 12 is "flags12". A missing chunk reads as 0,
				// which makes its bits false.
				int int_read_from_save = this.get_int(save_key_prefix + i.ToString("00"), 0);
				// Each stored int holds up to 32 bits
				for (int j = 0; j < 32 && i * 32 + j < bit_array.Count; ++j)
					bit_array[i * 32 + j] = ((int_read_from_save >> j & 1) == 0x01 ? true : false);
			}
			// Bit j of chunk i goes to index i*32+j, least significant bit first, which mirrors
			// how set_bit_array packs them.
			return bit_array;
		}

		// No positive stored length: return a fresh array of the requested size filled with
		// default_value.
		return new BitArray(default_size, default_value);
	}

	public virtual void set_bit_array(string save_key_prefix, BitArray bit_array)
	{
		if (string.IsNullOrEmpty(save_key_prefix))
		{
			return;
		}

		// The bit count stored here is what get_bit_array, has_key and delete_key use to work out
		// how many chunks exist: Ceil(length / 32), so 40 bits give 2 chunks.
		this.set_int(save_key_prefix + BIT_ARRAY_SAVE_KEY_SUFFIX, bit_array.Length);

		// Serialize the bit array as a series of ints
		for (int i = 0; i < Mathf.CeilToInt(((float)bit_array.Length) * ONE_OVER_32f); ++i)
		{
			// Bits are packed least significant first: for bits [true, false, true] the single
			// chunk is 1 | 4 = 5. When bit 31 is set, the int comes out negative.
			int int_to_write = 0;
			// Encode up to 32 bits into a single int value
			for (int j = 0; j < 32 && i * 32 + j < bit_array.Count; ++j)
				int_to_write |= ((bit_array[i * 32 + j] == true ? 1 : 0) << (j & 31));
			// Each chunk goes through set_int, so it is stored like any other int entry and also
			// sets Modified.
			this.set_int(save_key_prefix + i.ToString("00"), int_to_write);
		}
		this.Modified = true;
	}

	public virtual Vector3 get_vector3(string save_key_base)
	{
		return this.get_vector3(save_key_base, Vector3.zero);
	}

	/// <summary>
	/// Each component is read on its own, so a vector with only X saved gets Y and Z from
	/// default_value.
	/// </summary>
	public virtual Vector3 get_vector3(string save_key_base, Vector3 default_value)
	{
		return new Vector3(
			this.get_float(save_key_base + VECTOR3_X_SAVE_KEY_SUFFIX, default_value.x),
			this.get_float(save_key_base + VECTOR3_Y_SAVE_KEY_SUFFIX, default_value.y),
			this.get_float(save_key_base + VECTOR3_Z_SAVE_KEY_SUFFIX, default_value.z));
	}

	/// <summary>
	/// Reads position, rotation and scale in turn. Each falls back to default_transform's matching
	/// value or, when no default_transform is given, to zero, zero and one. A null transform is
	/// left alone.
	/// </summary>
	public virtual void get_transform(string save_key_base, ref Transform transform, Transform default_transform = null)
	{
		this.get_position(save_key_base, ref transform, default_transform);
		this.get_rotation(save_key_base, ref transform, default_transform);
		this.get_scale(save_key_base, ref transform, default_transform);
	}

	public virtual void get_position(string save_key_base, ref Transform transform, Transform default_transform = null)
	{
		if (transform == null)
		{
			return;
		}

		// Sets the world position, matching set_position(string, Transform), which saves
		// transform.position.
		transform.position = this.get_position(
			save_key_base,
			default_transform == null ? Vector3.zero : default_transform.position);
	}

	public virtual Vector3 get_position(string save_key_base)
	{
		return this.get_position(save_key_base, Vector3.zero);
	}

	public virtual Vector3 get_position(string save_key_base, Vector3 default_value)
	{
		return get_vector3(save_key_base + POSITION_SAVE_KEY_SUFFIX, default_value);
	}

	public virtual void get_rotation(string save_key_base, ref Transform transform, Transform default_transform = null)
	{
		if (transform == null)
		{
			return;
		}

		// Rotation is saved and restored as Euler angles through eulerAngles, so Unity rebuilds
		// the quaternion when the value is assigned.
		transform.eulerAngles = this.get_rotation(
			save_key_base,
			default_transform == null ? Vector3.zero : default_transform.rotation.eulerAngles);
	}

	public virtual Vector3 get_rotation(string save_key_base)
	{
		return this.get_rotation(save_key_base, Vector3.zero);
	}

	public virtual Vector3 get_rotation(string save_key_base, Vector3 default_value)
	{
		return get_vector3(save_key_base + ROTATION_SAVE_KEY_SUFFIX, default_value);
	}

	public virtual void get_scale(string save_key_base, ref Transform transform, Transform default_transform = null)
	{
		if (transform == null)
		{
			return;
		}

		// Scale uses localScale for both read and write. Its fallback is Vector3.one rather than
		// zero, so a missing scale leaves the object at unit size.
		transform.localScale = this.get_scale(
			save_key_base, 
			default_transform == null ? Vector3.one : default_transform.localScale);
	}

	public virtual Vector3 get_scale(string save_key_base)
	{
		return this.get_scale(save_key_base, Vector3.one);
	}

	public virtual Vector3 get_scale(string save_key_base, Vector3 default_value)
	{
		return get_vector3(save_key_base + SCALE_SAVE_KEY_SUFFIX, default_value);
	}

	/// <summary>
	/// Dates live in the string table as the decimal text of DateTime.ToBinary, which keeps the
	/// Kind together with the ticks. A missing key, text that is not a long, or a value FromBinary
	/// rejects all give default_date.
	/// </summary>
	public virtual DateTime get_date(string save_key, DateTime default_date = default(DateTime))
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return default_date;
		}


		string str_value= null;
		// Reads the table directly rather than through get_string, so a missing key is seen as
		// missing instead of turning into an empty string.
		if(!m_string_save_data.TryGetValue(save_key,out str_value))
		{
			return default_date;
		}

		long date_binary=0;
		if(!long.TryParse(str_value,out date_binary))
			{
				return default_date;
			}

		// FromBinary throws for values outside the DateTime range; that case also falls back to
		// default_date.
		try
		{
			return DateTime.FromBinary(date_binary);
		}
		catch(Exception)
		{
		}
		return default_date;
	}

	/// <summary>
	/// Time spans are stored as the decimal text of Ticks, so 90 seconds is "900000000". Missing or
	/// unparsable text gives default_time_span.
	/// </summary>
	public virtual TimeSpan get_time_span(string save_key, TimeSpan default_time_span = default(TimeSpan))
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return default_time_span;
		}

		string str_value= null;
		if(!m_string_save_data.TryGetValue(save_key,out str_value))
		{
			return default_time_span;
		}

		long ticks=0;
		if(!long.TryParse(str_value,out ticks))
		{
			return default_time_span;
		}

		try
		{
			return TimeSpan.FromTicks(ticks);
		}
		catch(Exception)
		{
		}
		return default_time_span;
	}

	/// <summary>
	/// The where clause only limits T to value types. The IsEnum check makes any non-enum T return
	/// default_value without touching the save.
	/// </summary>
	public virtual T get_enum<T>(string save_key_base, T default_value = default(T))
		where T : struct, IConvertible // "enum" is not currently valid C#
	{
		Type enum_type = typeof(T);

		if (!enum_type.IsEnum)
		{
			return default_value;
		}

		// The enum value becomes an int by way of its text: ToString gives the member name,
		// Enum.Parse maps it back to the boxed enum, and the cast unboxes it.
		int default_value_as_int = (int) Enum.Parse(enum_type, default_value.ToString());

		// validate the default value before using it
		if (!Enum.IsDefined(enum_type, default_value_as_int))
		{
			// A default that is not a named member is returned as it is, without looking at the
			// save.
			return default_value;
		}

		// A missing key gives the default's int, which then passes the check below.
		int enum_value_as_int = this.get_int(save_key_base, default_value_as_int);

		// A stored int that matches no member, such as 9 when the members are 0 to 3, falls back
		// to default_value.
		if (!Enum.IsDefined(enum_type, enum_value_as_int))
		{
			return default_value;
		}

		// known to be valid because of preconditions (e.g. IsDefined)
		return (T) Enum.Parse(enum_type, enum_value_as_int.ToString());
	}
	#endregion
	#region Set From Save
	/// <summary>
	/// Writes three floats: base "camera" produces "cameraX", "cameraY" and "cameraZ".
	/// </summary>
	public virtual void set_vector3(string save_key_base, Vector3 vector)
	{
		if (string.IsNullOrEmpty(save_key_base))
		{
			return;
		}

		this.set_float(save_key_base + VECTOR3_X_SAVE_KEY_SUFFIX, vector.x);
		this.set_float(save_key_base + VECTOR3_Y_SAVE_KEY_SUFFIX, vector.y);
		this.set_float(save_key_base + VECTOR3_Z_SAVE_KEY_SUFFIX, vector.z);
	}

	/// <summary>
	/// Writes nine floats, under base+T, base+R and base+S, each followed by X, Y and Z.
	/// </summary>
	public virtual void set_transform(string save_key_base, Transform transform)
	{
		if (transform == null || string.IsNullOrEmpty(save_key_base))
		{
			return;
		}

		this.set_position(save_key_base, transform);
		this.set_rotation(save_key_base, transform);
		this.set_scale(save_key_base, transform);
	}

	public virtual void set_position(string save_key_base, Transform transform)
	{
		if (transform == null)
		{
			return;
		}

		this.set_position(save_key_base, transform.position);
	}

	public virtual void set_position(string save_key_base, Vector3 position)
	{
		if (string.IsNullOrEmpty(save_key_base))
		{
			return;
		}

		this.set_vector3(save_key_base + POSITION_SAVE_KEY_SUFFIX, position);
	}

	public virtual void set_rotation(string save_key_base, Transform transform)
	{
		if (transform == null || string.IsNullOrEmpty(save_key_base))
		{
			return;
		}

		// Stores Euler angles rather than the quaternion, matching get_rotation.
		this.set_rotation(save_key_base, transform.rotation.eulerAngles);
	}

	public virtual void set_rotation(string save_key_base, Vector3 rotation)
	{
		if (string.IsNullOrEmpty(save_key_base))
		{
			return;
		}

		this.set_vector3(save_key_base + ROTATION_SAVE_KEY_SUFFIX, rotation);
	}

	public virtual void set_scale(string save_key_base, Transform transform)
	{
		if (transform == null || string.IsNullOrEmpty(save_key_base))
		{
			return;
		}

		this.set_scale(save_key_base, transform.localScale);
	}

	public virtual void set_scale(string save_key_base, Vector3 scale)
	{
		if (string.IsNullOrEmpty(save_key_base))
		{
			return;
		}

		this.set_vector3(save_key_base + SCALE_SAVE_KEY_SUFFIX, scale);
	}

	public virtual void set_date(string key, DateTime date)
	{
		// Stores the ToBinary value as text, so get_date reads it from the string table and
		// has_key with Other finds it there. set_string ignores an empty key.
		set_string(key,date.ToBinary().ToString());
	}

	public virtual void set_time_span(string key, TimeSpan time_span)
	{
		// Stored in the same string form that get_time_span parses.
		set_string(key,time_span.Ticks.ToString());
	}

	/// <summary>
	/// Stores the enum's int in the int table. Non-enum types, and values with no named member, are
	/// dropped without a write, so a flags combination that is not declared as a member is not
	/// saved.
	/// </summary>
	public virtual void set_enum<T>(string key, T value)
		where T : struct, IConvertible // "enum" is not currently valid C#
	{
		Type enum_type = typeof(T);

		if (!enum_type.IsEnum)
		{
			return;
		}

		int value_as_int = (int) Enum.Parse(enum_type, value.ToString());

		if (!Enum.IsDefined(enum_type, value_as_int))
		{
			return;
		}

		this.set_int(key, value_as_int);
	}
	#endregion

	/// <summary>
	/// Other looks in all three tables. The composite types check every derived key, so a Transform
	/// counts as present only when all nine component floats exist.
	/// </summary>
	public virtual bool has_key(string save_key, SaveKeyType type = SaveKeyType.Other)
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return false;
		}

		switch (type)
		{
		case SaveKeyType.Other:
		{
			return
				this.m_int_save_data.ContainsKey(save_key) ||
				this.m_float_save_data.ContainsKey(save_key) ||
				this.m_string_save_data.ContainsKey(save_key);
		}
		case SaveKeyType.BitArray:
		{
			// Get the number of bits needed for this bit array
			int size_as_read_from_save = this.get_int(save_key + BIT_ARRAY_SAVE_KEY_SUFFIX, 0);
			// A bit array counts as present only if its length is positive and every chunk key
			// exists. A length of zero, or a missing length, breaks out of the switch and returns
			// false.
			if (size_as_read_from_save > 0)
			{
				for (int i = 0; i < Mathf.CeilToInt(((float) size_as_read_from_save) * ONE_OVER_32f); ++i)
				{
					if (!this.has_key(save_key + i.ToString("00"), SaveKeyType.Other)) {
						return false;
					}
				}
				return true;
			}
		}
		break;
		case SaveKeyType.Vector3:
		{
			return
				this.has_key(save_key + VECTOR3_X_SAVE_KEY_SUFFIX, SaveKeyType.Other) &&
				this.has_key(save_key + VECTOR3_Y_SAVE_KEY_SUFFIX, SaveKeyType.Other) &&
				this.has_key(save_key + VECTOR3_Z_SAVE_KEY_SUFFIX, SaveKeyType.Other);
		}
		case SaveKeyType.Transform:
		{
			return
				this.has_key(save_key, SaveKeyType.Position) &&
				this.has_key(save_key, SaveKeyType.Rotation) &&
				this.has_key(save_key, SaveKeyType.Scale);
		}
		case SaveKeyType.Position:
		{
			return this.has_key(save_key + POSITION_SAVE_KEY_SUFFIX, SaveKeyType.Vector3);
		}
		case SaveKeyType.Rotation:
		{
			return this.has_key(save_key + ROTATION_SAVE_KEY_SUFFIX, SaveKeyType.Vector3);
		}
		case SaveKeyType.Scale:
		{
			return this.has_key(save_key + SCALE_SAVE_KEY_SUFFIX, SaveKeyType.Vector3);
		}
		}
		return false;
	}

	/**
	 * Will delete all sub-keys (e.g. bit arrays and types that use sub-keys such as
	 * Position, Rotation, Scale)
	 */
	public virtual void delete_key(string save_key, SaveKeyType type)
	{
		if (string.IsNullOrEmpty(save_key))
		{
			return;
		}

		switch (type)
		{
		case SaveKeyType.Other:
		{
			// Removes the key from the first table that holds it and stops. If the same key exists
			// in both the int and string tables, only the int entry is removed.
			if(m_int_save_data.Remove(save_key))
			{
				return;
			}
			if(m_float_save_data.Remove(save_key))
			{
				return;
			}
			if(m_string_save_data.Remove(save_key))
			{
				return;
			}
		}
		break;
		case SaveKeyType.BitArray:
		{
			// Get the number of bits needed for this bit array
			int size_as_read_from_save = this.get_int(save_key + BIT_ARRAY_SAVE_KEY_SUFFIX, 0);
			// The chunks are found from the stored length, so the length entry is removed last;
			// removing it first would leave the chunk count unknown.
			if (size_as_read_from_save > 0)
			{
				for (int i = 0; i < Mathf.CeilToInt(((float) size_as_read_from_save) * ONE_OVER_32f); ++i)
				{
					this.delete_key(save_key + i.ToString("00"), SaveKeyType.Other);
				}
				this.delete_key(save_key + BIT_ARRAY_SAVE_KEY_SUFFIX, SaveKeyType.Other);
			}
		}
		break;
		case SaveKeyType.Vector3:
		{
			// Each component goes through the Other case, so it is removed from whichever table
			// holds it.
			this.delete_key(save_key + VECTOR3_X_SAVE_KEY_SUFFIX, SaveKeyType.Other);
			this.delete_key(save_key + VECTOR3_Y_SAVE_KEY_SUFFIX, SaveKeyType.Other);
			this.delete_key(save_key + VECTOR3_Z_SAVE_KEY_SUFFIX, SaveKeyType.Other);
		}
		break;
		case SaveKeyType.Transform:
		{
			// A transform expands into its three parts, and each part expands into three vector
			// components.
			this.delete_key(save_key, SaveKeyType.Position);
			this.delete_key(save_key, SaveKeyType.Rotation);
			this.delete_key(save_key, SaveKeyType.Scale);
		}
		break;
		case SaveKeyType.Position:
		{
			this.delete_key(save_key + POSITION_SAVE_KEY_SUFFIX, SaveKeyType.Vector3);
		}
		break;
		case SaveKeyType.Rotation:
		{
			this.delete_key(save_key + ROTATION_SAVE_KEY_SUFFIX, SaveKeyType.Vector3);
		}
		break;
		case SaveKeyType.Scale:
		{
			this.delete_key(save_key + SCALE_SAVE_KEY_SUFFIX, SaveKeyType.Vector3);
		}
		break;
		}
	}

	/// <summary>
	/// Clears the tables in place. The dictionaries stay the same objects, and Modified is left as
	/// it was.
	/// </summary>
	public virtual void delete_all()
	{
		m_int_save_data.Clear();
		m_float_save_data.Clear();
		m_string_save_data.Clear();
	}
}

/*
SAVE HEADER FORMAT - 128 BYTES

offset  : bytes  : name
---------------------------
        :  32    : magic number
        :   4    : version number
        :  92    : unused
*/
public class DefaultSaveFormatterBinary : ISaveDataFormatter<DefaultSaveFile>
{
	//
	// Constants
	//
	protected const int HEADER_SIZE = 128;
	/// <summary>
	/// Written as 4 bytes right after the magic bytes by create_header, in the machine's byte
	/// order.
	/// </summary>
	protected const uint HEADER_VERSION = 1;

	/// <summary>
	/// These bytes open every header. unformat compares the decrypted data's opening bytes against
	/// them and rejects data that does not start with them.
	/// </summary>
	protected byte[] HEADER_MAGIC_BYTES =
	{
		0xC2, 0x13, 0xF4, 0x09, 0x66, 0xC4, 0x5D, 0x64, 0xB1, 0xE8, 0x18, 0x3C, 0x2F, 0x1C, 0x60, 0xFC,
		0x70, 0x60, 0x30, 0x2E, 0xFF, 0xEB, 0x2D, 0x54, 0x5E, 0x60, 0xE0, 0x69, 0x51, 0x16, 0xF2, 0x6A
	};

	#region DefaultSaveFormatterBinary Singleton
	private static DefaultSaveFormatterBinary s_default = null;
	/// <summary>
	/// Created on first access and then reused by every caller.
	/// </summary>
	public static DefaultSaveFormatterBinary Default
	{
		get
		{
			if (s_default == null)
			{
				s_default = new DefaultSaveFormatterBinary();
			}
			return s_default;
		}
	}
	#endregion

	#region Format
	/// <summary>
	/// Writes the 128-byte header, then the int table, float table and string table, back to back.
	/// The total length is summed first so the buffer is allocated once. Any failure, including the
	/// checks below, is rethrown wrapped as DefaultSaveFileFormattingException, so a check's own
	/// exception becomes the inner exception.
	/// </summary>
	public virtual byte[] format(DefaultSaveFile data)
	{
		try
		{
			byte[] header_chunk = create_header();
			// Ints and floats both take 4 bytes, the T_size the serializer uses to copy each raw
			// value.
			byte[] int_dictionary_data = DefaultSaveFormatterBinary.serialize_dictionary<int, DralaZa.SaveManagerEncodedInt>(data.AllInts, 0x04);
			byte[] float_dictionary_data = DefaultSaveFormatterBinary.serialize_dictionary<float, DralaZa.SaveManagerEncodedFloat>(data.AllFloats, 0x04);
			byte[] string_dictionary_data = DefaultSaveFormatterBinary.serialize_string_dictionary(data.AllStrings);

			// parse_data_chunk starts reading the tables at HEADER_SIZE, so the header must be
			// exactly that long.
			if (header_chunk.Length != HEADER_SIZE)
			{
				throw new DefaultSaveFileFormattingException("header_chunk length != HEADER_SIZE");
			}

			// Assemble save data
			int total_save_data_length = 0
				+ header_chunk.Length
				+ int_dictionary_data.Length + float_dictionary_data.Length + string_dictionary_data.Length;
			byte[] save_data = new byte[total_save_data_length];

			// The write index moves past each chunk, so the chunks land in the order
			// parse_data_chunk reads them.
			UInt32 raw_save_data_write_index = 0;
			concatenate_data(header_chunk, save_data, ref raw_save_data_write_index);
			concatenate_data(int_dictionary_data, save_data, ref raw_save_data_write_index);
			concatenate_data(float_dictionary_data, save_data, ref raw_save_data_write_index);
			concatenate_data(string_dictionary_data, save_data, ref raw_save_data_write_index);

			// Encrypt save data
			if (!CryptoUtilities.gc_rc4_byte_encrypt(save_data, SaveManager.SaveEncryptionKey))
			{
				throw new DefaultSaveFileFormattingException("Failed to encrypt DefaultSaveFile");
			}

			return save_data;
		}
		catch (Exception ex)
		{
			throw new DefaultSaveFileFormattingException("Failed to format DefaultSaveFile", ex);
		}
	}

	#endregion

	#region Unformat

	/// <summary>
	/// Reverses format: decrypts with the same key, checks the magic bytes, then parses the three
	/// tables that start at offset 128. Any failure, including a magic mismatch, reaches the caller
	/// wrapped as DefaultSaveFileUnformattingException.
	/// </summary>
	public virtual DefaultSaveFile unformat(byte[] raw_bytes)
	{
		try
		{
			Dictionary<string, DralaZa.SaveManagerEncodedInt> int_dictionary =
				new Dictionary<string, DralaZa.SaveManagerEncodedInt>();
			Dictionary<string, DralaZa.SaveManagerEncodedFloat> float_dictionary =
				new Dictionary<string, DralaZa.SaveManagerEncodedFloat>();
			Dictionary<string, string> string_dictionary =
				new Dictionary<string, string>();

			// Decrypt save data
			if (!CryptoUtilities.gc_rc4_byte_decrypt(raw_bytes, SaveManager.SaveEncryptionKey))
			{
				throw new DefaultSaveFileUnformattingException("Failed to decrypt DefaultSaveFile");
			}

			int decrypted_data_read_index = 0;
			// Take stops at the end of the data, so input shorter than the magic bytes also fails
			// this comparison.
			if (!HEADER_MAGIC_BYTES.SequenceEqual(raw_bytes.Take(HEADER_MAGIC_BYTES.Length)))
			{
				throw new DefaultSaveFileException_HeaderCorrupted("Magic bytes did not match");
			}
			decrypted_data_read_index += HEADER_MAGIC_BYTES.Length;

			// The version sits at bytes 32 to 35, read in the machine's byte order as
			// create_header wrote it.
			UInt32 version = BitConverter.ToUInt32(raw_bytes, decrypted_data_read_index);
			decrypted_data_read_index += 4;

			// Parsing starts again at HEADER_SIZE rather than at the index above, which skips the
			// header's unused bytes.
			parse_data_chunk(raw_bytes, int_dictionary, float_dictionary, string_dictionary);

			return new DefaultSaveFile(int_dictionary, float_dictionary, string_dictionary);
		}
		catch (Exception ex)
		{
			throw new DefaultSaveFileUnformattingException("Failed to unformat DefaultSaveFile", ex);
		}
	}

	protected void parse_data_chunk(
		byte[] data_chunk,
		Dictionary<string, DralaZa.SaveManagerEncodedInt> int_dictionary,
		Dictionary<string, DralaZa.SaveManagerEncodedFloat> float_dictionary,
		Dictionary<string, string> string_dictionary)
	{
		// The tables follow the header in the order format wrote them: ints, floats, strings. Each
		// call moves the shared index past its own table, so the next one starts at its first
		// byte.
		int current_data_read_index = HEADER_SIZE;
		if (int_dictionary != null)
		{
			deserialize_dictionary<int, DralaZa.SaveManagerEncodedInt>(
				int_dictionary,
				data_chunk,
				ref current_data_read_index,
				0x04
			);
		}

		if (float_dictionary != null)
		{
			deserialize_dictionary<float, DralaZa.SaveManagerEncodedFloat>(
				float_dictionary,
				data_chunk,
				ref current_data_read_index,
				0x04
			);
		}

		if (string_dictionary != null)
		{
			deserialize_string_dictionary(
				string_dictionary,
				data_chunk,
				ref current_data_read_index
			);
		}
	}
	#endregion

	#region Helper Methods
	protected byte[] create_header()
	{
		// The new array is zero-filled, so bytes 36 to 127 stay zero.
		byte[] header_chunk = new byte[HEADER_SIZE];
		int header_chunk_write_index = 0;
		Buffer.BlockCopy(HEADER_MAGIC_BYTES, 0, header_chunk, 0, HEADER_MAGIC_BYTES.Length);
		header_chunk_write_index += HEADER_MAGIC_BYTES.Length;
		byte[] version_as_bytes = BitConverter.GetBytes(HEADER_VERSION);
		Buffer.BlockCopy(version_as_bytes, 0, header_chunk, header_chunk_write_index, version_as_bytes.Length);
		header_chunk_write_index += version_as_bytes.Length;
		return header_chunk;
	}

	/// <summary>
	/// Reads the layout serialize_dictionary writes: a 4-byte count n, then n values of T_size
	/// bytes each, then n keys, each a 4-byte byte length followed by UTF-8 bytes. The i-th key
	/// pairs with the i-th value, and an existing entry with the same key is replaced.
	/// </summary>
	protected void deserialize_dictionary<T, U>(
		Dictionary<string, U> the_dictionary,
		byte[] raw_save_data,
		ref int save_data_byte_index,
		// T_size MUST == size of one T in bytes
		int T_size)
		where T : struct
		where U : DralaZa.SaveManagerEncodedValue<T>, new()
	{
		// Read length of the dictionary
		int length_of_dictionary = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
		save_data_byte_index += 4;

		// Read dictionary into temp buffer
		T[] backup_dictionary_values = new T[length_of_dictionary];
		int number_of_bytes_in_dictionary = length_of_dictionary * T_size;
		Buffer.BlockCopy(raw_save_data, save_data_byte_index, backup_dictionary_values, 0, number_of_bytes_in_dictionary);
		save_data_byte_index += number_of_bytes_in_dictionary;

		// Read keys into temp buffer
		List<string> dictionary_keys = new List<string>(length_of_dictionary);
		for (int key_index = 0; key_index < length_of_dictionary; ++key_index)
		{
			// Read length of string
			int key_length = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += 4;

			// Read string
			byte[] backup_key_buffer = new byte[key_length];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, backup_key_buffer, 0, key_length);
			save_data_byte_index += key_length;

			dictionary_keys.Add(System.Text.Encoding.UTF8.GetString(backup_key_buffer));
		}

		for (int valueIndex = 0; valueIndex < length_of_dictionary; ++valueIndex)
		{
			string key_to_add = dictionary_keys[valueIndex];
			U value_to_add = new U();
			// The values were filled by a raw byte copy, so each T is rebuilt from its T_size
			// bytes in the machine's byte order. For example, the bytes 05 00 00 00 give 5 on a
			// little-endian machine.
			value_to_add.DecodedValue = backup_dictionary_values[valueIndex];
			if (the_dictionary.ContainsKey(key_to_add))
			{
				the_dictionary[key_to_add] = value_to_add;
			}
			else
			{
				the_dictionary.Add(key_to_add, value_to_add);
			}
		}
	}

	/// <summary>
	/// Unlike the numeric tables, this one stores its values first, as length-prefixed UTF-8
	/// strings, and then its keys in the same form, matching serialize_string_dictionary.
	/// </summary>
	protected void deserialize_string_dictionary(
		Dictionary<string, string> the_dictionary,
		byte[] raw_save_data,
		ref int save_data_byte_index)
	{
		#region Values
		// Read length of the dictionary
		int length_of_dictionary = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
		save_data_byte_index += 4;

		// Read dictionary into temp buffer
		List<string> backup_dictionary_values = new List<string>(length_of_dictionary);
		for (int valueIndex = 0; valueIndex < length_of_dictionary; ++valueIndex)
		{
			// Read length of string
			int value_length = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += 4;

			// Read string
			byte[] backup_value_buffer = new byte[value_length];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, backup_value_buffer, 0, value_length);
			save_data_byte_index += value_length;

			string decoded_value = System.Text.Encoding.UTF8.GetString(backup_value_buffer);
			backup_dictionary_values.Add(decoded_value);
		}
		#endregion

		#region Keys
		// Read keys into temp buffer
		List<string> dictionary_keys = new List<string>(length_of_dictionary);
		for (int keyIndex = 0; keyIndex < length_of_dictionary; ++keyIndex)
		{
			// Read length of string
			int key_length = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += 4;

			// Read string
			byte[] backup_key_buffer = new byte[key_length];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, backup_key_buffer, 0, key_length);
			save_data_byte_index += key_length;

			dictionary_keys.Add(System.Text.Encoding.UTF8.GetString(backup_key_buffer));
		}
		#endregion

		for (int valueIndex = 0; valueIndex < length_of_dictionary; ++valueIndex)
		{
			string key_to_add = dictionary_keys[valueIndex];
			string value_to_add = backup_dictionary_values[valueIndex];
			if (the_dictionary.ContainsKey(key_to_add))
			{
				the_dictionary[key_to_add] = value_to_add;
			}
			else
			{
				the_dictionary.Add(key_to_add, value_to_add);
			}
		}
	}

	/// <summary>
	/// The output size is 4 + n*T_size + the sum over keys of (4 + UTF-8 byte count). One entry
	/// "hp" = 100 gives 4 + 4 + 4 + 2 = 14 bytes.
	/// </summary>
	protected static byte[] serialize_dictionary<T, U>(
		IEnumerable<KeyValuePair<string, U>> the_dictionary,
		int T_size)
		where T : struct
		where U : DralaZa.SaveManagerEncodedValue<T>
	{
		if (the_dictionary == null)
		{
			throw new ArgumentNullException("the_dictionary");
		}

		byte[] dictionary_data = null;

		int length_of_dictionary = the_dictionary.Count();
		List<string> keys = new List<string>(length_of_dictionary);
		List<T> values = new List<T>(length_of_dictionary);

		int number_of_bytes_for_keys = (length_of_dictionary * 4); // sizeof(int) == 0x04
		// Keys and values are collected in one pass so their order matches; the reader pairs them
		// by position.
		foreach (KeyValuePair<string, U> pair in the_dictionary)
		{
			values.Add(pair.Value.DecodedValue);
			keys.Add(pair.Key);
			number_of_bytes_for_keys += System.Text.Encoding.UTF8.GetByteCount(pair.Key);
		}

		dictionary_data = new byte[4 + (length_of_dictionary * T_size) + number_of_bytes_for_keys];

		// Copy length of dictionary
		byte[] transient_length_of_dictionary_buffer = BitConverter.GetBytes(length_of_dictionary);
		Buffer.BlockCopy(transient_length_of_dictionary_buffer, 0, dictionary_data, 0, 4);

		// Copy values of dictionary
		int value_buffer_offset = 4;
		for (uint value_iterator = 0; value_iterator < values.Count; ++value_iterator)
		{
			// Create a 1 element array containing the element we want to copy
			T[] transient_array_containing_value_to_copy = new T[] { values[(int) value_iterator] };
			// Buffer.BlockCopy works on arrays of primitives, so each value is wrapped in a
			// one-element array to copy its T_size raw bytes.
			Buffer.BlockCopy(transient_array_containing_value_to_copy, 0, dictionary_data, value_buffer_offset, T_size);
			value_buffer_offset += T_size;
		}

		// Copy keys of dictionary
		for (int key_iterator = 0; key_iterator < length_of_dictionary; ++key_iterator)
		{
			// The key's byte length, not its character count, goes in the prefix, so multibyte
			// UTF-8 characters are read back whole.
			int key_length = System.Text.Encoding.UTF8.GetByteCount(keys[key_iterator]);
			byte[] transient_key_buffer = BitConverter.GetBytes(key_length);
			Buffer.BlockCopy(transient_key_buffer, 0, dictionary_data, value_buffer_offset, 4);
			value_buffer_offset += 4;
			byte[] transient_key_data = System.Text.Encoding.UTF8.GetBytes(keys[key_iterator]);
			Buffer.BlockCopy(transient_key_data, 0, dictionary_data, value_buffer_offset, key_length);
			value_buffer_offset += transient_key_data.Length;
		}

		return dictionary_data;
	}

	/// <summary>
	/// The output size is 4 + the sum of (4 + value bytes) + the sum of (4 + key bytes). One entry
	/// "name" mapped to "abc" gives 4 + 7 + 8 = 19 bytes.
	/// </summary>
	protected static byte[] serialize_string_dictionary(
		IEnumerable<KeyValuePair<string, string>> the_dictionary)
	{
		if (the_dictionary == null)
		{
			throw new ArgumentNullException("the_dictionary");
		}

		byte[] dictionary_data = null;

		int length_of_dictionary = the_dictionary.Count();
		List<string> keys = new List<string>(length_of_dictionary);
		List<string> values = new List<string>(length_of_dictionary);

		// Each running total starts at 4 bytes per entry to cover its length prefix.
		UInt32 number_of_bytes_for_keys = (UInt32) (length_of_dictionary * 4); // sizeof(int) == 0x04
		UInt32 number_of_bytes_for_values = (UInt32) (length_of_dictionary * 4);
		foreach (KeyValuePair<string, string> pair in the_dictionary)
		{
			keys.Add(pair.Key);
			values.Add(pair.Value);
			number_of_bytes_for_keys += (UInt32) System.Text.Encoding.UTF8.GetByteCount(pair.Key);
			// set_string turns null values into empty strings, which encode as a zero length
			// followed by no bytes.
			number_of_bytes_for_values += (UInt32) System.Text.Encoding.UTF8.GetByteCount(pair.Value);
		}

		dictionary_data = new byte[4 + number_of_bytes_for_keys + number_of_bytes_for_values];

		// Copy length of dictionary
		byte[] transient_length_of_dictionary_buffer = BitConverter.GetBytes(length_of_dictionary);
		Buffer.BlockCopy(transient_length_of_dictionary_buffer, 0, dictionary_data, 0, 4);

		int save_data_write_index = 4;
		// Copy string values of dictionary
		for (int value_iterator = 0; value_iterator < values.Count; ++value_iterator)
		{
			UInt32 value_as_bytes_length = (UInt32) System.Text.Encoding.UTF8.GetByteCount(values[value_iterator]);
			// The prefix comes from a UInt32 and still takes 4 bytes; the reader's ToInt32 gives
			// the same number for any length below 2^31.
			byte[] value_as_bytes_length_buffer = BitConverter.GetBytes(value_as_bytes_length);
			Buffer.BlockCopy(value_as_bytes_length_buffer, 0, dictionary_data, save_data_write_index, 4);
			save_data_write_index += 4;

			byte[] encoded_value = System.Text.Encoding.UTF8.GetBytes(values[value_iterator]);
			Buffer.BlockCopy(encoded_value, 0, dictionary_data, save_data_write_index, (int) value_as_bytes_length);
			save_data_write_index += encoded_value.Length;
		}

		// Copy keys of dictionary
		for (int key_iterator = 0; key_iterator < length_of_dictionary; ++key_iterator)
		{
			int key_length = System.Text.Encoding.UTF8.GetByteCount(keys[key_iterator]);
			byte[] transient_key_buffer = BitConverter.GetBytes(key_length);
			Buffer.BlockCopy(transient_key_buffer, 0, dictionary_data, save_data_write_index, 4);
			save_data_write_index += 4;
			byte[] transient_key_data = System.Text.Encoding.UTF8.GetBytes(keys[key_iterator]);
			Buffer.BlockCopy(transient_key_data, 0, dictionary_data, save_data_write_index, key_length);
			save_data_write_index += transient_key_data.Length;
		}

		return dictionary_data;
	}

	/// <summary>
	/// Copies a whole chunk at target_offset and moves the offset past it. The target must have
	/// room, which format ensures by summing the chunk lengths first.
	/// </summary>
	protected static void concatenate_data(byte[] source_buffer, byte[] target_buffer, ref uint target_offset)
	{
		Buffer.BlockCopy(source_buffer, 0, target_buffer, (int) target_offset, source_buffer.Length);
		target_offset += (uint) source_buffer.Length;
	}
	#endregion
}
