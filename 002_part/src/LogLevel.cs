/// <summary>
/// Log verbosity levels: Error is 0 and Debug is 1.
/// </summary>
public enum LogLevel
{
	Error,
	Debug,
}
