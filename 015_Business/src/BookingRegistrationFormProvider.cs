/*
 * Registers the guest registration card template for booking registration cards: the add-in loader
 * finds it by extension path, and GetFormRoot reads one fixed Lease layout.
 */
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Documenting;
using System.Xml.Linq;
using Mono.Addins;

[Extension("/Warehouse/Business/Documenting/FormTemplate")]
internal sealed class BookingRegistrationFormProvider : CustomFormProvider
{
	protected override DocumentBase CreateSampleDocument()
	{
		return new Warehouse.AdvancedOperations.Business.Documents.BookingRegistrationCards();
	}

	public override XElement GetFormRoot()
	{
		// The resource is resolved in the assembly that holds BookingRegistrationCards, so the XML
		// must stay embedded there under this exact name.
		return BusinessHelper.LoadXML(typeof(Warehouse.AdvancedOperations.Business.Documents.BookingRegistrationCards).Assembly, "Warehouse.AdvancedOperations.Business.Documents.DocumentPrintForm.Lease.GuestRegistrationCard.xml").Root;
	}
}
