using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Reporting
{
	/// <summary>
	/// A report: its name, the filters a user sets and the order of its columns, and how it is
	/// run once the filters became a query.
	/// </summary>
	public abstract class ReportQueryBase
	{
		private readonly List<FilterBase> filters = new List<FilterBase> ();
		private readonly List<Order> orders = new List<Order> ();

		public string Name { get; set; }
		public IList<FilterBase> Filters => filters;
		public IList<Order> Orders => orders;

		public virtual string HelpFile => string.Empty;
		public virtual string ReportType => GetType ().Name;
		public virtual string ReportTypeName => GetType ().Name;

		protected void AppendFilter (FilterBase filter)
		{
			filters.Add (filter);
		}

		protected void AppendOrder (Order order)
		{
			orders.Add (order);
		}

		/// <summary>The filter by the lot of the goods.</summary>
		protected void AppendFiltersForLots ()
		{
			AppendFilter (new FilterFind (false, true, DataFilterLabel.Lot, DataField.LotName));
		}

		/// <summary>The query of the filters as they are set: each filter's condition, in the filters' order.</summary>
		public DataQuery GetDataQuery ()
		{
			return new DataQuery (filters.Select (f => f.GetDataFilter ()).ToArray ());
		}

		/// <summary>Sets each filter from the condition of a saved query that looks at the same fields.</summary>
		public void SetDataQuery (DataQuery query)
		{
			foreach (FilterBase filter in filters) {
				DataFilter saved = query.Filters.FirstOrDefault (f => f.FilteredFields.SequenceEqual (filter.FilteredFields));
				if (saved != null)
					filter.SetDataFilter (saved);
			}
		}

		public abstract DataQueryResult ExecuteReport (DataQuery dataQuery);
	}
}
