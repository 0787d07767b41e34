using System;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// Lets through the rows whose date and time fall from one moment to another, both included. A
	/// filter with empty bounds and the range <see cref="FilterDateRange.DateRanges.Today"/> covers today.
	/// </summary>
	public class FilterDateTimeRange : FilterDateRange
	{
		public FilterDateTimeRange (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
		}

		/// <summary>The bounds with their time of day; valid when both are set.</summary>
		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter ();
			ret.Values = new object [] { DateFrom, DateTo };
			ret.IsValid = DateFrom != null && DateTo != null;
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			base.SetDataFilter (dataFilter);
			if (DateFrom != null || DateTo != null || dataFilter.Values.Length < 3 || !(dataFilter.Values [2] is DateRanges range) || range != DateRanges.Today)
				return;
			DateFrom = DateTime.Today;
			DateTo = DateTime.Today.AddDays (1).AddSeconds (-1);
		}
	}
}
