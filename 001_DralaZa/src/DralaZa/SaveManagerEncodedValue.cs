using System;
using UnityEngine;

namespace DralaZa
{
	/// <summary>
	/// Abstract base for different SaveManagerEncoded* types; see derived types for more information. Encoded value is 32 bits.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public abstract class SaveManagerEncodedValue<T>
		where T : struct
	{
		/// <summary>
		/// Static random number generator which is instantiated when the first generic of SaveManagerEncodedValue is used.
		/// </summary>
		private static System.Random s_rand = new System.Random();
		
		/// <summary>
		/// Encoded value which was provided via constructor or encode function.
		/// </summary>
		private uint m_encoded_value = uint.MaxValue;
		
		/// <summary>
		/// Value of random rotation by which the bits are shifted when encode/decode is called.
		/// </summary>
		private int m_rotate;
		
		/// <summary>
		/// Decodes the internally stored value; can also be get/set from the deriving class.
		/// </summary>
		public abstract T DecodedValue {get; set;}
		
		/// <summary>
		/// Decodes the currently stored encoded value.
		/// </summary>
		/// <returns>Decoded value.</returns>
		protected uint decode()
		{
			// Undoes encode in reverse order: first a bitwise NOT, then a left rotation by the
			// stored amount.
			uint clean_val = m_encoded_value;
			clean_val = ~clean_val;
			// m_rotate is always between 1 and 31, so neither shift is by 32.
			clean_val = (clean_val << m_rotate) | (clean_val >> (32 - m_rotate));
			
			// Each read stores the value again under a new rotation, so the bits in memory change
			// even when the value does not.
			encode(clean_val);
			
			return clean_val;
		}
		
		/// <summary>
		/// Encodes and stores the specified value.
		/// </summary>
		/// <param name="new_val">Value to be decoded.</param>
		protected void encode(uint new_val)
		{
			// Next(1, 32) returns a value from 1 to 31; the upper bound is never returned.
			m_rotate = s_rand.Next (1, 32);
			
			// Rotates right by m_rotate, then inverts. For example, with a rotation of 4,
			// 0x00000012 becomes 0x20000001 and then 0xDFFFFFFE.
			m_encoded_value = (new_val >> m_rotate) | (new_val << (32 - m_rotate));
			
			m_encoded_value = ~m_encoded_value;
		}
	}
}
