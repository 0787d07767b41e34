/*
 * Registers the offer receipt print form with the add-in system; CreateSampleDocument yields an
 * empty OfferReceipt and GetFormRoot returns the root of its Orders layout.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class OfferReceiptFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.OfferReceipt();
	}

	public override XElement GetFormRoot()
	{
		// Resolved in the provider's own assembly, so the XML must be embedded with this class.
		return BusinessHelper.LoadXML(typeof(OfferReceiptFormProvider).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.Orders.OfferReceipt.xml").Root;
	}
}
