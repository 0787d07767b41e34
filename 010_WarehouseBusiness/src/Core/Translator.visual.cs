using System;
using Warehouse.Data;

namespace Warehouse.Business
{
	public static partial class Translator
	{
		/// <summary>The caption of a report's column of <paramref name="field"/>.</summary>
		public static string GetReportFieldColumnName (DbField field)
		{
			return GetString (field.StrongField.ToString ());
		}

		/// <summary>The name of the quarter <paramref name="date"/> falls in, such as "Q2".</summary>
		public static string GetQuarterName (DateTime date)
		{
			return GetString ("Q") + ((date.Month - 1) / 3 + 1);
		}
	}
}
