using System;

/// <summary>
/// Thrown when an exception is raised in the save system.  Set to indicate that something failed from within the save system (e.g. couldn't write a bytes to a save file or the file is corrupted).
/// InnerException contains the actual exception of the event, so consumers should check it for what actually went wrong (whether developer projects are incorrect or what have you).
/// </summary>
public class SaveException : Exception
{
	/// <summary>
	/// Indicate that we caught an exception while performing an operation.
	/// </summary>
	/// <param name="message">Message as to what was happening at the time of the exception.</param>
	/// <param name="inner">The actual exception thrown.</param>
	public SaveException(string message, Exception inner)
		: base(message, inner)
	{ }
}

/// <summary>
/// Thrown when a save file's header is invalid. This indicates that the save file should not be trusted.
/// </summary>
public class HeaderFormatException : FormatException
{
	/// <summary>
	/// Indicate that we found a corrupted header.
	/// </summary>
	/// <param name="message">Message as to how the header was corrupted.</param>
	public HeaderFormatException(string message)
		: base(message)
	{ }
}
