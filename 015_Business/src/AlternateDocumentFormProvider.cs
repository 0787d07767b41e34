/*
 * Registers a form template extension whose sample document is an InternationalDebitNote and whose
 * layout root is read from the Prepay template XML resource in this assembly through
 * BusinessHelper.LoadXML.
 */
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Warehouse.Business.Entities;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class AlternateDocumentFormProvider : CustomFormProvider
{
	public AlternateDocumentFormProvider()
	{ }

	protected override DocumentBase CreateSampleDocument()
	{
		return new InternationalDebitNote();
	}

	public override XElement GetFormRoot()
    {
        return BusinessHelper.LoadXML(typeof(AlternateDocumentFormProvider).Assembly,
            "Forms.Templates.Prepay.xml").Root;
    }
}
