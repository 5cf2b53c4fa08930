/*
 * Declares the sort keys (display name, object name, weight) that sortable items expose, and the
 * SortType values that name them.
 */
using UnityEngine;

public enum SortType
{
	None,
	DisplayName,
	ObjectName,
	Weight,
}

public interface ISortable 
{
	string DisplayName{ get; }
	string ObjectName{ get; }
	int SortWeight{ get; }
}
