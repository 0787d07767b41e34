using System;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>Lets through the rows whose time of day falls from one time to another, both included; either end may stay open.</summary>
	public class FilterTimeRange : FilterBase
	{
		public FilterTimeRange (bool constantVisibility, bool columnVisible, DataFilterLabel filter, params DbField [] fNames)
			: base (constantVisibility, columnVisible, filter, fNames)
		{
		}

		public TimeSpan? TimeFrom { get; set; }
		public TimeSpan? TimeTo { get; set; }

		public override DataFilter GetDataFilter (params object [] objects)
		{
			DataFilter ret = base.GetDataFilter (TimeFrom, TimeTo);
			ret.IsValid = TimeFrom != null || TimeTo != null;
			return ret;
		}

		public override void SetDataFilter (DataFilter dataFilter)
		{
			TimeFrom = dataFilter.Values.Length > 0 ? dataFilter.Values [0] as TimeSpan? : null;
			TimeTo = dataFilter.Values.Length > 1 ? dataFilter.Values [1] as TimeSpan? : null;
			base.SetDataFilter (dataFilter);
		}

		public override string GetExplanation ()
		{
			if (TimeFrom == null && TimeTo == null)
				return Translator.GetString ("Any values");
			return string.Format (Translator.GetString ("From \"{0}\" to \"{1}\""), TimeFrom?.ToString () ?? string.Empty, TimeTo?.ToString () ?? string.Empty);
		}

		public override void Clear ()
		{
			base.Clear ();
			TimeFrom = null;
			TimeTo = null;
		}
	}
}
