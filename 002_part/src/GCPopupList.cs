using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drop-down list of text items. Choosing an item sets value, which runs onChange; setting value
/// to null clears the choice without running it.
/// </summary>
public class GCPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();

	public List<EventDelegate> onChange = new List<EventDelegate>();

	private string m_value = null;

	public bool isOpen { get; private set; }

	public string value
	{
		get { return m_value; }
		set
		{
			if (m_value == value)
			{
				return;
			}

			m_value = value;
			if (m_value != null)
			{
				EventDelegate.Execute(onChange);
			}
		}
	}

	public void Show()
	{
		isOpen = true;
	}

	public void Close()
	{
		isOpen = false;
	}
}
