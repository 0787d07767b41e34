using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Warehouse.Business;

/// <summary>
/// Provides helper functions for working with collections.
/// </summary>
internal static class CollectionHelper
{

	#region Methods

	

	/// <summary>
	/// Returns the first element of a given collection of values if exists, or the default value for the <typeparamref name="T"/> type.
	/// </summary>
	/// <typeparam name="T">The type of elements in list.</typeparam>
	/// <param name="values">The list of values to retrieve the first element of.</param>
	/// <returns>The first element of the <paramref name="values"/> list if exists, or the default value of the <typeparamref name="T"/> type.</returns>
	/// <exception cref="System.ArgumentNullException">
	/// Thrown when the <paramref name="values"/> list is null.
	/// </exception>
	internal static T FirstOrDefaultFromList<T>(List<T> values)
	{
		// Throws instead of returning the default, so a null list is never mistaken for an empty
		// one.
		if (values == null)
			throw new ArgumentNullException();

		if (values.Count > 0)
			return values[0];

		// An empty list gives default(T), which for reference types matches a null first element;
		// callers cannot tell the two apart.
		return default(T);
	}

	/// <summary>
	/// Returns the first element of a given collection of values if exists, or the default value for the <typeparamref name="T"/> type.
	/// </summary>
	/// <typeparam name="T">The type of elements in array.</typeparam>
	/// <param name="values">The array of values to retrieve the first element of.</param>
	/// <returns>The first element of the <paramref name="values"/> array if exists, or the default value of the <typeparamref name="T"/> type.</returns>
	/// <exception cref="System.ArgumentNullException">
	/// Thrown when the <paramref name="values"/> array is null.
	/// </exception>
	internal static T FirstOrDefaultFromArray<T>(T[] values)
	{
		// Same rules as the list form: null throws, empty gives default(T).
		if (values == null)
			throw new ArgumentNullException();

		if (values.Length > 0)
			return values[0];

		return default(T);
	}

	#endregion
}
