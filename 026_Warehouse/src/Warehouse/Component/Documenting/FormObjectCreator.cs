using System.Xml.Linq;
using Warehouse.Business.Documents;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// Makes a form's objects from its template, one for each element the template holds
	/// (DocumentHelper.FormObjectCreator; the designer puts its own in place while it edits).
	/// </summary>
	public class FormObjectCreator
	{
		public virtual Form CreateForm (XElement root, BindableFieldsContainer fields)
		{
			return new Form (root, fields);
		}

		/// <summary>The form of a template, its objects showing the document's mapped members.</summary>
		public Form CreateForm (XElement root, object document)
		{
			return CreateForm (root, new BindableFieldsContainer (document));
		}

		/// <summary>The object for a template element; null for kinds this creator doesn't make.</summary>
		public virtual FormObject CreateObject (XElement element, BindableFieldsContainer fields)
		{
			switch (element.Name.LocalName) {
			case "Section":
				return new Section (element, fields);
			case "VBox":
				return new VBox (element, fields);
			case "HBox":
				return new HBox (element, fields);
			case "TextBox":
				return new TextBox (element, fields);
			case "Table":
				return new Table (element, fields);
			case "TableCell":
				return new TableCell (element, fields);
			case "HLine":
				return new HLine (element);
			case "VLine":
				return new VLine (element);
			case "Image":
				return new Picture (element, fields);
			case "QRCode":
				return new QRCode (element, fields);
			case "Barcode":
				return new Barcode (element, fields);
			case "BoxItem":
				return new BoxItem (element, fields);
			default:
				return null;
			}
		}

		/// <summary>An item row of a table, with a cell for each of the columns.</summary>
		public virtual TableRow CreateRow (System.Collections.Generic.IEnumerable<TableColumn> columns, BindableFieldsContainer fields)
		{
			return new TableRow (columns, fields);
		}

		public virtual TextBox CreateTextBox ()
		{
			return new TextBox ();
		}
	}
}
