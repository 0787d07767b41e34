/*
 * Startup extension that ties print-server polling to the business domain's lifecycle. Polling
 * stops on a database change and on deinitialization; on workstation initialization it starts or
 * stops according to the add-in setting.
 */
using Mono.Addins;
using Warehouse.Presentation;
using System;
using Warehouse.Business;
using Warehouse.Hardware.Obrarix.PrintServer;

[Extension( "/Warehouse/Presentation/StartUp" )]
internal sealed class PrintServerStartupLauncher : IStartupLauncher {
    public PrintServerStartupLauncher ( )
    {
    }
    public void Launch ( Action<string> reportStartUpStatus )
    {
        // Each Launch call subscribes a new set of handlers, so calling it twice runs each action
        // twice per event.
        BusinessDomain.ChangingDatabase += delegate(object sender, EventArgs e) {
            PrintServerController.StopPolling();
        };
        BusinessDomain.WorkstationInitialized += delegate(object sender, EventArgs e) {
            // Starting passes true to StartPolling; when the setting is off, polling is stopped
            // instead.
            if (PrintServerConfiguration.Addin.PrintServerEnabled) {
                PrintServerController.StartPolling( true );
                return;
            }
            PrintServerController.StopPolling();
        };
        BusinessDomain.Deinitialized += delegate(object sender, EventArgs e) {
            PrintServerController.StopPolling();
        };
    }
}
