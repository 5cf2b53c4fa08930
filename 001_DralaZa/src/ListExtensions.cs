/*
 * Bounds check for an index into a list: valid from 0 up to Count minus one.
 */
using System.Collections.Generic;

public static class ListExtensions
{
	public static bool is_index_valid<T>(this IList<T> list, int index)
	{
		return index >= 0 && index < list.Count;
	}
}
