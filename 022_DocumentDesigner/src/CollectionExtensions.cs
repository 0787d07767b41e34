/*
 * Returns the first element of a list or array, or the element type's default when it is empty; a
 * null collection throws ArgumentNullException.
 */
using System;
using System.Collections.Generic;

internal static class CollectionExtensions
{
    internal static T FirstOrDefault<T>(List<T> e)
    {
        if (e == null) { throw new ArgumentNullException(); }
        if (e.Count > 0) { return e[0]; } else { return default(T); }
    }
    internal static T FirstOrDefault<T>(T[] e)
    {
        if (e == null) { throw new ArgumentNullException(); }
        if (e.Length != 0) { return e[0]; } else { return default(T); }
    }
}
