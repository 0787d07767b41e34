using System;
using System.Globalization;
using Newtonsoft.Json;
using Warehouse.Data.Backup;

namespace Warehouse.Business.Backup
{
	/// <summary>
	/// Conversion between the values of a database row and the JSON of a backup:
	/// dates as text in a fixed format, numbers as numbers, blobs as base64.
	/// </summary>
	public static class BackupValues
	{
		/// <summary>The format of the dates saved in a backup: unambiguous and sorts like the date does.</summary>
		public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

		/// <summary>Writes one value of a row, whatever its type is.</summary>
		public static void Write(JsonWriter writer, object value)
		{
			if (value == null || value is DBNull)
			{
				writer.WriteNull();
				return;
			}

			switch (value)
			{
				case string s: writer.WriteValue(s); break;
				case bool b: writer.WriteValue(b); break;

				// Integers are written as long.
				case long l: writer.WriteValue(l); break;
				// Unsigned values up to uint fit in a long; ulong is written as it is.
				case int i: writer.WriteValue((long)i); break;
				case short s2: writer.WriteValue((long)s2); break;
				case byte by: writer.WriteValue((long)by); break;
				case sbyte sb: writer.WriteValue((long)sb); break;
				case ushort us: writer.WriteValue((long)us); break;
				case uint ui: writer.WriteValue((long)ui); break;
				case ulong ul: writer.WriteValue(ul); break;

				// Decimals keep every digit.
				case decimal d: writer.WriteValue(d); break;

				// JSON has no NaN or infinity.
				case double d:
					if (double.IsNaN(d) || double.IsInfinity(d))
						writer.WriteNull();
					else
						writer.WriteValue(d);
					break;
				case float f:
					if (float.IsNaN(f) || float.IsInfinity(f))
						writer.WriteNull();
					else
						writer.WriteValue((double)f);
					break;

				// Always in Invariant culture, whatever language and date format the
				// application is using now, or the backup is read on.
				case DateTime dt: writer.WriteValue(dt.ToString(DateTimeFormat, CultureInfo.InvariantCulture)); break;
				// Only the local date and time are written; the offset is lost.
				case DateTimeOffset dto: writer.WriteValue(dto.DateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture)); break;

				case byte[] bytes: writer.WriteValue(Convert.ToBase64String(bytes)); break;

				case Guid guid: writer.WriteValue(guid.ToString("D")); break;

				case TimeSpan span: writer.WriteValue(span.ToString("c", CultureInfo.InvariantCulture)); break;

				// Any other type is written as invariant text and read back as a string.
				default: writer.WriteValue(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
			}
		}

		/// <summary>
		/// Converts the value read from a backup back to what the database expects,
		/// following the declared type of the column.
		/// </summary>
		public static object Read(object raw, BackupValueType type)
		{
			if (raw == null)
				return null;

			switch (type)
			{
				case BackupValueType.DateTime:
					// A date in none of the formats is returned as the raw string.
					if (raw is string s && DateTime.TryParseExact(s, dateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
						return dt;
					return raw;

				case BackupValueType.Bytes:
					if (raw is not string text)
						return raw;

					try
					{
						return Convert.FromBase64String(text);
					}
					catch (FormatException)
					{
						// Text that is not valid base64 is returned as the original string.
						return raw;
					}

				case BackupValueType.TimeSpan:
					if (raw is string span && TimeSpan.TryParseExact(span, "c", CultureInfo.InvariantCulture, out TimeSpan ts))
						return ts;
					return raw;

				case BackupValueType.Real:
					// The JSON reader may return numbers with a fraction as decimal, so they are
					// converted back to double.
					if (raw is decimal dec) return (double)dec;
					if (raw is long integer) return (double)integer;
					return raw;

				case BackupValueType.Decimal:
					if (raw is long longValue)
						return (decimal)longValue;
					return raw;

				// A decimal outside the long range, or with a fraction, stays a decimal.
				case BackupValueType.Int:
					// A decimal with no fraction that fits goes back to an integer.
					if (raw is decimal decimalValue && decimalValue == decimal.Truncate(decimalValue) &&
						decimalValue >= long.MinValue && decimalValue <= long.MaxValue)
						return (long)decimalValue;
					return raw;

				default:
					return raw;
			}
		}

		/// <summary>The date formats a backup is read with.</summary>
		private static readonly string[] dateTimeFormats = new[]
		{
			DateTimeFormat, "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-dd"
		};
	}
}
