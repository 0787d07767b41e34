/*
 * Returns a list's first element, or default(T) when empty; null throws.
 */
using System;
using System.Collections.Generic;

internal static class ListHelper
{
	internal static T GetFirstOrDefault<T>(List<T> _list)
	{
		if (_list == null)
			throw new ArgumentNullException();

		if (_list.Count > 0)
			return _list[0];

		return default(T);
	}
}
