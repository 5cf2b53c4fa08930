public enum LogLevel
{
	Error,
	Warning,
	Info,
	Debug,
}
