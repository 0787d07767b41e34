/*
 * Supplies a custom printed form whose layout is read from XML embedded in this assembly.
 * GetFormRoot builds the resource name from FormName and selects the matching element, while the
 * page is fixed at 350 by 1000 pixels with no margins and previews use a free-text document.
 */
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Geometry;

[Mono.Addins.Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class DocumentFormTemplate : CustomFormProvider
{
    public DocumentFormTemplate() : base()
    {
    }

    protected override DocumentBase CreateSampleDocument() => new FreeTextDocument();

    public override XElement GetFormRoot()
    {
        // The resource path is a fixed prefix plus FormName with its extension replaced, so
        // FormName must name an embedded file of this assembly.
        var custDocXML = BusinessHelper.LoadXML(Assembly.GetExecutingAssembly(), ResourceStrings.GetLocalizedString(1533600935) + Path.ChangeExtension(FormName, ResourceStrings.GetLocalizedString(1533600898)));
        // FormName is formatted into an XPath expression; when no element matches,
        // XPathSelectElement returns null and so does this method.
        return custDocXML.Root.XPathSelectElement(string.Format(ResourceStrings.GetLocalizedString(1533600916), FormName));
    }

    public override MarginsI PageMargins
    {
        get
        {
            return new MarginsI(0, 0, 0, 0, UnitType.Pixels);
        }
    }

    public override SizeI PageSize
    {
        get
        {
            return new SizeI(350, 1000);
        }
    }
}
