using System;
using System.Collections;

/// <summary>
/// Runs a coroutine and keeps the first exception it throws instead of letting it escape to the engine.
/// </summary>
public class CoroutineThrowable
{
	private IEnumerator m_coroutine;

	public CoroutineThrowable(IEnumerator coroutine)
	{
		m_coroutine = coroutine;
	}

	public Exception CoroutineException { get; private set; }

	public IEnumerator coroutine()
	{
		while (move_next())
		{
			yield return m_coroutine.Current;
		}
	}

	private bool move_next()
	{
		try
		{
			return m_coroutine.MoveNext();
		}
		catch (Exception ex)
		{
			CoroutineException = ex;
			return false;
		}
	}
}
