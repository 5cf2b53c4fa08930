using System;
using UnityEngine;

namespace DralaZa
{
	/// <summary>
	/// Performs memory encoding for the pre-installed support for int and float; Encoding and decoding write/read to memory and perform some math to encode/decode, but are otherwise inexpensive.
	/// </summary>
	public sealed class SaveManagerEncodedInt : SaveManagerEncodedValue<int>
	{
		/// <summary>
		/// Initialize with a default value of 0.
		/// </summary>
		public SaveManagerEncodedInt() {}
		
		/// <summary>
		/// Construct a new SaveManagerEncodedInt instance using the provided value.
		/// </summary>
		/// <param name="type_value">Int to encode.</param>
		public SaveManagerEncodedInt(int type_value)
		{
			// Goes through the setter so the value is stored encoded.
			DecodedValue = type_value;
		}
		
		/// <inheritdoc/>
		public sealed override int DecodedValue
		{
			get
			{
				// Every read re-encodes the value through decode, so reading writes to the object
				// too.
				return (int)decode();
			}
		
			set
			{
				// The unchecked cast keeps the bit pattern, so negative ints round-trip. For
				// example, -1 is stored as 0xFFFFFFFF.
				encode((uint)value);
			}
		}
		
		/// <summary>
		/// Decoded and return an int.
		/// </summary>
		/// <param name="other">SaveManagerEncodedInt instance from which to pull the return value.</param>
		/// <returns>The result of calling decode().</returns>
		public static implicit operator int (SaveManagerEncodedInt other)
		{
			// A null instance throws NullReferenceException here.
			return other.DecodedValue;
		}
	}
	
	/// <summary>
	/// Performs memory encoding for the pre-installed support for float; Encoding and decoding write/read to memory and perform some math to encode/decode, but are otherwise inexpensive.
	/// </summary>
	public sealed class SaveManagerEncodedFloat : SaveManagerEncodedValue<float>
	{
		/// <summary>
		/// Initialize with a default value of 0.
		/// </summary>
		public SaveManagerEncodedFloat() {}
		
		/// <summary>
		/// Construct a new SaveManagerEncodedFloat instance using the provided value.
		/// </summary>
		/// <param name="type_value">Float to encode.</param>
		public SaveManagerEncodedFloat(float type_value)
		{
			DecodedValue = type_value;
		}
	
		/// <inheritdoc/>
		public sealed override float DecodedValue
		{
			get
			{
				// The float bits are kept as a uint and reinterpreted in the same byte order they
				// were read in, so the value is exact, including NaN and -0.
				byte[] bytes = BitConverter.GetBytes(decode());
				return BitConverter.ToSingle(bytes, 0);
			}
		
			set
			{
				// The bit pattern is stored, not a numeric conversion, so the fractional part is
				// kept.
				byte[] bytes = BitConverter.GetBytes(value);
				encode (BitConverter.ToUInt32(bytes, 0));
			}
		}
		
		/// <summary>
		/// Decoded and return a float.
		/// </summary>
		/// <param name="other">SaveManagerEncodedFloat instance from which to pull the return value.</param>
		/// <returns>The result of calling decode().</returns>
		public static implicit operator float (SaveManagerEncodedFloat other)
		{
			// A null instance throws NullReferenceException here.
			return other.DecodedValue;
		}
	}
}
