using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business.Documents;
using Warehouse.Data.DataBinding;
using System;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A table: its rows one under another, each a cell for each of its columns. A table bound to a
	/// collection field (SourceTable) makes its rows from its columns' templates: a header row, a row
	/// for each of the collection's items and a footer row; with AutoColumns its columns are those of
	/// the form fields that the items' mapped members feed. A table with no source keeps the rows
	/// and cells its template holds.
	/// </summary>
	public partial class Table : VBox
	{
		protected readonly BindList<TableColumn> columns = new BindList<TableColumn> ();
		protected TableRow header;
		protected TableRow footer;
		protected bool autoColumns;
		private string sourceTable;
		private bool hasHeader = true;

		public virtual string SourceTable { get => sourceTable; set => sourceTable = value; }

		/// <summary>Whether the columns are those of the source's items, made when the rows are.</summary>
		public virtual bool AutoColumns { get => autoColumns; set => autoColumns = value; }

		/// <summary>The table's columns, in the order their cells stand in each row.</summary>
		public BindList<TableColumn> Columns => columns;

		/// <summary>The rows, the header and footer rows among them.</summary>
		public BindList<FormObject> Rows => Children;

		protected BindList<FormObject> rows => Children;

		protected ObjectStyle style => Style;

		protected BindableFieldsContainer bindableFields => BindableFields;

		/// <summary>The row of the columns' header templates; null while the table has none.</summary>
		public TableRow Header { get => header; set => header = value; }

		/// <summary>The row of the columns' footer templates, under the items; null while the table has none.</summary>
		public TableRow Footer { get => footer; set => footer = value; }

		/// <summary>Whether the bound table shows its header row; turned off, the row is taken away.</summary>
		public bool HasHeader
		{
			get => hasHeader;
			set {
				hasHeader = value;
				if (!value && header != null)
					Children.Remove (header);
			}
		}

		/// <summary>Whether the bound table ends with its footer row.</summary>
		public bool SourceTableHasFooter { get; set; }

		/// <summary>The boolean field that decides whether the footer row is shown; empty when it always is.</summary>
		public string SourceTableHasFooterSource { get; set; }

		/// <summary>The styles that the header, item and footer rows take.</summary>
		public ObjectStyle HeaderStyle { get; } = new ObjectStyle ();

		public ObjectStyle ItemStyle { get; } = new ObjectStyle ();

		public ObjectStyle FooterStyle { get; } = new ObjectStyle ();

		public Table ()
		{
			columns.ListChanged += ColumnsListChanged;
		}

		public Table (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
			BindableFields = fields;
			CreateFormTemplate (element, fields);
			columns.ListChanged += ColumnsListChanged;
		}

		/// <summary>
		/// Reads the table's template: its source, its columns (Columns/Column with Header, Template and
		/// Footer) and, for a table with no source, its rows (Rows/Row/Cell); then makes the rows.
		/// </summary>
		public virtual void CreateFormTemplate (XElement element, BindableFieldsContainer fields)
		{
			sourceTable = (string) element.Attribute ("sourceTable");
			hasHeader = (bool?) element.Attribute ("hasHeader") ?? true;
			SourceTableHasFooter = (bool?) element.Attribute ("hasFooter") ?? false;
			SourceTableHasFooterSource = (string) element.Attribute ("footerSource");
			HeaderStyle.LoadFromString ((string) element.Attribute ("headerStyle"));
			ItemStyle.LoadFromString ((string) element.Attribute ("itemStyle"));
			FooterStyle.LoadFromString ((string) element.Attribute ("footerStyle"));
			XElement columnsElement = element.Element ("Columns");
			autoColumns = columnsElement == null && !string.IsNullOrEmpty (sourceTable);
			foreach (XElement columnElement in columnsElement?.Elements ("Column") ?? Enumerable.Empty<XElement> ()) {
				var column = new TableColumn { Parent = this };
				column.HeaderStyle.LoadFromString ((string) columnElement.Attribute ("headerStyle"));
				column.ItemStyle.LoadFromString ((string) columnElement.Attribute ("style"));
				column.FooterStyle.LoadFromString ((string) columnElement.Attribute ("footerStyle"));
				LoadTemplate (columnElement.Element ("Header"), column.HeaderTemplate, fields);
				LoadTemplate (columnElement.Element ("Template"), column.ItemTemplate, fields);
				LoadTemplate (columnElement.Element ("Footer"), column.FooterTemplate, fields);
				columns.Add (column);
			}
			foreach (XElement rowElement in element.Element ("Rows")?.Elements ("Row") ?? Enumerable.Empty<XElement> ()) {
				TableRow row = DocumentHelper.FormObjectCreator.CreateRow (Enumerable.Empty<TableColumn> (), fields);
				row.Style.LoadFromString ((string) rowElement.Attribute ("style"));
				foreach (XElement cell in rowElement.Elements ("Cell"))
					row.Add (new TableCell (cell, fields));
				Add (row);
			}
			if (!string.IsNullOrEmpty (sourceTable))
				RefreshStructure (fields);
		}

		private static void LoadTemplate (XElement element, BindList<FormObject> template, BindableFieldsContainer fields)
		{
			foreach (XElement child in element?.Elements () ?? Enumerable.Empty<XElement> ()) {
				FormObject formObject = DocumentHelper.FormObjectCreator.CreateObject (child, fields);
				if (formObject != null)
					template.Add (formObject);
			}
		}

		/// <summary>A column added takes the table as its parent; a bound table lays its rows out again.</summary>
		protected virtual void ColumnsListChanged (object sender, ListChangedEventArgs args)
		{
			if (args.ListChangedType == ListChangedType.ItemAdded)
				columns [args.NewIndex].Parent = this;
			if (!string.IsNullOrEmpty (SourceTable))
				RefreshStructure (BindableFields);
		}

		/// <summary>
		/// Makes the rows of a bound table again: the header, a row for each of the source's items,
		/// bound to that item's fields, and the footer. With AutoColumns and no columns yet, a column
		/// is made for each field of the items.
		/// </summary>
		protected virtual void RefreshStructure (BindableFieldsContainer fields)
		{
			List<BindableFieldsContainer> dataRows = ((fields? [SourceTable] as IEnumerable)?.Cast<object> () ?? Enumerable.Empty<object> ())
				.Select (row => new BindableFieldsContainer (CustomFormProvider.GetFormFields (row))).ToList ();
			if (autoColumns && columns.Count == 0) {
				columns.RaiseListChangedEvents = false;
				foreach (string field in dataRows.SelectMany (row => row.Keys).Distinct ())
					columns.Add (new TableColumn (field, field) { Parent = this });
				columns.RaiseListChangedEvents = true;
			}
			Children.Clear ();
			header = footer = null;
			if (columns.Count == 0)
				return;

			if (hasHeader)
				CreateHeader (fields);
			foreach (BindableFieldsContainer row in dataRows)
				Add (NewRow (TableRowType.Item, row));
			if (SourceTableHasFooter)
				CreateFooter (fields);
			QueueAllocate ();
		}

		/// <summary>Makes the header row from the columns' header templates, in the first place.</summary>
		protected virtual void CreateHeader (BindableFieldsContainer fields)
		{
			if (header != null)
				Children.Remove (header);
			header = NewRow (TableRowType.Header, fields);
			Children.Insert (0, header);
		}

		/// <summary>Makes the footer row from the columns' footer templates, in the last place.</summary>
		protected virtual void CreateFooter (BindableFieldsContainer fields)
		{
			if (footer != null)
				Children.Remove (footer);
			footer = NewRow (TableRowType.Footer, fields);
			Add (footer);
		}

		public void RefreshHeader ()
		{
			CreateHeader (BindableFields);
		}

		public void RefreshFooter ()
		{
			CreateFooter (BindableFields);
		}

		/// <summary>Gives the header, item and footer rows the table's styles for them again.</summary>
		public void RefreshRowStyles ()
		{
			foreach (TableRow row in Children.OfType<TableRow> ())
				row.Style.LoadFromString (StyleOf (row == header ? TableRowType.Header : row == footer ? TableRowType.Footer : TableRowType.Item).ToString ());
			QueueAllocate ();
		}

		private ObjectStyle StyleOf (TableRowType rowType)
		{
			return rowType == TableRowType.Header ? HeaderStyle : rowType == TableRowType.Footer ? FooterStyle : ItemStyle;
		}

		private TableRow NewRow (TableRowType rowType, BindableFieldsContainer fields)
		{
			TableRow row = DocumentHelper.FormObjectCreator.CreateRow (Enumerable.Empty<TableColumn> (), fields);
			foreach (TableColumn column in columns)
				row.CreateCell (column, fields, rowType, null, 0);
			row.Style.LoadFromString (StyleOf (rowType).ToString ());
			return row;
		}

		/// <summary>Copies the table's settings, columns and rows into <paramref name="table"/>, an empty table, and returns it.</summary>
		protected Table CopyDataTo (Table table)
		{
			CloneInto (table);
			table.BindableFields = BindableFields;
			table.sourceTable = sourceTable;
			table.autoColumns = autoColumns;
			table.hasHeader = hasHeader;
			table.SourceTableHasFooter = SourceTableHasFooter;
			table.SourceTableHasFooterSource = SourceTableHasFooterSource;
			table.HeaderStyle.LoadFromString (HeaderStyle.ToString ());
			table.ItemStyle.LoadFromString (ItemStyle.ToString ());
			table.FooterStyle.LoadFromString (FooterStyle.ToString ());
			table.columns.RaiseListChangedEvents = false;
			foreach (TableColumn column in columns)
				table.columns.Add ((TableColumn) column.Clone ());
			foreach (TableColumn column in table.columns)
				column.Parent = table;
			table.columns.RaiseListChangedEvents = true;
			if (header != null)
				table.header = (TableRow) table.Children [header.ParentPosition];
			if (footer != null)
				table.footer = (TableRow) table.Children [footer.ParentPosition];
			return table;
		}

		public override object Clone ()
		{
			return CopyDataTo (new Table ());
		}

		/// <summary>
		/// The table's template: its source and styles, its designed columns with their templates and,
		/// for a table with no source, its rows; a bound table's rows come from the source's values,
		/// so they are not written.
		/// </summary>
		public override XElement GetXmlElement ()
		{
			XElement element = new XElement ("Table", new XAttribute ("sourceTable", SourceTable ?? string.Empty));
			string tableStyle = Style.ToString ();
			if (tableStyle.Length > 0)
				element.SetAttributeValue ("style", tableStyle);
			if (!hasHeader)
				element.SetAttributeValue ("hasHeader", "false");
			if (SourceTableHasFooter)
				element.SetAttributeValue ("hasFooter", "true");
			element.SetAttributeValue ("footerSource", string.IsNullOrEmpty (SourceTableHasFooterSource) ? null : SourceTableHasFooterSource);
			foreach (var (name, rowStyle) in new [] { ("headerStyle", HeaderStyle), ("itemStyle", ItemStyle), ("footerStyle", FooterStyle) })
				element.SetAttributeValue (name, rowStyle.ToString ().Length > 0 ? rowStyle.ToString () : null);
			if (!autoColumns)
				element.Add (new XElement ("Columns", columns.Select (column => column.GetXmlElement ())));
			if (string.IsNullOrEmpty (SourceTable))
				element.Add (new XElement ("Rows", Children.OfType<TableRow> ().Select (row => new XElement ("Row",
					row.Style.ToString ().Length > 0 ? new XAttribute ("style", row.Style.ToString ()) : null,
					row.Children.OfType<TableCell> ().Select (cell => { XElement cellElement = cell.GetXmlElement (); cellElement.Name = "Cell"; return cellElement; })))));
			return element;
		}
	}
}
