/*
 * Registers the invoice form template, using a new Invoice as the sample document and the root of
 * an XML layout loaded from this assembly.
 */
using System.Data;
using System.Text;
using System.Xml.Linq;

using Newtonsoft.Json;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;

[Mono.Addins.Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class InvoiceFormProvider : CustomFormProvider
{
  protected override DocumentBase CreateSampleDocument()
  {
    // Invoice is resolved through the imported namespaces, since this file defines no Documents
    // alias.
    return (DocumentBase) new Invoice();
  }

  public override XElement GetFormRoot()
  {
    return BusinessHelper.LoadXML(typeof (InvoiceFormProvider).Assembly, ResourceStrings.GetString(-936512795)).Root;
  }
}
