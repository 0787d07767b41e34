/*
 * Registers the purchase return print form as an add-in extension, pairing a blank
 * PurchaseReturnDocument sample with its product-movement XML layout.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class PurchaseReturnFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.PurchaseReturnDocument();
	}
	
	public override System.Xml.Linq.XElement GetFormRoot()
	{
		// Read from the provider's own assembly with no localization switch, and only the root
		// element is returned.
		return BusinessHelper.LoadXML(typeof(PurchaseReturnFormProvider).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.ProductMovement.PurchaseReturnDocument.xml").Root;
	}
}
