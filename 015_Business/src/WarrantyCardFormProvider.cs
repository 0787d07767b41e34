/*
 * Registers the warranty card form template, pairing a new warranty card document as the sample
 * with the root element of an XML layout loaded from resources.
 */
using System.Data;
using System.Text;
using System.Xml.Linq;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Documenting;
using Documents = Warehouse.AdvancedOperations.Business.Documents;

[Mono.Addins.Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class WarrantyCardFormProvider : CustomFormProvider
{
  #region Protected methods
  protected override DocumentBase CreateSampleDocument()
  {
    return new Documents.WarrantyCardDocument();
  }

  public override XElement GetFormRoot()
  {
    // The resource name is fetched from the string table on each call, and only the root element
    // is returned.
    return BusinessHelper.LoadXML(typeof(WarrantyCardFormProvider).Assembly, ResourceStrings.GetString(-936510591)).Root;
  }
  #endregion Protected methods
}
