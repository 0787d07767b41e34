using System;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows whose date falls from one day to another, both included; either end may stay open.</summary>
	public partial class FilterDateRange : FilterBase
	{
		public FilterDateRange (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
			filterLogic = DataFilterLogic.IntervalBetween;
		}

		public DateTime? DateFrom { get; set; }
		public DateTime? DateTo { get; set; }

		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter (DateFrom?.Date, DateTo?.Date);
			ret.IsValid = DateFrom != null || DateTo != null;
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			DateFrom = dataFilter.Values.Length > 0 ? (DateTime?) dataFilter.Values [0] : null;
			DateTo = dataFilter.Values.Length > 1 ? (DateTime?) dataFilter.Values [1] : null;
			base.SetDataFilter (dataFilter);
		}

		public override string GetExplanation ()
		{
			if (DateFrom == null && DateTo == null)
				return Translator.GetString ("Any values");
			if (DateTo == null)
				return string.Format (Translator.GetString ("From \"{0}\""), GetFieldText (DateFrom.Value.Date));
			if (DateFrom == null)
				return string.Format (Translator.GetString ("To \"{0}\""), GetFieldText (DateTo.Value.Date));

			return string.Format (Translator.GetString ("From \"{0}\" to \"{1}\""), GetFieldText (DateFrom.Value.Date), GetFieldText (DateTo.Value.Date));
		}

		public override void Clear ()
		{
			base.Clear ();
			DateFrom = null;
			DateTo = null;
		}

		/// <summary>
		/// A range named by its place in the calendar, given as the third value of a date filter whose
		/// bounds are empty; None (or Undefined) names none, and Custom or Range says the bounds are given.
		/// </summary>
		public enum DateRanges
		{
			None = 0,
			Today = 1,
			LastWeek,
			LastMonth,
			Yesterday,
			CurrentMonth,
			ThisYear,
			Custom,
			Range,
			Undefined
		}
	}
}
