using System.Linq;
using System.Xml.Linq;
using Warehouse.Data.DataBinding;

namespace Warehouse.Component.Documenting
{
	/// <summary>
	/// A column of a table: the templates its header, item and footer cells are made from, with the
	/// styles those cells take.
	/// </summary>
	public class TableColumn : FormObject
	{
		public string HeaderText { get; set; }

		public string SourceField { get; set; }

		public BindList<FormObject> HeaderTemplate { get; } = new BindList<FormObject> ();

		public BindList<FormObject> ItemTemplate { get; } = new BindList<FormObject> ();

		public BindList<FormObject> FooterTemplate { get; } = new BindList<FormObject> ();

		public ObjectStyle HeaderStyle { get; } = new ObjectStyle ();

		public ObjectStyle ItemStyle { get; } = new ObjectStyle ();

		public ObjectStyle FooterStyle { get; } = new ObjectStyle ();

		public ObjectFont HeaderFont { get; } = new ObjectFont ();

		public ObjectFont ItemFont { get; } = new ObjectFont ();

		public ObjectFont FooterFont { get; } = new ObjectFont ();

		public TableColumn ()
		{
		}

		/// <summary>A column showing a field of the items under a header text.</summary>
		public TableColumn (string headerText, string sourceField)
		{
			HeaderText = headerText;
			SourceField = sourceField;
			TextBox headerBox = DocumentHelper.FormObjectCreator.CreateTextBox ();
			headerBox.Text = headerText;
			HeaderTemplate.Add (headerBox);
			TextBox itemBox = DocumentHelper.FormObjectCreator.CreateTextBox ();
			itemBox.Text = string.Empty;
			itemBox.SourceField = sourceField;
			ItemTemplate.Add (itemBox);
		}

		public override object Clone ()
		{
			var clone = new TableColumn { HeaderText = HeaderText, SourceField = SourceField, Style = Style.Clone () };
			foreach (var (from, to) in new [] { (HeaderTemplate, clone.HeaderTemplate), (ItemTemplate, clone.ItemTemplate), (FooterTemplate, clone.FooterTemplate) })
				to.AddRange (from.Select (formObject => (FormObject) formObject.Clone ()));
			foreach (var (from, to) in new [] { (HeaderStyle, clone.HeaderStyle), (ItemStyle, clone.ItemStyle), (FooterStyle, clone.FooterStyle) })
				to.LoadFromString (from.ToString ());
			foreach (var (from, to) in new [] { (HeaderFont, clone.HeaderFont), (ItemFont, clone.ItemFont), (FooterFont, clone.FooterFont) })
				to.LoadFromString (from.ToString ());
			return clone;
		}

		/// <summary>The column's template element: its cells' styles and its header, item and footer templates.</summary>
		public XElement GetXmlElement ()
		{
			var element = new XElement ("Column");
			foreach (var (name, style) in new [] { ("headerStyle", HeaderStyle), ("style", ItemStyle), ("footerStyle", FooterStyle) })
				element.SetAttributeValue (name, style.ToString ().Length > 0 ? style.ToString () : null);
			foreach (var (name, template) in new [] { ("Header", HeaderTemplate), ("Template", ItemTemplate), ("Footer", FooterTemplate) })
				if (template.Count > 0)
					element.Add (new XElement (name, template.OfType<FormDrawableObject> ().Select (formObject => formObject.GetXmlElement ())));
			return element;
		}
	}
}
