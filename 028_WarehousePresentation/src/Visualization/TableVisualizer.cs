using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.Business;
using Warehouse.Component.ListView;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Presentation.Visualization
{
	/// <summary>
	/// Shows a query's result as a table: one column a result column, but those the query hides
	/// and those of the filters that show no columns.
	/// </summary>
	public class TableVisualizer : EventBox
	{
		readonly ListView grid = new ListView { Name = "grid" };

		/// <summary>Raised when a result has been laid out in the table.</summary>
		public event System.EventHandler Initialized;

		/// <summary>Whether a column's header may be dragged onto another's (<see cref="ColumnsReordered"/>).</summary>
		public bool AllowColumnsReorder
		{
			get { return grid.AllowColumnsReorder; }
			set { grid.AllowColumnsReorder = value; }
		}

		public event System.EventHandler<ColumnReorderEventArgs> ColumnsReordered
		{
			add { grid.ColumnsReordered += value; }
			remove { grid.ColumnsReordered -= value; }
		}

		/// <summary>How many rows the table shows at its present height.</summary>
		public int MaxRowsInWindow => grid.MaxRowsInWindow;

		public TableVisualizer ()
		{
			Add (grid);
			grid.Show ();
		}

		/// <param name="settings">The visualizers' settings; a table has none.</param>
		/// <param name="preserveSort">Whether the order the table was sorted in stays; a table here is not sorted.</param>
		public void Initialize (DataQueryResult result, VisualizerSettingsCollection settings, bool preserveSort = true)
		{
			var hidden = new HashSet<DbField> (result.Query == null ? Enumerable.Empty<DbField> () :
				result.Query.Filters.Where (filter => !filter.ShowColumns).SelectMany (filter => filter.FilteredFields));
			var columns = new ColumnController ();
			for (int i = 0; i < result.Columns.Length; i++) {
				ColumnInfo column = result.Columns [i];
				if ((result.Query != null && !DataQueryVisualizer.CheckColumnVisible (result, i)) || (column.Field != null && hidden.Contains (column.Field)))
					continue;
				columns.Add (new Column (ReportProvider.GetReportFieldColumnName (result, i), new RowValueCell (i, column.Name), 1, column.Name));
			}
			grid.ColumnController = columns;
			grid.Model = (System.Collections.IList) result.Result ?? new List<LazyTableDataRow> ();
			Initialized?.Invoke (this, System.EventArgs.Empty);
		}

		/// <summary>Shows the value at its index in the row.</summary>
		sealed class RowValueCell : CellText
		{
			readonly int index;

			/// <param name="name">The result column's name, the cell's PropertyName.</param>
			public RowValueCell (int index, string name) : base (name ?? string.Empty)
			{
				this.index = index;
			}

			public override object GetValue (int row)
			{
				var values = ParentColumn?.ParentListView?.GetRowObject (row) as LazyTableDataRow;
				return values != null && index < values.Length ? values [index] : null;
			}
		}
	}
}
