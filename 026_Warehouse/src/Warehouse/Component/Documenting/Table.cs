using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business.Documents;
using Warehouse.Data.DataBinding;
using System;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// The rows of the collection that the field named by SourceTable holds, one under another,
	/// under a header: a cell for each of the table's columns, all of one width. The columns are
	/// those of the form fields that the rows' mapped members feed; the rows are laid out again
	/// when the columns change.
	/// </summary>
	public partial class Table : VBox
	{
		private readonly List<BindableFieldsContainer> dataRows = new List<BindableFieldsContainer> ();

		public string SourceTable { get; set; }

		/// <summary>The table's columns, in the order their cells stand in each row.</summary>
		public BindList<TableColumn> Columns { get; } = new BindList<TableColumn> ();

		/// <summary>The row of the columns' names; null while the table has no rows.</summary>
		public TableRow Header => Children.FirstOrDefault () as TableRow;

		/// <summary>The row under the items; this table writes none.</summary>
		public TableRow Footer => null;

		/// <summary>The style that the footer row's cells take.</summary>
		public ObjectStyle FooterStyle { get; } = new ObjectStyle ();

		public Table ()
		{
			Columns.ListChanged += ColumnsListChanged;
		}

		public Table (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
			SourceTable = (string) element.Attribute ("sourceTable");
			dataRows.AddRange (((fields? [SourceTable] as IEnumerable)?.Cast<object> () ?? Enumerable.Empty<object> ())
				.Select (row => new BindableFieldsContainer (CustomFormProvider.GetFormFields (row))));
			foreach (string column in dataRows.SelectMany (row => row.Keys).Distinct ())
				Columns.Add (new TableColumn { HeaderText = column, SourceField = column, Parent = this });
			CreateRows ();
			Columns.ListChanged += ColumnsListChanged;
		}

		private void ColumnsListChanged (object sender, System.ComponentModel.ListChangedEventArgs args)
		{
			Children.Clear ();
			CreateRows ();
		}

		/// <summary>Adds the header row and a row for each of the source's rows, with a cell for each column.</summary>
		private void CreateRows ()
		{
			if (Columns.Count == 0)
				return;

			string cellStyle = "width:" + (100.0 / Columns.Count).ToString (CultureInfo.InvariantCulture) + "%";
			Add (CreateRow (Columns.Select (column => new XElement ("TableCell", new XAttribute ("style", cellStyle), new XElement ("TextBox", new XAttribute ("text", column.HeaderText)))), null));
			foreach (BindableFieldsContainer row in dataRows)
				Add (CreateRow (Columns.Select (column => new XElement ("TableCell", new XAttribute ("style", cellStyle), new XElement ("TextBox", new XAttribute ("sourceField", column.SourceField)))), row));
			QueueAllocate ();
		}

		private static TableRow CreateRow (IEnumerable<XElement> cells, BindableFieldsContainer fields)
		{
			return new TableRow (new XElement ("HBox", new XAttribute ("style", "width:100%"), cells), fields);
		}

		public override object Clone ()
		{
			Table clone = (Table) CloneInto (new Table ());
			clone.SourceTable = SourceTable;
			return clone;
		}

		/// <summary>The table's source and style; its rows come from the source's values, so they are not written.</summary>
		public override XElement GetXmlElement ()
		{
			XElement element = new XElement ("Table", new XAttribute ("sourceTable", SourceTable ?? string.Empty));
			string style = Style.ToString ();
			if (style.Length > 0)
				element.SetAttributeValue ("style", style);
			return element;
		}
	}
}
