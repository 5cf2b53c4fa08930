/*
 * The kind of a timer; TimerNetwork and TimerStopwatch set theirs in their constructors.
 */
namespace CyleBex
{
	public enum TimerType
	{
		Date,
		Network,
		Stopwatch,
	}
}
