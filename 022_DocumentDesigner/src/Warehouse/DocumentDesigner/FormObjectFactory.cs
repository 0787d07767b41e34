using System.Xml.Linq;
using Warehouse.Component.Documenting;

namespace Warehouse.DocumentDesigner
{
	/// <summary>
	/// The form object creator a DesignScope puts in place while a form is designed: it makes the
	/// designer's own items, each with its editor (IDocumentPage.View), for the kinds that have one,
	/// and the form creator's objects for the others.
	/// </summary>
	public class FormObjectFactory : FormObjectCreator
	{
		public override FormObject CreateObject (XElement element, BindableFieldsContainer fields)
		{
			switch (element.Name.LocalName) {
			case "Section":
				return new PageSection (element, fields);
			case "HBox":
				return new DesignScopeHBox (element, fields);
			case "TextBox":
				return new PlaceholderTextBox (element, fields);
			case "HLine":
				return new HorizontalLineItem (element);
			case "VLine":
				return new LineItem (element);
			case "Image":
				return new PictureElement (element, fields);
			case "QRCode":
				return new QRCodeItem (element, fields);
			case "Barcode":
				return new BarcodeItem (element, fields);
			case "BoxItem":
				return new BoxDesignItem (element, fields);
			case "Table":
				return new DesignTable (element, fields);
			default:
				return base.CreateObject (element, fields);
			}
		}

		public override TableRow CreateRow (System.Collections.Generic.IEnumerable<TableColumn> columns, BindableFieldsContainer fields)
		{
			return new DataTableRow (columns, fields);
		}

		public override TextBox CreateTextBox ()
		{
			return new PlaceholderTextBox ();
		}
	}
}
