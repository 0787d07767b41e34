/*
 * Extension helpers that return the first element of a List or array, default(T) when it is empty
 * (null or 0), and throw ArgumentNullException on null.
 */
using System;
using System.Collections.Generic;

internal static class FirstItemHelper
{
    internal static T FirstOrDefaultFromList<T>(this List<T> list)
    {
        if (list == null) throw new ArgumentNullException();

        if (list.Count > 0)
        {
            return list[0];
        }

        return default(T);
    }

    internal static T FirstOrDefaultFromArray<T>(this T[] array)
    {
        if (array == null) throw new ArgumentNullException();

        if (array.Length > 0)
        {
            return array[0];
        }

        return default(T);
    }
}
