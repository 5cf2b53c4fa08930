/*
 * Writes formatted save bytes into one of the save slots and can delete every slot. Without an
 * override, each save goes to the helper's current slot and then flips it, so successive saves
 * alternate between Primary and Secondary.
 */
using System;
using DralaZa;

public sealed class PritezaSaveDataTarget : ISaveDataTargetSynchronous
{
	private PritezaSaveHelper.SaveFileAppendixType? m_target_override = null;
	private String m_save_file_name = String.Empty;

	public PritezaSaveDataTarget()
	{
		m_save_file_name = SaveSystem.SaveFileName;
	}

	public PritezaSaveDataTarget(String save_file_name)
	{
		m_save_file_name = save_file_name;
	}

	/// <summary>
	/// Chains to the parameterless constructor, so the file name comes from
	/// SaveSystem.SaveFileName.
	/// </summary>
	public PritezaSaveDataTarget(PritezaSaveHelper.SaveFileAppendixType target_override) : this()
	{
		m_target_override = target_override;
	}

	public void save_bytes_blocking(byte[] save_data)
	{
		var appendix = m_target_override ?? PritezaSaveHelper.CurrentAppendixType;
		var path = PritezaSaveHelper.get_path_from_appendix(m_save_file_name, appendix);

		SaveFileOperations.write_file_with_header(path, save_data, true);
		PritezaSaveHelper.switch_file_appendix_to_be_used();
	}

	public void delete_target_blocking()
	{
		// All three slots are removed, whichever slot this target writes to.
		System.IO.File.Delete(PritezaSaveHelper.get_path_from_appendix(m_save_file_name, PritezaSaveHelper.SaveFileAppendixType.Primary));
		System.IO.File.Delete(PritezaSaveHelper.get_path_from_appendix(m_save_file_name, PritezaSaveHelper.SaveFileAppendixType.Secondary));
		System.IO.File.Delete(PritezaSaveHelper.get_path_from_appendix(m_save_file_name, PritezaSaveHelper.SaveFileAppendixType.Tertiary));
	}
}
