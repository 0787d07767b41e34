/*
 * Presents a horizontal line as a designer page item: its name comes from the translator, its view
 * is a new LineEditor, and it clones inside a DesignScope.
 */
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;

sealed class HorizontalLineItem : HLine, IDocumentPage
{
	public HorizontalLineItem()
	{
	}

	public HorizontalLineItem(XElement xml)
		: base(xml)
	{
	}

	public string Name
	{
		get { return Translator.GetString ("Document.HorizontalLine"); }
	}

	public IPageView View()
	{
		return new LineEditor();
	}

	public override object Clone()
	{
		using (new DesignScope ()) {
			return base.Clone ();
		}
	}
}
