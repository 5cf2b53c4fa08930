public static class SaveStateExporter
{
	public static string get_save_file_directory()
	{
		return SaveManager.DefaultSaveDirectory;
	}

	/// <summary>
	/// Runs before a save file is loaded. No patch is known for the current save file version, so
	/// there is nothing to apply.
	/// </summary>
	public static void run_patch_check(string save_file_name)
	{
	}
}
