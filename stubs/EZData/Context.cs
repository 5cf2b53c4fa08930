// Stand-in for the EZData (NData) binding toolkit's Context, Property<T> and NguiRootContext, written for this project; not the vendor's code.
using UnityEngine;

namespace EZData
{
	public interface IContext
	{
	}

	public class Context : IContext
	{
	}

	public class Property<T>
	{
		private T m_value;

		public T GetValue()
		{
			return m_value;
		}

		public void SetValue(T value)
		{
			m_value = value;
		}
	}
}

public class NguiRootContext : MonoBehaviour
{
	private EZData.IContext m_context;

	public void SetContext(EZData.IContext context)
	{
		m_context = context;
	}
}
