using System;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;

namespace Warehouse.Presentation.Reporting
{
	/// <summary>Filter on a date and time from one moment to another: the boxes of a date range, holding a time as well.</summary>
	public class ReportFilterDateTimeRange : ReportFilterDateRange
	{
		public ReportFilterDateTimeRange (bool constantVisibility, bool columnVisible, DataFilterLabel fLabel, params DbField[] fNames)
			: base (new FilterDateTimeRange (constantVisibility, columnVisible, fLabel, fNames))
		{
		}

		protected override DateTime? GetDate (string text)
		{
			DateTime date = BusinessDomain.GetDateTimeValue (text);
			return date == DateTime.MinValue ? (DateTime?) null : date;
		}

		protected override string GetText (DateTime? date)
		{
			return date == null ? string.Empty : BusinessDomain.GetFormattedDateTime (date.Value);
		}
	}
}
