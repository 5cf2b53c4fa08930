// Stand-in for the NGUI UI toolkit's containers (UIWidgetContainer, UIGrid, UIToggle, UIProgressBar, UISlider), written for this project; not the vendor's code.
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}

public class UIGrid : UIWidgetContainer
{
	public delegate void OnReposition();

	public int maxPerLine = 0;

	public float cellWidth = 200f;

	public float cellHeight = 200f;

	public OnReposition onReposition;

	public void Reposition()
	{
		int index = 0;
		foreach (Transform child in transform)
		{
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			int column = maxPerLine > 0 ? index % maxPerLine : index;
			int row = maxPerLine > 0 ? index / maxPerLine : 0;
			child.localPosition = new Vector3(cellWidth * column, -cellHeight * row, child.localPosition.z);
			++index;
		}
		if (onReposition != null)
		{
			onReposition();
		}
	}
}

public class UIToggle : UIWidgetContainer
{
	public List<EventDelegate> onChange = new List<EventDelegate>();

	private bool m_value;

	public bool value
	{
		get { return m_value; }
		set
		{
			// Notifies even before Start; NGUI's UIToggle then only stores the starting state and
			// calls no onChange.
			if (m_value != value)
			{
				m_value = value;
				EventDelegate.Execute(onChange);
			}
		}
	}
}

public class UIProgressBar : UIWidgetContainer
{
	private float m_value = 1f;

	public float value
	{
		get { return m_value; }
		set { m_value = System.Math.Clamp(value, 0f, 1f); }
	}
}

public class UISlider : UIProgressBar
{
}
