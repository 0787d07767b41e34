/*
 * Converts columns read through an IDataReader into plain values, turning DBNull into null and
 * then into defaults: an empty string, zero or DateTime.MinValue. Value is the base that Text,
 * Long, Double and Date each call once before converting with the invariant culture. Text that
 * does not parse falls back to the same defaults instead of throwing.
 */
using System;
using System.Data;
using System.Globalization;

namespace Warehouse.Business.Restaurant.Guest
{
    /// <summary>
    /// Reads values off <see cref="IDataReader"/> with the invariant culture, so numbers and dates never
    /// depend on the configured culture.
    /// </summary>
    public static class GuestDb
    {
        public static object Value(IDataReader reader, string column)
        {
            object value = reader[column];
            return value == DBNull.Value ? null : value;
        }

        public static string Text(IDataReader reader, string column)
        {
            // Null and DBNull both come back as an empty string, never null.
            return Convert.ToString(Value(reader, column), CultureInfo.InvariantCulture) ?? string.Empty;
        }

        public static long Long(IDataReader reader, string column)
        {
            object value = Value(reader, column);
            if (value == null) return 0;
            // Strings are parsed with the invariant culture; anything unparsable reads as zero.
            if (value is string s) return long.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out long l) ? l : 0;
            // Non-string values go through Convert, which rounds a decimal 2.5 to the even 2.
            return Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static double Double(IDataReader reader, string column)
        {
            object value = Value(reader, column);
            if (value == null) return 0d;
            // NumberStyles.Any accepts group separators, so "1,234.5" reads as 1234.5.
            if (value is string s) return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out double d) ? d : 0d;
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        public static DateTime Date(IDataReader reader, string column)
        {
            object value = Value(reader, column);
            if (value == null) return DateTime.MinValue;
            // A DateTime from the provider is returned as is. Only other types are formatted to
            // text and parsed.
            if (value is DateTime dt) return dt;
            return DateTime.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed)
                ? parsed : DateTime.MinValue;
        }
    }
}
