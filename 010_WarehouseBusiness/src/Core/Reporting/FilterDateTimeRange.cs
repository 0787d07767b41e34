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

		/// <summary>Whether a cleared filter covers today instead of any time.</summary>
		public bool ClearToToday { get; set; }

		/// <summary>The start, as a date and time box shows it: the first moment when it is open.</summary>
		public DateTime FromDateTime => DateFrom ?? DateTime.MinValue;

		/// <summary>The end, as a date and time box shows it: the last moment when it is open.</summary>
		public DateTime ToDateTime => DateTo ?? DateTime.MaxValue;

		/// <summary>Sets the bounds; a named range other than none puts its bounds in their place.</summary>
		public void SetData (DateTime? from, DateTime? to, DateRanges range)
		{
			DateFrom = from;
			DateTo = to;
			if (range == DateRanges.Today)
				SetToday ();
		}

		public override void Clear ()
		{
			base.Clear ();
			if (ClearToToday)
				SetToday ();
		}

		void SetToday ()
		{
			DateFrom = DateTime.Today;
			DateTo = DateTime.Today.AddDays (1).AddSeconds (-1);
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
			SetToday ();
		}
	}
}
