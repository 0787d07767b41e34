/*
 * Registers the return document form template, combining a new return document as the sample with
 * the root element of an XML layout from this assembly.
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
internal sealed class ReturnDocumentFormProvider : CustomFormProvider
{
  protected override DocumentBase CreateSampleDocument()
  {
    // The sample is created unfilled, and this class sets none of its fields.
    return (DocumentBase) new Documents.ReturnDocument();
  }

  public override System.Xml.Linq.XElement GetFormRoot()
  {
    return BusinessHelper.LoadXML(typeof (ReturnDocumentFormProvider).Assembly, ResourceStrings.GetString(-936511212)).Root;
  }
}
