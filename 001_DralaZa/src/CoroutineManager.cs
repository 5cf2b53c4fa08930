using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs coroutines for static classes and components, keyed by owner and name. A key runs at most
/// once at a time and is forgotten when its coroutine ends or is stopped.
/// </summary>
public class CoroutineManager : MonoBehaviourSingleton<CoroutineManager>
{
	private Dictionary<KeyValuePair<object, string>, Coroutine> m_coroutines = new Dictionary<KeyValuePair<object, string>, Coroutine>();

	public bool start_coroutine(object owner, string coroutine_name, IEnumerator routine)
	{
		var key = new KeyValuePair<object, string>(owner, coroutine_name);
		if (m_coroutines.ContainsKey(key))
		{
			return false;
		}

		m_coroutines[key] = null;
		Coroutine coroutine = StartCoroutine(run_coroutine(key, routine));
		// A routine that ended within StartCoroutine has already removed its key.
		if (m_coroutines.ContainsKey(key))
		{
			m_coroutines[key] = coroutine;
		}
		return true;
	}

	public void stop_coroutine(object owner, string coroutine_name)
	{
		var key = new KeyValuePair<object, string>(owner, coroutine_name);
		Coroutine coroutine;
		if (m_coroutines.TryGetValue(key, out coroutine))
		{
			m_coroutines.Remove(key);
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
			}
		}
	}

	private IEnumerator run_coroutine(KeyValuePair<object, string> key, IEnumerator routine)
	{
		while (routine.MoveNext())
		{
			yield return routine.Current;
		}
		m_coroutines.Remove(key);
	}
}
