/*
 * Registers the CRM activity print form as a form-template extension, pairing a blank
 * CrmActivityDocument sample with the CrmActivity XML layout.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class CrmActivityFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.CrmActivityDocument();
	}

	public override XElement GetFormRoot()
	{
		// This provider searches its own assembly for the resource rather than the document
		// type's, so the XML must be embedded alongside this class.
		return BusinessHelper.LoadXML(typeof(CrmActivityFormProvider).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.Crm.CrmActivity.xml").Root;
	}
}
