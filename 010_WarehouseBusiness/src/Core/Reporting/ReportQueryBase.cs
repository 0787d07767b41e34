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

		/// <summary>The filters by the goods: their name, and as asked their code, group and barcode.</summary>
		protected void AppendFiltersForItem (bool constantVisibility = false, bool columnVisible = true, bool withCode = true, bool withGroup = true,
			bool withBarcode = false, bool withTags = false, bool withOid = false)
		{
			AppendFilter (new FilterFind (constantVisibility, columnVisible, DataFilterLabel.Item, DataField.ItemName));
			if (withCode)
				AppendFilter (new FilterFind (false, columnVisible, DataFilterLabel.GoodArticul, DataField.ItemCode));
			if (withGroup)
				AppendFilter (new FilterFind (false, false, DataFilterLabel.ItemGroup, DataField.ItemGroupId));
			if (withBarcode)
				AppendFilter (new FilterFind (false, false, DataFilterLabel.GoodBarcode, DataField.ItemBarcode));
			if (withTags)
				AppendFilter (new FilterFind (false, false, DataFilterLabel.ItemTag, DataField.ItemTags));
			if (withOid)
				AppendFilter (new FilterFind (false, false, DataFilterLabel.ItemOID, DataField.ItemId));
		}

		/// <summary>The filter by the partner's name.</summary>
		protected void AppendFiltersForPartner (bool constantVisibility = false, bool columnVisible = true)
		{
			AppendFilter (new FilterFind (constantVisibility, columnVisible, DataFilterLabel.PartnerName, DataField.PartnerName));
		}

		/// <summary>
		/// The filter by the location's name, and as asked by the tags the location has. The filters
		/// show their labels; the captions the callers give are not kept by FilterBase.
		/// </summary>
		protected void AppendFiltersForLocation (bool constantVisibility = false, bool columnVisible = true, bool withGroup = true, bool withTags = false,
			string locationCaption = null, string includeTagsCaption = null, string excludeTagsCaption = null, bool storesnotrequired = true, bool serials = false)
		{
			AppendFilter (new FilterFind (constantVisibility, columnVisible, DataFilterLabel.Location, DataField.LocationName));
			if (withTags)
				AppendFilter (new FilterFind (false, false, DataFilterLabel.Locations, DataField.LocationTag));
		}

		/// <summary>The filter by the user who made the operation.</summary>
		protected void AppendFiltersForOperationUser (bool constantVisibility = false, bool columnVisible = true)
		{
			AppendFilter (new FilterFind (constantVisibility, columnVisible, DataFilterLabel.OperationIdUserAuthor, DataField.OperationsUserName));
		}

		/// <summary>The filter by the user logged in when the operation was made (its operator).</summary>
		protected void AppendFiltersForOperationLoggedInUser (bool constantVisibility = false, bool columnVisible = true)
		{
			AppendFilter (new FilterFind (constantVisibility, columnVisible, DataFilterLabel.OperationIdUserResponsible, DataField.OperationsOperator));
		}

		/// <summary>The filters that parts add to the reports of an operation type, each made anew for the report (then those of the add-ins at /Warehouse/Business/OperationReport/Customizer).</summary>
		public static Dictionary<OperationType, List<Func<FilterBase>>> OperTypeAddonFilters { get; } = new Dictionary<OperationType, List<Func<FilterBase>>> ();

		protected void AppendOperTypeAddonFilters (OperationType type)
		{
			if (OperTypeAddonFilters.TryGetValue (type, out List<Func<FilterBase>> filters))
				foreach (Func<FilterBase> filter in filters)
					AppendFilter (filter ());
			if (!Mono.Addins.AddinManager.IsInitialized)
				return;
			foreach (IOperationReportCustomizer customizer in Mono.Addins.AddinManager.GetExtensionObjects<IOperationReportCustomizer> ("/Warehouse/Business/OperationReport/Customizer", false).OrderBy (c => c.Order)) {
				FilterBase filter = customizer.GetFilter (type);
				if (filter != null)
					AppendFilter (filter);
			}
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

		/// <summary>The report as it is printed from the rows it gave: its title on the plain report form; a kind of report with its own form makes its own.</summary>
		public virtual Documents.Report GetReportPrintObject (DataQueryResult queryResultSet)
		{
			return new Documents.Report { ReportName = Name, ReportDate = BusinessDomain.GetFormattedDate (BusinessDomain.Today) };
		}

		/// <summary>The rows the report gives as they are exported; a kind of report that writes them otherwise sets its handlers on them.</summary>
		public virtual Exchange.DataExchangeSet GetExportData (Exchange.DataExchangeSet exchangeSet)
		{
			return exchangeSet;
		}
	}
}
