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
			if (DateFrom == null && DateTo == null && dataFilter.Values.Length > 2 && dataFilter.Values [2] is DateRanges range)
				SetRange (range, DateTime.Today);
			base.SetDataFilter (dataFilter);
		}

		/// <summary>Sets the bounds to the days the range names as seen on <paramref name="today"/>, the end at the last second of its last day; a range of no days leaves them open.</summary>
		void SetRange (DateRanges range, DateTime today)
		{
			DateTime first;
			DateTime last = today;
			switch (range) {
			case DateRanges.Today:
				first = today;
				break;
			case DateRanges.Yesterday:
				first = last = today.AddDays (-1);
				break;
			case DateRanges.LastWeek:
				first = today.AddDays (-6);
				break;
			case DateRanges.LastMonth:
				first = today.AddMonths (-1).AddDays (1);
				break;
			case DateRanges.CurrentMonth:
				first = new DateTime (today.Year, today.Month, 1);
				last = first.AddMonths (1).AddDays (-1);
				break;
			case DateRanges.ThisYear:
				first = new DateTime (today.Year, 1, 1);
				last = new DateTime (today.Year, 12, 31);
				break;
			default:
				return;
			}
			DateFrom = first;
			DateTo = last.AddDays (1).AddSeconds (-1);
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
		/// bounds are empty (SetDataFilter turns it into the bounds); None (or Undefined) names none, and Custom or Range says the bounds are given.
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
