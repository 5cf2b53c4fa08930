/*
 * Extension sorts for lists and arrays of ISortable items, both delegating to compare. Descending
 * order comes from swapping the arguments, and SortType.None leaves the collection untouched.
 */
using System.Collections.Generic;

public static class SortingHelper
{
    public static void sort<T>(this List<T> source, SortType sort_type, bool ascending = true) where T : ISortable
    {
        if (sort_type == SortType.None)
        {
            return;
        }

        if (ascending)
        {
            source.Sort((x, y) => compare(x, y, sort_type));
        }
        else
        {
            source.Sort((x, y) => compare(y, x, sort_type));
        }
    }

    public static void sort<T>(this T[] source, SortType sort_type, bool ascending = true) where T : ISortable
    {
        if (sort_type == SortType.None)
        {
            return;
        }

        if (ascending)
        {
            System.Array.Sort(source, (x, y) => compare(x, y, sort_type));
        }
        else
        {
            System.Array.Sort(source, (x, y) => compare(y, x, sort_type));
        }
    }

    public static int compare(ISortable a, ISortable b, SortType sort_type)
    {
        // The same item always compares equal, before any key is read.
        if (a.Equals(b))
        {
            return 0;
        }

        int compare_value = 0;

        if (sort_type == SortType.Weight)
        {
            compare_value = a.SortWeight.CompareTo(b.SortWeight);
            if (compare_value == 0)
            {
                // Ties fall through from Weight to DisplayName to ObjectName; for example, equal
                // weights with names "A" and "B" put "A" first.
                return compare(a, b, SortType.DisplayName);
            }
        }
        else if (sort_type == SortType.DisplayName && a.DisplayName != null && b.DisplayName != null)
        {
            compare_value = a.DisplayName.CompareTo(b.DisplayName);
            if (compare_value == 0)
            {
                return compare(a, b, SortType.ObjectName);
            }
        }
        else if (sort_type == SortType.ObjectName && a.ObjectName != null && b.ObjectName != null)
        {
            compare_value = a.ObjectName.CompareTo(b.ObjectName);
        }

        // If either name for the chosen key is null, compare_value stays 0 and the pair counts as
        // equal, so Array.Sort and List.Sort may leave them in either order.
        return compare_value;
    }
}
