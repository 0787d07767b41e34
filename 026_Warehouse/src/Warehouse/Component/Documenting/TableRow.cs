using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Warehouse.Component.Documenting
{
	/// <summary>A row of a table: its cells side by side, each made from its column's template.</summary>
	public class TableRow : HBox
	{
		public TableRow ()
		{
		}

		/// <summary>An item row with a cell for each of the columns, bound to the fields.</summary>
		public TableRow (IEnumerable<TableColumn> columns, BindableFieldsContainer fields)
		{
			BindableFields = fields;
			foreach (TableColumn column in columns)
				CreateCell (column, fields, TableRowType.Item, null, 0);
		}

		public TableRow (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
		}

		/// <summary>A row of empty cells.</summary>
		public TableRow (int columns)
		{
			for (int i = 0; i < columns; i++)
				Add (new TableCell ());
		}

		/// <summary>Adds a cell made from the column's template for the kind of row, and returns it.</summary>
		public TableCell CreateCell (TableColumn column, BindableFieldsContainer fields, TableRowType rowType, FormObject keptObject, int keptIndex)
		{
			var cell = new TableCell ();
			InitializeCell (cell, column, fields, rowType, keptObject, keptIndex);
			Add (cell);
			return cell;
		}

		/// <summary>
		/// Fills the cell again with copies of the column's template for the kind of row, bound to the
		/// fields, in the column's style for it. <paramref name="keptObject"/>, when given, stands in
		/// place <paramref name="keptIndex"/> itself instead of its copy.
		/// </summary>
		public void InitializeCell (TableCell cell, TableColumn column, BindableFieldsContainer fields, TableRowType rowType, FormObject keptObject, int keptIndex)
		{
			IList<FormObject> template = rowType == TableRowType.Header ? column.HeaderTemplate : rowType == TableRowType.Footer ? column.FooterTemplate : column.ItemTemplate;
			cell.Children.Clear ();
			cell.Style.LoadFromString ((rowType == TableRowType.Header ? column.HeaderStyle : rowType == TableRowType.Footer ? column.FooterStyle : column.ItemStyle).ToString ());
			cell.BindableFields = fields;
			for (int i = 0; i < template.Count; i++)
				cell.Add (keptObject != null && i == keptIndex ? keptObject : (FormObject) template [i].Clone ());
			foreach (FormDrawableObject child in cell.Children.OfType<FormDrawableObject> ())
				child.RefreshBoundFields (fields);
		}

		public override object Clone ()
		{
			return CloneInto (new TableRow ());
		}
	}
}
