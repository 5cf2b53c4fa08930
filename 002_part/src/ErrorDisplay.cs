using UnityEngine;

/// <summary>
/// Shows on screen the latest error or exception written to the log, with its stack trace.
/// </summary>
public class ErrorDisplay : MonoBehaviourSingleton<ErrorDisplay>
{
	private UILabel m_error_label;

	public void initialize()
	{
		m_error_label = gameObject.AddComponent<UILabel>();
		Application.logMessageReceived += on_log_message_received;
	}

	private void on_log_message_received(string condition, string stack_trace, LogType type)
	{
		if (type == LogType.Error || type == LogType.Exception)
		{
			m_error_label.text = condition + "\n" + stack_trace;
		}
	}
}
