/*
 * Reads save files in the older binary layout and turns them into a DefaultSaveFile, while writing
 * that layout is refused. unformat takes the 16-byte header that follows the version byte,
 * decrypts the rest when the header asks for it, and hands it to parse_data_chunk. That method
 * reads an int section, a float section and a string section in that fixed order through one
 * shared byte index. Loading also sets the shared save counter past the file's counter and flips
 * the slot used for the next save.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using DralaZa;

public sealed class PritezaLegacyBinaryFormatter : ISaveDataFormatter<DefaultSaveFile>
{
	public byte[] format(DefaultSaveFile save_file)
	{
		throw new NotImplementedException("Cannot format to the legacy format; all new saves should be in the DefaultSaveFile format");
	}

	public DefaultSaveFile unformat(byte[] raw_bytes)
	{
		//read the header
		//[byte (version number)[uint header size, bool use compression, bool use encryption, uint save counter]]
		
		//[byte][byte][byte][byte][byte][byte][byte][byte]
		//[byte][byte][byte][byte][byte][byte][byte][byte]
		var header = new UInt32[4];
		// Skips the version byte at offset 0 and copies the next 16 bytes into header as four
		// UInt32 values in machine byte order; index 2 holds the encryption flag and index 3 the
		// save counter.
		Buffer.BlockCopy(raw_bytes, 1, header, 0, PritezaSaveHelper.FILE_HEADER_SIZE);
		// Any nonzero value in the encryption field counts as true.
		var use_encryption = Convert.ToBoolean(header[(int)PritezaSaveHelper.FileHeaderIndices.FileEncryptionIndex]);

		//read the data chunk
		//[data chunk data]
		var raw_data_chunk = new byte[raw_bytes.Length - PritezaSaveHelper.FILE_HEADER_PLUS_VERSION_SIZE];
		// Everything after the first 17 bytes is the data chunk, so a 100-byte file gives an
		// 83-byte chunk; a file shorter than 17 bytes makes the array length negative and throws.
		Buffer.BlockCopy(raw_bytes, PritezaSaveHelper.FILE_HEADER_PLUS_VERSION_SIZE, raw_data_chunk, 0, raw_data_chunk.Length);

		//decrypt the data chunk
		if (use_encryption && !CryptoUtilities.gc_rc4_byte_decrypt(raw_data_chunk, String.Empty))
		{
			// A false result from decryption stops unformatting here, before any parsing.
			throw new DefaultSaveFileUnformattingException("Failed to decrypt data_chunks in legacy binary formatter");
		}

		//parse the data chunk
		//[int count][int size][type data][int size][int length][byte data]
		var int_keyframes = new Dictionary<String, int>();
		var float_keyframes = new Dictionary<String, float>();
		var string_keyframes = new Dictionary<String, String>();
		parse_data_chunk(raw_data_chunk, int_keyframes, float_keyframes, string_keyframes);

		//update the save counter
		var save_counter = header[(int)PritezaSaveHelper.FileHeaderIndices.FileCounterIndex];
		// The next save gets a counter one above the loaded file's, so the data source, which
		// prefers the slot with the higher counter, will pick that newer save.
		PritezaSaveHelper.SaveFileCounter = (save_counter + 1);

		// Flips the shared slot so the next write does not overwrite the file just loaded from the
		// current slot.
		PritezaSaveHelper.switch_file_appendix_to_be_used();

		// Each int and float is wrapped in its encoded type, and strings are passed on unchanged.
		return new DefaultSaveFile(int_keyframes.ToDictionary(d => d.Key.ToString(), d => new SaveManagerEncodedInt(d.Value)),
				                   float_keyframes.ToDictionary(d => d.Key.ToString(), d => new SaveManagerEncodedFloat(d.Value)),
								   string_keyframes);
	}

	private void parse_data_chunk(byte[] data_chunk, Dictionary<String, int> int_dictionary, Dictionary<String, float> float_dictionary, Dictionary<String, String> string_dictionary)
	{
		var current_byte_index = 0;
		// The call order must match the file order of ints, floats and strings, because each call
		// moves the shared index past its own section.
		deserialize_dictionary(int_dictionary, data_chunk, ref current_byte_index);
		deserialize_dictionary(float_dictionary, data_chunk, ref current_byte_index);
		deserialize_string_dictionary(string_dictionary, data_chunk, ref current_byte_index);
	}

	/// <summary>
	/// Section layout is an Int32 count, then count values packed back to back, then count keys,
	/// each an Int32 length followed by that many ASCII bytes. Values and keys pair by position,
	/// and a repeated key keeps its last value. Example: two ints take 4 + 8 bytes before the first
	/// key length.
	/// </summary>
	private void deserialize_dictionary<T>(Dictionary<String, T> the_dictionary, Byte[] raw_save_data, ref int save_data_byte_index)
	{
		var dataCount = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
		save_data_byte_index += sizeof(Int32);

		var blockData = new T[dataCount];
		var blockSize = (dataCount * get_size_of_type<T>());
		Buffer.BlockCopy(raw_save_data, save_data_byte_index, blockData, 0, blockSize);
		save_data_byte_index += blockSize;

		var keys = new List<String>(dataCount);
		for (uint i = 0; i < dataCount; ++i)
		{
			var stringSize = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += sizeof(Int32);

			var byteString = new byte[stringSize];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, byteString, 0, stringSize);
			save_data_byte_index += stringSize;

			keys.Add(Encoding.ASCII.GetString(byteString));
		}

		for (uint i = 0; i < dataCount; ++i)
		{
			var key = keys[(int)i];
			if (the_dictionary.ContainsKey(key))
			{
				the_dictionary[key] = blockData[i];
			}
			else
			{
				the_dictionary.Add(key, blockData[i]);
			}
		}
	}

	/// <summary>
	/// Follows the same count-then-pairs pattern, but each value is a length-prefixed ASCII string,
	/// and all values come before all keys because strings have no fixed size to block copy.
	/// </summary>
	private static void deserialize_string_dictionary(Dictionary<String, String> the_dictionary, Byte[] raw_save_data, ref int save_data_byte_index)
	{
		var data_count = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
		save_data_byte_index += sizeof(Int32);

		var blockData = new List<String>(data_count);
		for (uint i = 0; i < data_count; ++i)
		{
			var stringSize = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += sizeof(Int32);

			var myByteString = new byte[stringSize];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, myByteString, 0, stringSize);
			save_data_byte_index += stringSize;

			var myString = Encoding.ASCII.GetString(myByteString);
			blockData.Add(myString);
		}

		var keys = new List<String>(data_count);
		for (uint i = 0; i < data_count; ++i)
		{
			var stringSize = BitConverter.ToInt32(raw_save_data, save_data_byte_index);
			save_data_byte_index += sizeof(Int32);

			var byteString = new byte[stringSize];
			Buffer.BlockCopy(raw_save_data, save_data_byte_index, byteString, 0, stringSize);
			save_data_byte_index += stringSize;

			keys.Add(Encoding.ASCII.GetString(byteString));
		}

		for (uint i = 0; i < data_count; ++i)
		{
			var key = keys[(int)i];
			if (the_dictionary.ContainsKey(key))
			{
				the_dictionary[key] = blockData[(int)i];
			}
			else
			{
				the_dictionary.Add(key, blockData[(int)i]);
			}
		}
	}

	/// <summary>
	/// Gives the bytes per value for the block copy: int, uint and float are 4, and any other type
	/// logs an error and gives 0.
	/// </summary>
	private static int get_size_of_type<T>()
	{
		Type myType = typeof(T);
		if (myType == typeof(int))
		{
			return 4;
		}
		else if (myType == typeof(uint))
		{
			return 4;
		}
		else if (myType == typeof(float))
		{
			return 4;
		}

		UnityEngine.Debug.LogError("Unsupported Type: " + myType.ToString());
		return 0;
	}
}
