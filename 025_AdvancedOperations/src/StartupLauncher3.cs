/*
 * Ties the client screen to application events at startup. Its display position is applied once
 * the workstation is initialized, and it is closed on a database change or on deinitialization. It
 * is also checked against the main form's window and against each dialog as that dialog is shown.
 */
using System;

using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

using Mono.Addins;

[Extension( "/Warehouse/Presentation/StartUp" )]
internal sealed class StartupLauncher3 : IStartupLauncher
{
	public void Launch( Action<string> addStatus )
	{
		BusinessDomain.WorkstationInitialized += ( _, __ ) => ClientScreenManager.ApplyDisplayPosition();
		BusinessDomain.ChangingDatabase += ( _, __ ) => ClientScreenManager.CloseScreen();
		BusinessDomain.Deinitialized += ( _, __ ) => ClientScreenManager.CloseScreen();

		PresentationDomain.MainFormShown += ( _, __ ) => ClientScreenManager.CloseIfWindowOnMonitor( PresentationDomain.MainForm.Window );
		// The "as" cast with "?." passes null when the sender is not a DialogBase.
		DialogBase.DialogShown += ( sender, __ ) => ClientScreenManager.CloseIfWindowOnMonitor( ( sender as DialogBase )?.DialogControl );
	}
}
