/*
 * Registers the error dialog handlers and ties the server lifecycle to the business domain.
 * Servers start when a workstation is initialized and stop when the database changes or the domain
 * is deinitialized.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Server;

[Extension ("/Warehouse/Presentation/StartUp")]
internal sealed class ServerStartupLauncher : IStartupLauncher
{
	/// <summary>
	/// Launches a start-up procedure.
	/// </summary>
	/// <param name="setStatus">Status function.</param>
	public void Launch (Action<string> setStatus)
	{
		ErrorDialogs.RegisterHandlers ();

		BusinessDomain.ChangingDatabase += (sender, e) => ServerDomain.Stop ();
		BusinessDomain.WorkstationInitialized += (sender, e) => ServerDomain.Start ();
		BusinessDomain.Deinitialized += (sender, e) => ServerDomain.Stop ();
	}
}
