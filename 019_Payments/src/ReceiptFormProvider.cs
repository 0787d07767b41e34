/*
 * Base for receipt forms: a derived type supplies FormName, the form XML comes from this
 * assembly's embedded resources, and pages are 350 by 1000 pixels with zero margins.
 */
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using System.Xml.XPath;
using Warehouse.Business.Geometry;

internal abstract class ReceiptFormProvider : CustomFormProvider
{
    protected ReceiptFormProvider()
    {
    }

    public override XElement GetFormRoot()
    {
        // A FormName of "Receipt" gives the resource name payments.documents.Forms.Receipt.xml.
        XDocument formDocument = BusinessHelper.LoadXML(Assembly.GetExecutingAssembly(),
            "payments.documents.Forms." + Path.ChangeExtension(FormName, "xml"));

        // Returns null when no Form element has a matching Name.
        return formDocument.Root.XPathSelectElement(string.Format("Form[@Name=\"{0}\"]", FormName));
    }
    
    public override MarginsI PageMargins { get { return new MarginsI(0, 0, 0, 0, UnitType.Pixel); } }

    public override SizeI PageSize { get { return new SizeI(350, 1000); } }
}
