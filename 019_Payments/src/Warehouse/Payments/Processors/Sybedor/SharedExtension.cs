/*
 * Array and string helpers: SubArray copies a slice, IndexOf and Contains search linearly with
 * Equals, and IsNumeric checks for digits only.
 */
using System;

namespace Warehouse.Payments.Processors.Sybedor
{
	public static class SharedExtension
	{
		public static T[] SubArray<T>(this T[] data, int index, int length)
		{
			T[] result = new T[length];
			Array.Copy(data, index, result, 0, length);
			return result;
		}

		public static int IndexOf<T>(this T[] data, T obj)
		{
			for (int x = 0; x < data.Length; x++)
				if (data[x] != null && data[x].Equals(obj))
					return x;
			return -1;
		}

		public static bool Contains<T>(this T[] data, T obj)
		{
			return !(data.IndexOf(obj) == -1);
		}

		public static bool IsNumeric(this string data)
		{
			foreach (char c in data)
				if (!char.IsDigit(c))
					return false;
			return true;
		}
	}
}
