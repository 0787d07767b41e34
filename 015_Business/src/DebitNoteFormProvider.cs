/*
 * Registers a debit note form template, supplying a new debit note as the sample document and the
 * root element of its embedded XML layout.
 */
using Mono.Addins;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Documents = Warehouse.AdvancedOperations.Business.Documents;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class DebitNoteFormProvider : CustomFormProvider
{
  protected override DocumentBase CreateSampleDocument()
  {
    return (DocumentBase) new Documents.DebitNoteDocument();
  }

  public override System.Xml.Linq.XElement GetFormRoot()
  {
    // The resource name comes from the string table, and only the root element of the loaded XML
    // is returned.
    return BusinessHelper.LoadXML(typeof (DebitNoteFormProvider).Assembly, ResourceStrings.GetString(-936512610)).Root;
  }
}
