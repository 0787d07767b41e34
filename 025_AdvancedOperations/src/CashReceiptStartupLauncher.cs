/*
 * Wires the add-in into application startup: it registers the module, then ties the cash-receipt
 * watcher's lifetime to business-domain events. The watcher is stopped when the database changes
 * or the domain deinitializes, and is started or stopped each time a workstation initializes.
 */
using System;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Presentation;

/// <summary>
/// Register event handlers for application startup.
/// </summary>
[Mono.Addins.Extension( "/Warehouse/Presentation/StartUp" )]
sealed class CashReceiptStartupLauncher : IStartupLauncher
{
	public void Launch( Action<string> splashReporter )
	{
		AddinModule.Register();

		BusinessDomain.ChangingDatabase += ( sender, args ) => {
			CashReceiptImporter.StopWatcher();
		};

		// Runs on every workstation initialization, so configuration changes take effect at the
		// next one, and starting also needs the matching hotel link type.
		BusinessDomain.WorkstationInitialized += ( sender, args ) => {
			// Watch for cash receipts only if printing them is enabled.
			if( HotelLinkConfiguration.Addin.PrintCashReceiptsEnabled && HotelLinkConfiguration.Addin.Type == Warehouse.AdvancedOperations.HotelLink.HotelLinkType.ProtelApi ) {
				CashReceiptImporter.StartWatcher( true );
			}
			else {
				CashReceiptImporter.StopWatcher();
			}
		};

		BusinessDomain.Deinitialized += ( sender, args ) => {
			CashReceiptImporter.StopWatcher();
		};
	}
}
