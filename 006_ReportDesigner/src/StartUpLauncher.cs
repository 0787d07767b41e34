/*
 * At startup, subscribes to database connection so that each later connect rebuilds the reports
 * menu structure and then refreshes the main form's restrictions through ComponentHelper.Invoke.
 */
using Mono.Addins;

using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Presentation;
using Warehouse.ReportDesigner;

[Extension ("/Warehouse/Presentation/StartUp")]
internal sealed class StartUpLauncher : IStartupLauncher
{
	public void Launch (System.Action<string> updateCallback)
	{
		BusinessDomain.DatabaseConnected += (object sender, DatabaseConnectedArgs e) => {
			MenuIntegration.ReinitializeReportsStructure ();
			ComponentHelper.Invoke (() => PresentationDomain.RefreshMainFormRestrictions (true), false, false);
		};
	}
}
