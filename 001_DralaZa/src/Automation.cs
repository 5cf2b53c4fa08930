/// <summary>
/// Whether this run is an automated test run.
/// </summary>
public class Automation : Singleton<Automation>
{
	public bool IsEnabled { get; private set; }

	public static void log(string message)
	{
		if (Instance.IsEnabled)
		{
			UnityEngine.Debug.Log("Automation: " + message);
		}
	}
}
