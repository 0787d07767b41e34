/*
 * Returns a list's first element, or default(T) when it is empty; a null list throws
 * ArgumentNullException.
 */
using System;
using System.Collections.Generic;

    internal static class ListHelper
    {
		#region Methods (1)

        internal static T FirstOrDefaultValue<T>(List<T> list)
        {
            if (list == null)
                throw new ArgumentNullException();
            return list.Count > 0 ? list[0] : default(T);
        }

		#endregion Methods
    }
