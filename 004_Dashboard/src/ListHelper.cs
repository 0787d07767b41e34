using System;
using System.Collections.Generic;

static class ListHelper
{
    /// <summary>
    /// Gets the first element of the list or the default value of <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">List item type.</typeparam>
    /// <param name="list">A list. It cannot be <see langword="null"/>.</param>
    /// <returns>First element of the <paramref name="list"/> or the default value of <typeparamref name="T"/>.</returns>
    internal static T FirstOrDefault<T>(List<T> list)
    {
        // The doc comment's null rule is enforced here; an empty list is not an error and yields
        // default(T).
        if (list == null)
        {
            throw new ArgumentNullException();
        }
        if (list.Count > 0)
        {
            return list[0];
        }
        return default(T);
    }
}
