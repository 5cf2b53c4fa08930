using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scroll list of a ScreenScrollable: one row, instantiated from the row prefab, per data item,
/// laid out top down in a column under the content root. Rows are reused across rebuilds.
/// Scrolling to an index moves the content root so that row sits at the top.
/// </summary>
public class UIScrollableBase : MonoBehaviour
{
	[SerializeField]
	private WidgetScrollable m_widget_prefab = null;
	[SerializeField]
	private Transform m_content_root = null;
	[SerializeField]
	private float m_row_height = 100f;

	private ScreenScrollable m_owner;
	private List<WidgetScrollable> m_widgets = new List<WidgetScrollable>();
	private bool m_input_available = true;

	/// <summary>Number of refresh requests not yet applied to the rows.</summary>
	public int DirtyCounter { get; private set; }

	public int ScrollIndex { get; private set; }

	public ISortable[] Data { get; private set; }

	public void setup(ScreenScrollable owner, ISortable[] data)
	{
		m_owner = owner;
	}

	public void refresh()
	{
		DirtyCounter++;
	}

	public void toggle_additional_input(bool available)
	{
		m_input_available = available;
		for (int i = 0; i < m_widgets.Count; ++i)
		{
			set_widget_input(m_widgets[i]);
		}
	}

	public void rebuild(ISortable[] data)
	{
		Data = data;

		while (m_widgets.Count < data.Length)
		{
			WidgetScrollable widget = Object.Instantiate(m_widget_prefab) as WidgetScrollable;
			UnityHelper.add_child_to_parent(widget.gameObject, m_content_root.gameObject, true);
			widget.name = m_owner.name + "_Row" + m_widgets.Count;
			widget.transform.localPosition = new Vector3(0f, -m_widgets.Count * m_row_height, 0f);
			set_widget_input(widget);
			m_widgets.Add(widget);
		}

		while (m_widgets.Count > data.Length)
		{
			Destroy(m_widgets[m_widgets.Count - 1].gameObject);
			m_widgets.RemoveAt(m_widgets.Count - 1);
		}

		for (int i = 0; i < data.Length; ++i)
		{
			m_widgets[i].populate(data[i]);
		}

		DirtyCounter = 0;
		snap_to_index(ScrollIndex);
	}

	public void snap_to_data(ISortable item)
	{
		snap_to_index(System.Array.IndexOf(Data, item));
	}

	public void snap_to_index(int index)
	{
		ScrollIndex = Mathf.Clamp(index, 0, Mathf.Max(Data.Length - 1, 0));
		m_content_root.localPosition = new Vector3(0f, ScrollIndex * m_row_height, 0f);
	}

	private void Update()
	{
		if (DirtyCounter > 0)
		{
			DirtyCounter = 0;
			for (int i = 0; i < m_widgets.Count; ++i)
			{
				m_widgets[i].refresh();
			}
		}
	}

	private void set_widget_input(WidgetScrollable widget)
	{
		Collider widget_collider = widget.GetComponent<Collider>();
		if (widget_collider != null)
		{
			widget_collider.enabled = m_input_available;
		}
	}
}
