/*
 * Returns a list's first element, or the type's default when the list is empty; a null list
 * throws.
 */
using System;
using System.Collections.Generic;

internal static class ListHelpers
{
    internal static T FirstItemOrDefault<T>(List<T> list)
    {
        if (list == null)
        {
            throw new ArgumentNullException();
        }

        return list.Count > 0 ? list[0] : default(T);
    }
}
