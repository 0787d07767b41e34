/*
 * A Picture component that also acts as a designer page: it shows a PictureEditor as its view and
 * clones itself inside a DesignScope.
 */
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;

sealed class PictureElement : Warehouse.Component.Documenting.Picture, IDocumentPage
{
    public PictureElement() { }

    /// <summary>
    /// Builds the element from its XML form, using the given container for bindable fields.
    /// </summary>
    public PictureElement(XElement e, BindableFieldsContainer container) : base(e, container) { }

    public string Name { get { return Translator.GetString(""); } }

    public IPageView View()
    {
        return new PictureEditor();
    }

    public override object Clone()
    {
        using (new DesignScope())
            return base.Clone();
    }
}
