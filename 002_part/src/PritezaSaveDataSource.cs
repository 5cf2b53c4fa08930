using System;
using DralaZa;

public sealed class PritezaSaveDataSource : ISaveDataSourceSynchronous<DefaultSaveFile>
{
	private struct PritezaHeaderData
	{
		public PritezaHeaderData(PritezaSaveHelper.SaveFileAppendixType appendix, bool is_legacy_file, uint counter)
		{
			m_appendix = appendix;
			m_is_legacy_file = is_legacy_file;
			m_counter = counter;
		}

		public PritezaSaveHelper.SaveFileAppendixType m_appendix;
		public Boolean m_is_legacy_file;
		public uint m_counter;
	};

	private String m_save_file_name = String.Empty;

	public PritezaSaveDataSource()
	{
		m_save_file_name = SaveSystem.SaveFileName;
	}

	public PritezaSaveDataSource(String save_file_name)
	{
		m_save_file_name = save_file_name;
	}

	public void request_data_blocking(out byte[] data, ref ISaveDataFormatter<DefaultSaveFile> formatter)
	{
		SaveStateExporter.run_patch_check(m_save_file_name);
		PritezaHeaderData? primary_file = null;
		try
		{
			primary_file = peek_save_file_header(PritezaSaveHelper.SaveFileAppendixType.Primary);
		}
		catch (Exception)
		{
			//for some reason, we don't have access to the primary save appendix file
		}

		try
		{
			var secondary_file = peek_save_file_header(PritezaSaveHelper.SaveFileAppendixType.Secondary);
			if (!primary_file.HasValue)
			{
				primary_file = secondary_file;
			}
			else if (primary_file.Value.m_counter < secondary_file.m_counter)
			{
				primary_file = secondary_file;
			}
		}
		catch (Exception)
		{
			//for some reason, we don't have access to the secondary save appendix file
		}

		if (!primary_file.HasValue)
		{
			try
			{
				primary_file = peek_save_file_header(PritezaSaveHelper.SaveFileAppendixType.Tertiary);
			}
			catch (Exception e)
			{
                throw new PritezaSaveException_NoSaveData("No valid save files could be located", e);
			}
		}

		var path = PritezaSaveHelper.get_path_from_appendix(m_save_file_name, primary_file.Value.m_appendix);

		//if we're using the legacy format, we need to do some magic
		if (primary_file.Value.m_is_legacy_file)
		{
			SaveFileOperations.read_raw_file(path, out data);
			formatter = new PritezaLegacyBinaryFormatter();
		}
		//otherwise, the new format uses standard headers, woohoo
		else
		{
			SaveSystemHeader header_out = null;
			SaveFileOperations.read_file_with_header(path, out data, out header_out);
		}
	}

	private PritezaHeaderData peek_save_file_header(PritezaSaveHelper.SaveFileAppendixType appendix)
	{
		byte[] data_out = null;
		var path = PritezaSaveHelper.get_path_from_appendix(m_save_file_name, appendix);

		var is_legacy_file = false;

		try
		{
			SaveSystemHeader header_out = null;
			SaveFileOperations.read_file_portion_with_header(path, out data_out, out header_out, 0, PritezaSaveHelper.FILE_HEADER_PLUS_VERSION_SIZE);
		}
		catch (HeaderFormatException)
		{
			is_legacy_file = true;
			SaveFileOperations.read_raw_file_portion(path, out data_out, 0, PritezaSaveHelper.FILE_HEADER_PLUS_VERSION_SIZE);
		}

		//parse header data from bytes
		//read the header
		//[byte (version number)[uint header size, bool use compression, bool use encryption, uint save counter]]

		//[byte][byte][byte][byte][byte][byte][byte][byte]
		//[byte][byte][byte][byte][byte][byte][byte][byte]
		var header = new UInt32[4];
		Buffer.BlockCopy(data_out, 1, header, 0, PritezaSaveHelper.FILE_HEADER_SIZE);
		var save_counter = header[(int)PritezaSaveHelper.FileHeaderIndices.FileCounterIndex];

		//assemble output data
		return new PritezaHeaderData(appendix, is_legacy_file, save_counter);
	}
}
