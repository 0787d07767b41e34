using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Warehouse.Business.Documents;
using System;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// The rows of the collection that the field named by SourceTable holds, one under another,
	/// under a header: a column for each form field that the rows' mapped members feed, all of
	/// one width.
	/// </summary>
	public partial class Table : VBox
	{
		public string SourceTable { get; set; }

		/// <summary>The row of the columns' names; null while the table has no rows.</summary>
		public TableRow Header => Children.FirstOrDefault () as TableRow;

		/// <summary>The row under the items; this table writes none.</summary>
		public TableRow Footer => null;

		/// <summary>The style that the footer row's cells take.</summary>
		public ObjectStyle FooterStyle { get; } = new ObjectStyle ();

		public Table ()
		{
		}

		public Table (XElement element, BindableFieldsContainer fields) : base (element, fields)
		{
			SourceTable = (string) element.Attribute ("sourceTable");
			List<BindableFieldsContainer> rows = ((fields? [SourceTable] as IEnumerable)?.Cast<object> () ?? Enumerable.Empty<object> ())
				.Select (row => new BindableFieldsContainer (CustomFormProvider.GetFormFields (row))).ToList ();
			List<string> columns = rows.SelectMany (row => row.Keys).Distinct ().ToList ();
			if (columns.Count == 0)
				return;

			string cellStyle = "width:" + (100.0 / columns.Count).ToString (CultureInfo.InvariantCulture) + "%";
			Add (CreateRow (columns.Select (column => new XElement ("TextBox", new XAttribute ("text", column), new XAttribute ("style", cellStyle))), null));
			foreach (BindableFieldsContainer row in rows)
				Add (CreateRow (columns.Select (column => new XElement ("TextBox", new XAttribute ("sourceField", column), new XAttribute ("style", cellStyle))), row));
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
