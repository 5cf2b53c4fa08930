// Stand-in for the NGUI UI toolkit's EventDelegate, written for this project; not the vendor's code.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class EventDelegate
{
	public delegate void Callback();

	private readonly Callback m_callback;

	public EventDelegate(Callback call)
	{
		m_callback = call;
	}

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		MethodInfo method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		m_callback = () => method.Invoke(target, null);
	}

	public void Execute()
	{
		m_callback();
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
