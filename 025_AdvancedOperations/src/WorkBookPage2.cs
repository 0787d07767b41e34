/*
 * Registers a "Bookings" workbook startup page whose instances are of type BookingPage.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/WorkBook")]
sealed class WorkBookPage2 : StartupPage
{
	public WorkBookPage2()
		: base(Translator.GetString("Bookings"), "bookings") { }

	protected override Type InstanceType
	{
		get { return typeof(BookingPage); }
	}
}
