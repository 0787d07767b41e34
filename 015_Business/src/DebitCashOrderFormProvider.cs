/*
 * Registers the debit cash order print form with the add-in system; GetFormRoot returns the same
 * layout under every localization code.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class DebitCashOrderFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.DebitCashOrder();
	}

	public override XElement GetFormRoot()
	{
		// The resource is looked up in the assembly that contains this provider class, so the XML
		// must be embedded there.
		return BusinessHelper.LoadXML(typeof(DebitCashOrderFormProvider).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.CashOrders.DebitCashOrder.xml").Root;
	}
}
