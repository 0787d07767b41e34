/*
 * Registers the price change protocol form template: a new protocol is the sample document, and
 * the layout is the root element of an XML resource.
 */
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Data;


using Newtonsoft.Json;

using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Documents = Warehouse.AdvancedOperations.Business.Documents;

[Mono.Addins.Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class PriceChangeProtocolFormProvider : CustomFormProvider
{
  protected override DocumentBase CreateSampleDocument()
  {
    return (DocumentBase) new Documents.PriceChangeProtocol();
  }

  public override System.Xml.Linq.XElement GetFormRoot()
  {
    // The resource is read from the assembly that holds the waste protocol provider type.
    return BusinessHelper.LoadXML(typeof (WasteProtocolFormProvider).Assembly, ResourceStrings.GetString(-936510348)).Root;
  }
}
