/*
 * Registers the purchase order receipt print form with the add-in system; CreateSampleDocument
 * returns a blank PurchaseOrderReceipt and GetFormRoot returns the root of its Orders layout.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class PurchaseOrderReceiptFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.PurchaseOrderReceipt();
	}

	public override XElement GetFormRoot()
	{
		// Looked up in this provider's assembly; the same layout is used under every localization
		// code.
		return BusinessHelper.LoadXML(typeof(PurchaseOrderReceiptFormProvider).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.Orders.PurchaseOrderReceipt.xml").Root;
	}
}
