/*
 * Supplies the print-form template for the booked-guests summary report, which the add-in system
 * finds through the form-template extension path; GetFormRoot picks the XML layout by localization
 * code and returns its root element.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;
using Warehouse.Data;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class BookedGuestsSummaryFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.BookedGuestsSummaryReport();
	}

	public override XElement GetFormRoot()
	{
	    // Only "ka" and "el" get the layout embedded beside the summary report; every other code
	    // uses the same GuestsRegistration layout as the details provider, loaded from the
	    // DocumentBase assembly.
	    return (BusinessDomain.WorkflowManager.LocalizationCode.IsIn("ka", "el")
		    ? BusinessHelper.LoadXML(typeof(Warehouse.AdvancedOperations.Business.Documents.BookedGuestsSummaryReport).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.Reservation.DocumentPrintForm.Reservation.GuestsRegistration.xml").Root
		    : BusinessHelper.LoadXML(typeof(Warehouse.Business.Documenting.DocumentBase).Assembly, "Warehouse.Business.Documents.DocumentPrintForm.Reservation.GuestsRegistration.xml").Root);
	}
}
