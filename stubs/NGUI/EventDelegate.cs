// Stand-in for the NGUI UI toolkit's EventDelegate, written for this project; not the vendor's code.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	private Callback m_callback;

	private MonoBehaviour m_target;

	private string m_method_name;

	private EventDelegate()
	{
	}

	public EventDelegate(Callback call)
	{
		m_callback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		m_target = target;
		m_method_name = methodName;
	}

	public void Execute()
	{
		if (m_callback != null)
		{
			m_callback();
			return;
		}
		// Throws if the target or method is missing; NGUI instead skips such an invalid delegate.
		m_target.GetType().GetMethod(m_method_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(m_target, null);
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		foreach (EventDelegate del in list.ToArray())
		{
			del.Execute();
		}
	}
}
