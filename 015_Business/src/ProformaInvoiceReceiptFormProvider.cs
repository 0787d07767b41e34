/*
 * Registers the proforma invoice receipt print form as a form-template extension, supplying an
 * empty receipt as sample data and one XML layout from the additional-documents group.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class ProformaInvoiceReceiptFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.ProformaInvoiceReceipt();
	}

	public override XElement GetFormRoot()
	{
		// The resource name must exactly match the embedded file in the assembly that contains
		// this provider.
		return BusinessHelper.LoadXML(typeof(ProformaInvoiceReceiptFormProvider).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.AdditionalDocuments.ProformaInvoiceReceipt.xml").Root;
	}
}
