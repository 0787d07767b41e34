/*
 * Turns a stored CustomReport into a query that can be run. The constructor resolves each column
 * to a field node in a fresh copy of the catalog's sources and adds the nodes needed to link those
 * sources. RebuildFromNodes then derives the SQL, hidden columns, default filters, user and static
 * filters and the ordering from those nodes. ExecuteReport adds the static and default filters to
 * the incoming DataQuery, sets its hidden columns, table and id fields, runs the SQL and copies
 * custom header captions onto the result columns. Columns holding item tags get a row adjustment
 * that turns numeric tag ids into tag paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Data.SQL;

namespace Warehouse.ReportDesigner
{
	public class CustomReportQuery : ReportQueryBase
	{
		#region [ Private members ]

		/// <summary>
		/// Null when the parameterless constructor is used; ReportType then ends in 0.
		/// </summary>
		private readonly CustomReport report;

		private readonly List<FilterBase> staticFilters = new List<FilterBase>();

		// autobuilder properties

		private DataFilter[] defaultFilters = new DataFilter[0];
		/// <summary>
		/// Null when building the select failed; ExecuteReport then returns an empty result and
		/// runs no query.
		/// </summary>
		private string sql;
		private int[] hidden = new int[0];
		/// <summary>
		/// Read only in RebuildFromNodes, so setting Limit takes effect at the next rebuild.
		/// </summary>
		private int? limit;
		/// <summary>
		/// Recomputed in ApplyFilters: true only when every column with a usable first field is
		/// user filterable.
		/// </summary>
		private bool allFieldsFilterable;

		// traversal classes

		private readonly ReportFieldCatalog fdt;

		/// <summary>
		/// A copy of the catalog sources for this query alone; the constructor finds nodes in it
		/// and SetProperties finds the root source in it.
		/// </summary>
		private readonly List<FieldsSource> fieldsSources;
		private List<FieldNode> fields;
		private DataQueryResult queryResult;

		#endregion

		#region [ Constructors ]

		/// <summary>
		/// Constructs a report query instance which contains no columns initially.
		/// </summary>
		public CustomReportQuery()
		{
			fdt = new ReportFieldCatalog();
			fieldsSources = fdt.CloneSources();
		}

		/// <summary>
		/// Constructs a report query instance with a given report which contains all columns as
		/// specified in the passed report.
		/// </summary>
		/// <param name="report">A report instance.</param>
		public CustomReportQuery(CustomReport report)
		{
			if (report == null) throw new ArgumentNullException("report");
			this.report = report;
			Name = report.Name;
			fields = new List<FieldNode>();

			fdt = new ReportFieldCatalog();
			fieldsSources = fdt.CloneSources();

			var allFieldsSources = new List<FieldsSource>();
			// Columns that match no source are dropped, so the query can end up with fewer columns
			// than the report.
			foreach (var settings in report.Columns)
			{
				FieldNode newNode;
				var fieldsSource = fdt.FindSourceForSettings(out newNode, settings, fieldsSources);
				if (fieldsSource == null || newNode == null) continue;
				fields.Add(newNode);
				allFieldsSources.Add(fieldsSource);
			}

			var dependingFieldsSources = new List<FieldNode>();
			// Fills the list with extra nodes that join the found sources; these are appended
			// after the report's columns and then sorted by Index along with them.
			fdt.AddLinkingSources(allFieldsSources, dependingFieldsSources);

			if(dependingFieldsSources.Count > 0)
				fields.AddRange(dependingFieldsSources);

			RebuildFromNodes(fields, true);
		}

		#endregion

		#region [ ReportQueryBase implementation ]

		public override string ReportType { get { return "DesignedReport." + (report?.Id ?? 0); } }

		public bool AllFieldsFilterable { get { return allFieldsFilterable; } }
		public int? Limit
		{
			get { return limit; }
			set { limit = value; }
		}

		#endregion

		#region [ Public methods ]

		internal void RebuildFromNodes(IEnumerable<FieldNode> fields, bool createModel)
		{
			// OrderBy is stable, so nodes with equal Index keep the order they came in.
			this.fields = fields.OrderBy(f => f.GetSettings().Index).ToList();

			// If building fails, sql becomes null, while hidden and defaultFilters keep their
			// previous values.
			try
			{
				var select = ReportFieldCatalog.BuildSelect(this.fields);

				// Without a limit the clause is empty; a Limit of 100 gives "100".
				select.LimitClause = limit?.ToString() ?? string.Empty;

				hidden = select.GetHiddenColumns();
				defaultFilters = select.GetDefaultFilters();
				sql = select.ToString();
			}
			catch (Exception)
			{
				sql = null;
			}

			var settings = new List<ColumnSettings>();
			var orderFields = new List<DbField>();

			foreach (var f in this.fields)
			{
				settings.Add(f.GetSettings());

				// Every user-orderable column adds all of its fields to one combined Order, in
				// column order.
				if (f.GetSettings().UserOrderable)
					orderFields.AddRange(f.GetSettings().Fields);
			}

			ApplyFilters(settings, createModel);

			// Cleared first so that repeated rebuilds do not pile up orders.
			Orders.Clear();
			if (orderFields.Count > 0)
				AppendOrder(new Order(orderFields.ToArray()));
		}

		private void ApplyFilters(IEnumerable<ColumnSettings> settings, bool createModel)
		{
			// Both filter lists are cleared so a rebuild replaces them. User filters are added
			// only when createModel is set, but static filters are rebuilt every time.
			Filters.Clear();
			staticFilters.Clear();

			allFieldsFilterable = true;

			foreach (var ds in settings)
			{
				// Columns without a usable first field add no filters and do not affect
				// allFieldsFilterable.
				if (ds.Fields.Length < 1 || ds.Fields[0] == null) continue;
				if (!ds.UserFilterable) allFieldsFilterable = false;

				if (createModel && ds.UserFilterable)
					AppendFilter(ds.CreateFilter());

				// static filters
				foreach (var sf in ds.StaticFiltersCollection)
				{
					// A temporary ColumnSettings carrying the static filter's type, logic and
					// filtered fields creates the filter, which then takes the stored filter
					// values.
					var sfLocal = new ColumnSettings
					{
						Type = sf.Type,
						Logic = sf.Logic,
						Fields = sf.FilteredFields
					}.CreateFilter();

					sfLocal.SetDataFilter(sf);
					staticFilters.Add(sfLocal);
				}
			}
		}

		#endregion

		#region [ ReportQueryBase methods implementation ]

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			var consumer = StandardLicenseConsumer.GetInstance();
			// With a missing or invalid license, and unless the current thread scope is active,
			// the user is informed and an empty result is returned.
			if ((consumer == null || consumer.GetNewLicenseStatus() != LicenseConsumerStatus.Valid) && !ThreadScope.IsCurrentThreadActive())
			{
				LicenseChallengeChecker.Inform(Translator.GetString("Your company licence does not contain MilaVex Operational Data Analytics module, so these data will not appear in reports made by this client."));
				return new DataQueryResult(dataQuery);
			}

			// Appended to whatever filters the incoming query already holds.
			foreach (var sf in staticFilters)
				dataQuery.Filters.Add(sf.GetDataFilter());

			foreach (var df in defaultFilters)
				dataQuery.Filters.Add(df);

			// Hidden columns are replaced, not merged.
			dataQuery.HiddenColumns.Clear();
			dataQuery.HiddenColumns.UnionWith(hidden);

			SetProperties(dataQuery);

			queryResult = sql == null ? new DataQueryResult(dataQuery) :
										BusinessDomain.DataAccessProvider.ExecuteDataQuery(dataQuery, sql);

			var ownerLabel = DataField.ItemTags;
			foreach (var column in queryResult.Columns)
			{
				// headers
				var field = fields
					.Select(f =>
					{
						// For each result column, the first node whose Headers dictionary holds
						// that column's field supplies the captions; nodes with null Headers are
						// skipped.
						FieldHeaders headers = null;
						((Dictionary<DbField, FieldHeaders>) f.GetSettings().Headers)?.TryGetValue(column.Field, out headers);
						return headers;
					})
					.FirstOrDefault(h => h != null);

				if (field != null)
				{
					column.CustomHeaderCaption = field.CustomHeaderCaption;
					column.CustomExportHeaderCaption = field.CustomExportHeaderCaption;
				}
			}

			// all ItemsTags need to be path based instead of having ID
			var allowedColumns = new List<int>();

			for (var i = 0; i < queryResult.Columns.Length; i++)
			{
				if (queryResult.Columns[i].Field?.StrongField == ownerLabel)
					allowedColumns.Add(i);
			}

			if (allowedColumns.Count > 0)
			{
				((IListModel<LazyTableDataRow>) queryResult.Result).Adjustment = row =>
				{
					foreach (var index in allowedColumns)
					{
						var str = row[index] as string;
						if (string.IsNullOrEmpty(str)) continue;

						var values = str.Split(new[] {StringResolver.GetString(-869282723)}, StringSplitOptions.RemoveEmptyEntries);
						var paths = new string[values.Length];

						for (var j = 0; j < values.Length; j++)
						{
							long vId;
							if (long.TryParse(values[j].Trim(), out vId))
								paths[j] = ItemsTag.GetPath(vId);
							else
								paths[j] = values[j].Trim();
						}
						row[index] = string.Join(StringResolver.GetString(-869282723), paths);
					}
					return row;
				};
			}

			return queryResult;
		}

		private void SetProperties(DataQuery dataQuery)
		{
			// Does nothing when the query has no fields or no matching source. Otherwise the table
			// comes from the root node of the first source found, and the id fields come from that
			// source's data fields.
			if (fields == null) return;

			var fsource = fdt.FindFirstSourceForNodes(fields, fieldsSources);
			if (fsource == null) return;

			dataQuery.Table = fsource.GetRootNode().GetTable();
			dataQuery.IdFields = fsource.GetDataFields().Select(f => (DbField) f).ToArray();
		}

		#endregion
	}
}
