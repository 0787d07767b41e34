/*
 * Registers a form template extension whose sample document is an InternationalCreditNoteDocument
 * and whose layout root is read from the Bill template XML resource in this assembly through
 * BusinessHelper.LoadXML.
 */
using System.Xml.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using Mono.Addins;
using Warehouse.Business.Entities;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class DocumentFormProvider : CustomFormProvider
{
	public DocumentFormProvider()
	{
	}

	protected override DocumentBase CreateSampleDocument()
	{
		return new InternationalCreditNoteDocument();
	}

	public override XElement GetFormRoot()
    {
        return BusinessHelper.LoadXML(typeof(DocumentFormProvider).Assembly,
            "Documenting.Forms.Templates.Bill.xml").Root;
    }
}
