/*
 * Holds the shared slot state and the naming rules for save files. Each slot maps to a file suffix
 * and a folder, and switch_file_appendix_to_be_used toggles which slot the next write uses. The
 * header constants describe a version byte followed by four UInt32 fields.
 */
using System;

public static class PritezaSaveHelper
{
	public enum SaveFileAppendixType : byte
	{
		Primary,
		Secondary,
		Tertiary,
	};

	public enum FileHeaderIndices : byte
	{
		HeaderSizeIndex = 0,
		FileCompressionIndex = 1,
		FileEncryptionIndex = 2,
		FileCounterIndex = 3,
		NumIndices = 4,
	};

	private const String PRIMARY_SAVE_FILE_NAME_APPENDIX = "_A";
	private const String SECONDARY_SAVE_FILE_NAME_APPENDIX = "_B";
	private const String TERTIARY_SAVE_FILE_NAME_APPENDIX = "_C";
	private const String SAVE_FILE_EXTENSION = ".sav";
	public const byte SAVE_FILE_VERSION = 3;
	
	public const int FILE_HEADER_SIZE = 16; //4 UInt32's
	/// <summary>
	/// The 16 header bytes plus the leading version byte.
	/// </summary>
	public const int FILE_HEADER_PLUS_VERSION_SIZE = 17;
	public const String LEGACY_ENCRYPTION_KEY = "LEGACY_ENCRYPTION_KEY_PLACEHOLDER";
	
	public static SaveFileAppendixType CurrentAppendixType { get; set; }
	public static UInt32 SaveFileCounter { get; set; }

	public static String get_path_from_appendix(String save_file_name, SaveFileAppendixType appendix)
	{
		string unity_save_folder = get_save_file_directory(appendix);

		if (appendix == SaveFileAppendixType.Primary)
		{
			save_file_name += PRIMARY_SAVE_FILE_NAME_APPENDIX;
		}
		else if (appendix == SaveFileAppendixType.Secondary)
		{
			save_file_name += SECONDARY_SAVE_FILE_NAME_APPENDIX;
		}
		else if (appendix == SaveFileAppendixType.Tertiary)
		{
			save_file_name += TERTIARY_SAVE_FILE_NAME_APPENDIX;
		}

		// Example: the name "save" with Secondary gives save_B.sav inside the chosen folder.
		return System.IO.Path.Combine(unity_save_folder, save_file_name + SAVE_FILE_EXTENSION);
	}

	private static String get_save_file_directory(SaveFileAppendixType appendix)
	{
		// Tertiary always lives under persistentDataPath; the other slots use the device's
		// internal storage path when it is non-empty and persistentDataPath otherwise.
		if (appendix == SaveFileAppendixType.Tertiary)
		{
			return UnityEngine.Application.persistentDataPath;
		}
		var extPath = DeviceUtilities.get_internal_storage_path();
		return String.IsNullOrEmpty(extPath) ? UnityEngine.Application.persistentDataPath : extPath;
	}

	public static void switch_file_appendix_to_be_used()
	{
		// Only Primary moves to Secondary, while Secondary and Tertiary both move to Primary, so
		// the toggle never selects Tertiary.
		if (CurrentAppendixType == SaveFileAppendixType.Primary)
		{
			CurrentAppendixType = SaveFileAppendixType.Secondary;
		}
		else
		{
			CurrentAppendixType = SaveFileAppendixType.Primary;
		}
	}
}
