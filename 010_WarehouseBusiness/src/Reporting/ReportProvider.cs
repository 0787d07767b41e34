using System;
using System.Globalization;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business
{
	/// <summary>
	/// Makes the queries the reports and the editors' report tabs run, and tells their views what
	/// they need to know of its columns: the kind of values a field holds, a column's caption and
	/// how a value of a kind is written.
	/// </summary>
	public static class ReportProvider
	{
		/// <summary>The CRM activity types a report filter offers (id, name); null while CRM activities are off.</summary>
		public static Func<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>>> CrmActivityTypeLookupProvider { get; set; }

		public static DataQuery CreateDataQuery (params DataFilter [] filters)
		{
			return new DataQuery (filters);
		}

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
			case DataType.Int8: case DataType.Int16: case DataType.Int32: case DataType.Int64: case DataType.Int:
			case DataType.UInt8: case DataType.UInt64: case DataType.Integer: case DataType.IntegerNumber: case DataType.Byte:
			case DataType.Float: case DataType.Double: case DataType.Decimal: case DataType.DecimalNumber: case DataType.Numeric:
			case DataType.Quantity: case DataType.Count: case DataType.Amount: case DataType.Weight: case DataType.Volume: case DataType.Points:
			case DataType.Money: case DataType.Price: case DataType.Cost: case DataType.Currency: case DataType.Total: case DataType.PriceTotal:
			case DataType.BaseCurrency: case DataType.ForeignCurrency: case DataType.MixedCurrency: case DataType.FinanceBaseCurrency:
			case DataType.Percent: case DataType.FloatPercent: case DataType.PercentageTotal: case DataType.DiscountRate:
				return true;
			default:
				return false;
			}
		}
	}
}
