using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;

/// <summary>
/// The designer's section: a part of the page, or the page header, footer or overlay, as its
/// editor (SectionTypeEditor) picks.
/// </summary>
sealed class PageSection : Section, IDocumentPage
{
	public PageSection ()
	{
	}

	public PageSection (XElement element, BindableFieldsContainer fields) : base (element, fields)
	{
	}

	public string Name => Translator.GetString ("Section");

	public IPageView View ()
	{
		return new SectionTypeEditor ();
	}
}
