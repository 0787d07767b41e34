/*
 * Registers the consignment return protocol print form with the add-in system, pairing an empty
 * ConsignmentReturnProtocol sample with one fixed XML layout that does not vary by localization.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class ConsignmentReturnProtocolFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.ConsignmentReturnProtocol();
	}

	public override System.Xml.Linq.XElement GetFormRoot()
	{
		// The layout name is resolved inside the assembly that defines ConsignmentReturnProtocol,
		// so the file must be embedded there.
		return BusinessHelper.LoadXML(typeof(Warehouse.AdvancedOperations.Business.Documents.ConsignmentReturnProtocol).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.AdditionalDocuments.Consignment_return_Protocol.xml").Root;
	}
}
