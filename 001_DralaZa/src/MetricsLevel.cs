/// <summary>
/// Importance of a metric event, lowest first; events below Metrics.Instance.MetricsLevel are not
/// recorded.
/// </summary>
public enum MetricsLevel
{
	Debug,
	NORMAL,
	AMPLITUDE,
	Vital,
}
