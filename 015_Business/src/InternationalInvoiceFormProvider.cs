/*
 * Registers the international invoice print form as an add-in extension, pairing a blank
 * InternationalInvoice sample with its single XML layout.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class InternationalInvoiceFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new InternationalInvoice();
	}

	public override XElement GetFormRoot()
	{
		// The layout is embedded in this provider's assembly under a Warehouse.Business.Documents
		// resource path.
		return BusinessHelper.LoadXML(typeof(InternationalInvoiceFormProvider).Assembly, "Warehouse.Business.Documents.DocumentPrintForm.Invoity.InternationalInvoice.xml").Root;
	}
}
