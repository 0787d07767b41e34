/*
 * A vertical line element exposed as a designer page with a fixed translated name and a LineEditor
 * view; cloning runs inside a DesignScope.
 */
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Component.Documenting;
using Warehouse.DocumentDesigner;

internal sealed class LineItem : VLine, IDocumentPage
{
    public LineItem() { }
    public LineItem(XElement e) : base(e) { }
    public string Name => Translator.GetString(StringDecoder.Decode(-653588231));
    public IPageView View() => new LineEditor();
    public override object Clone()
    {
        using (var scope = new DesignScope())
        {
            return base.Clone();
        }
    }
}
