/*
 * Adds a "Warehouse Plus" startup page with a booking icon to the work book. Opening the page
 * creates an OfferOperationPage.
 */
using System.IO;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

[Extension(Path = "/Warehouse/Presentation/WorkBook")]
internal sealed class AdvancedOperationsWorkBookStartupPage : StartupPage
{

	public AdvancedOperationsWorkBookStartupPage()
		: base(Translator.GetString("Warehouse Plus"), "iconStartupBooking")
	{ }

	protected override System.Type InstanceType => typeof(OfferOperationPage);

}
