/*
 * Registers a print-form template for the booked-guests details report. The add-in system finds
 * the class through its extension path, CreateSampleDocument supplies an empty report, and
 * GetFormRoot returns the root element of an XML layout chosen by the current localization code.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;
using Warehouse.Data;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class BookedGuestsDetailsFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.BookedGuestsDetailsReport();
	}

	public override XElement GetFormRoot()
	{
		// For codes "ka" and "el" the card layout is read from the report's own assembly; every
		// other code falls back to the shared GuestsRegistration layout in the DocumentBase
		// assembly.
		return (BusinessDomain.WorkflowManager.LocalizationCode.IsIn("ka","el")
			? BusinessHelper.LoadXML(typeof(Warehouse.AdvancedOperations.Business.Documents.BookedGuestsDetailsReport).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.Reservation.GuestRegistrationCard.Guests.xml").Root
			: BusinessHelper.LoadXML(typeof(Warehouse.Business.Documenting.DocumentBase).Assembly, "Warehouse.Business.Documents.DocumentPrintForm.Reservation.GuestsRegistration.xml").Root);
	}
}
