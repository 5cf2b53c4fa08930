/*
 * RC4 is symmetric: encrypting and decrypting XOR the data with the same keystream, so both byte
 * methods call one helper that edits the array in place. The helper reports any exception as
 * false. gc_rc4_decrypt instead decodes Base64, XORs the bytes and reads them as UTF-8, and it
 * lets exceptions through.
 */
using System;
using System.Text;

/// <summary>
/// RC4 over byte arrays in place, and over Base64 text.
/// </summary>
public static class CryptoUtilities
{
	public static bool gc_rc4_byte_encrypt(byte[] data, string key)
	{
		return gc_rc4_byte_apply(data, key);
	}

	public static bool gc_rc4_byte_decrypt(byte[] data, string key)
	{
		return gc_rc4_byte_apply(data, key);
	}

	public static string gc_rc4_decrypt(string key, string data)
	{
		// FromBase64String throws FormatException on text that is not Base64, and this method does
		// not catch it.
		byte[] bytes = Convert.FromBase64String(data);
		rc4(bytes, key);
		return Encoding.UTF8.GetString(bytes);
	}

	private static bool gc_rc4_byte_apply(byte[] data, string key)
	{
		try
		{
			rc4(data, key);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	private static void rc4(byte[] data, string key)
	{
		// A null key throws here; through the byte methods that becomes a false result.
		byte[] key_bytes = Encoding.UTF8.GetBytes(key);
		byte[] state = new byte[256];
		for (int i = 0; i < 256; ++i)
		{
			state[i] = (byte)i;
		}
		// Key scheduling: key bytes repeat cyclically through i % key length while the 256-entry
		// state is permuted.
		for (int i = 0, j = 0; i < 256; ++i)
		{
			j = (j + state[i] + (key_bytes.Length == 0 ? 0 : key_bytes[i % key_bytes.Length])) & 0xFF;
			swap(state, i, j);
		}
		// Each data byte is XORed with the next keystream byte, so output length equals input
		// length.
		for (int n = 0, i = 0, j = 0; n < data.Length; ++n)
		{
			i = (i + 1) & 0xFF;
			j = (j + state[i]) & 0xFF;
			swap(state, i, j);
			data[n] ^= state[(state[i] + state[j]) & 0xFF];
		}
	}

	private static void swap(byte[] state, int i, int j)
	{
		byte temp = state[i];
		state[i] = state[j];
		state[j] = temp;
	}
}
