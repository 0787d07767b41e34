/*
 * Registers the write-off receipt print form with the add-in system; CreateSampleDocument gives an
 * empty WriteOffReceipt and GetFormRoot returns the root of its product-movement layout.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class WriteOffReceiptFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.WriteOffReceipt();
	}

	public override XElement GetFormRoot()
	{
		// The resource is resolved in the assembly that defines WriteOffReceipt, which need not be
		// the provider's own assembly.
		return BusinessHelper.LoadXML(typeof(Warehouse.AdvancedOperations.Business.Documents.WriteOffReceipt).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.ProductMovement.WriteOffReceipt.xml").Root;
	}
}
