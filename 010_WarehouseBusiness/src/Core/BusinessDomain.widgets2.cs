using System.Globalization;

namespace Warehouse.Business
{
	public static partial class BusinessDomain
	{
		/// <summary>The date in the given format; the short date of the interface language when there is none.</summary>
		public static string GetFormattedDate (DateTime date, string format)
		{
			return string.IsNullOrEmpty (format) ? GetFormattedDate (date) : date.ToString (format, CultureInfo.CurrentCulture);
		}

		/// <summary>The date typed in the given format (any date the interface language reads when there is none); DateTime.MinValue when the text is no date.</summary>
		public static DateTime GetDateValue (string text, string format)
		{
			if (string.IsNullOrEmpty (format))
				return GetDateValue (text);
			return DateTime.TryParseExact (text, format, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime value) ? value : DateTime.MinValue;
		}
	}
}
