/// <summary>
/// Holds the process-wide log level, readable and settable from anywhere.
/// </summary>
public static class DebugManager
{
	public static LogLevel LogLevel { get; set; }
}
