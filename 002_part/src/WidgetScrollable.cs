using UnityEngine;

/// <summary>
/// One row of a UIScrollableBase list, showing one ISortable item.
/// </summary>
public abstract class WidgetScrollable : MonoBehaviour
{
	public abstract ISortable Data { get; }

	public abstract void populate(object data);

	public virtual void refresh()
	{
	}
}
