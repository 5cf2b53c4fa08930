// Stand-in for the Unity engine's MonoBehaviour, coroutines and yield instructions (UnityEngine), written for this project; not the vendor's code.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal void awake_and_enable()
		{
			if (!m_awoken)
			{
				m_awoken = true;
				EngineDriver.send(this, "Awake");
			}
			if (m_enabled && !m_destroyed && m_game_object.activeInHierarchy)
				EngineDriver.send(this, "OnEnable");
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return start(routine, null);
		}

		public Coroutine StartCoroutine(string methodName, object value = null)
		{
			MethodInfo m = EngineDriver.find_method(GetType(), methodName);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this);
				return null;
			}
			return start((IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value }), methodName);
		}

		Coroutine start(IEnumerator routine, string name)
		{
			if (!m_game_object.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + m_game_object.m_name + "' is inactive!", this);
				return null;
			}
			Coroutine c = new Coroutine { m_owner = this, m_routine = routine, m_method = name };
			EngineDriver.s_coroutines.Add(c);
			c.resume();
			return c;
		}

		public void StopCoroutine(string methodName)
		{
			EngineDriver.s_coroutines.FindAll(c => (object)c.m_owner == this && c.m_method == methodName).ForEach(c => c.finish());
		}

		public void StopCoroutine(IEnumerator routine)
		{
			EngineDriver.s_coroutines.FindAll(c => (object)c.m_owner == this && c.m_routine == routine).ForEach(c => c.finish());
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine?.finish();
		}

		public void StopAllCoroutines()
		{
			EngineDriver.s_coroutines.FindAll(c => (object)c.m_owner == this).ForEach(c => c.finish());
		}

		public void Invoke(string methodName, float time)
		{
			EngineDriver.s_invokes.Add(new EngineDriver.Invocation { m_owner = this, m_method = methodName, m_time = Time.time + time });
		}

		public void CancelInvoke(string methodName)
		{
			EngineDriver.s_invokes.RemoveAll(i => (object)i.m_owner == this && i.m_method == methodName);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_seconds;

		public WaitForSeconds(float seconds)
		{
			m_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Phase
		{
			UPDATE,
			FIXED,
			END_OF_FRAME,
		}

		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_method;
		internal bool m_done;
		internal Phase m_phase;
		internal int m_resume_frame;
		internal float m_resume_time;
		internal Func<bool> m_waiting;

		internal bool ready(Phase phase)
		{
			if (m_done || phase != m_phase || Time.frameCount < m_resume_frame || Time.time < m_resume_time)
				return false;
			return m_waiting == null || !m_waiting();
		}

		internal void resume()
		{
			object current;
			try
			{
				if (!m_routine.MoveNext())
				{
					finish();
					return;
				}
				current = m_routine.Current;
			}
			catch (Exception e)
			{
				Debug.log_exception(e);
				finish();
				return;
			}
			if (m_done)
				return;
			m_phase = Phase.UPDATE;
			m_resume_frame = Time.frameCount + 1;
			m_resume_time = 0f;
			m_waiting = null;
			if (current is WaitForSeconds wait)
				m_resume_time = Time.time + wait.m_seconds;
			else if (current is WaitForFixedUpdate)
				m_phase = Phase.FIXED;
			else if (current is WaitForEndOfFrame)
			{
				m_phase = Phase.END_OF_FRAME;
				if (EngineDriver.s_in_frame && !EngineDriver.s_in_end_of_frame)
					m_resume_frame = Time.frameCount;
			}
			else if (current is Coroutine nested)
				m_waiting = () => !nested.m_done;
			else if (current is WWW www)
				m_waiting = () => !www.isDone;
			else if (current is IEnumerator routine)
			{
				Coroutine child = m_owner.StartCoroutine(routine);
				m_waiting = () => child != null && !child.m_done;
			}
		}

		internal void finish()
		{
			m_done = true;
			EngineDriver.s_coroutines.Remove(this);
		}
	}
}
