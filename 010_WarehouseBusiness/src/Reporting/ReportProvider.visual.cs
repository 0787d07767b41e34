using System;
using System.Globalization;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// What the views of a report need to know of its columns: the kind of values a field holds,
	/// a column's caption and how a value of a kind is written.
	/// </summary>
	public static class ReportProvider
	{
		/// <summary>
		/// The kind of a field's values, read from its name: money (prices, sums, totals,
		/// discounts, amounts), quantities, counts and dates; the other fields hold text.
		/// </summary>
		public static DataType GetDataFieldType (DbField field)
		{
			string name = field == null ? string.Empty : field.StrongField.ToString ();
			if (name.Contains ("Price") || name.Contains ("Total") || name.Contains ("Sum") || name.Contains ("Discount") || name.Contains ("Amount"))
				return DataType.Currency;
			if (name.EndsWith ("Quantity") || name.EndsWith ("Qtty") || name == "Size")
				return DataType.Float;
			if (name.EndsWith ("Count"))
				return DataType.Integer;
			if (name.EndsWith ("Date"))
				return DataType.DateTime;
			return DataType.String;
		}

		/// <summary>The caption of the column at <paramref name="index"/> of a result.</summary>
		public static string GetReportFieldColumnName (DataQueryResult result, int index)
		{
			return Translator.GetString (result.Columns [index].Name);
		}

		/// <summary>A value written as its kind shows it: quantities and money by their formats, dates short.</summary>
		public static string DataTypeToString (object value, DataType type)
		{
			if (value == null)
				return string.Empty;
			switch (type) {
			case DataType.Quantity:
			case DataType.Float:
				return Quantity.ToString (Convert.ToDouble (value));
			case DataType.Currency:
				return Currency.ToString (Convert.ToDouble (value), PriceType.Sale);
			case DataType.Date:
			case DataType.DateTime:
				return value is DateTime date ? date.ToShortDateString () : value.ToString ();
			default:
				return Convert.ToString (value, CultureInfo.CurrentCulture);
			}
		}

		/// <summary>Whether values of the kind are numbers that can be summed.</summary>
		public static bool IsNumericType (this DataType type)
		{
			switch (type) {
			case DataType.String:
			case DataType.Enumeration:
			case DataType.Date:
			case DataType.DateTime:
			case DataType.Boolean:
			case DataType.Guid:
			case DataType.Char:
				return false;
			default:
				return true;
			}
		}
	}
}
