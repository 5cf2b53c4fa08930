/// <summary>
/// Where metric packets are kept on the device; the path ends with a separator.
/// </summary>
public static class GCMetricsAdapter
{
	public static string SaveDirectory
	{
		get { return UnityEngine.Application.persistentDataPath + "/Metrics/"; }
	}
}
