/*
 * Registers a credit cash order form template: a blank credit cash order serves as the sample, and
 * the layout comes from an embedded XML resource.
 */
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Data;
using Documents = Warehouse.AdvancedOperations.Business.Documents;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class CreditCashOrderFormProvider : CustomFormProvider
{
  protected override DocumentBase CreateSampleDocument()
  {
    return (DocumentBase) new Documents.CreditCashOrder();
  }

  public override System.Xml.Linq.XElement GetFormRoot()
  {
    // The resource is looked up in the assembly of the named provider type.
    return BusinessHelper.LoadXML(typeof (DebitCashOrderFormProvider).Assembly, ResourceStrings.GetString(-936511832)).Root;
  }
}
