/*
 * Small list and byte-array helpers: a null-checked lookup of the first element and an
 * element-by-element byte array comparison.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Warehouse.Business;
using Warehouse.Business.Payments;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayUtilities
{
    internal static T FirstOrDefaultItem<T>(List<T> list)
    {
        if (list == null) throw new ArgumentNullException();
        // An empty list yields default(T), for example null for a reference type or 0 for int.
        return list.Count > 0 ? list[0] : default(T);
    }

    internal static bool BytesEqual(byte[] first, byte[] second)
    {
        if (first == null || second == null) throw new ArgumentNullException();
        // The same array reference returns true at once, before lengths or contents are compared.
        if (first == second) return true;
        if (first.Length != second.Length) return false;
        for (int i = 0; i < first.Length; i++)
        {
            if (first[i] != second[i]) return false;
        }
        return true;
    }
}
