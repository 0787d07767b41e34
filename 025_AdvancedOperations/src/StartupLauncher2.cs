/*
 * Registers as a Mono.Addins startup extension that ties the access control monitor to database
 * lifecycle events. It starts the monitor after a workstation is initialized when the add-in's
 * access control manager is enabled, and stops it otherwise. It also stops the monitor when the
 * database is changing and on deinitialization.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Presentation;

[Extension("/Warehouse/Presentation/StartUp")]
sealed class StartupLauncher2: IStartupLauncher
{
	public StartupLauncher2()
	{
	}

	/// <summary>
	/// Only subscribes handlers, so each call adds one more set of them to the events.
	/// </summary>
	public void Launch(Action<String> progress)
	{
		BusinessDomain.ChangingDatabase += delegate { AccessControlMonitor.Stop(); };

		// The configuration is checked on each initialization, so turning the setting off stops a
		// monitor that is already running.
		BusinessDomain.WorkstationInitialized += delegate
		                                         {
			                                         if (AccessControlConfiguration.Addin.AccessControlManagerEnabled)
			                                         {
				                                         AccessControlMonitor.Start(true);
			                                         }
			                                         else
			                                         {
				                                         AccessControlMonitor.Stop();
			                                         }
		                                         };

		BusinessDomain.Deinitialized += delegate { AccessControlMonitor.Stop(); };
	}
}
