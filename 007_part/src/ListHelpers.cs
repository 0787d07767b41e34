using System;
using System.Collections.Generic;
using Warehouse.Business;
using Warehouse.Business.Devices;
using Warehouse.Data;

/// <summary>
/// Small list helpers that do not use LINQ.
/// </summary>
internal static class ListHelpers
{
	/// <summary>
	/// Throws on a null list. On an empty list it returns default(T), for example null for
	/// reference types and 0 for int.
	/// </summary>
	internal static T FirstOrDefaultValue<T>(List<T> list)
	{
		if (list == null) throw new ArgumentNullException();

		if (list.Count > 0) return list[0];
		return default(T);
	}
}
