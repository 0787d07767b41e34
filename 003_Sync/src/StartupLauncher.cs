/*
 * Ties the sync services to the application's database lifecycle at startup. Changing database and
 * deinitializing stop both sync managers and reset GDPR and shared-document state; deinitializing
 * also disposes the client thread pool. On connect, a replica database first restores its
 * connection, then sync starts, and a UI-thread check waits for the sync state. A mismatch or a
 * failed session or GDPR load hides the splash, shows an error and cancels the connection.
 * Initializing a workstation starts database sync and pauses the other sync.
 */
using Mono.Addins;
using System;
using System.Threading;
using Warehouse.Business;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using Warehouse.Sync.Common;

[Extension("/Warehouse/Presentation/StartUp")]
internal sealed class StartupLauncher : IStartupLauncher
{
	public void Launch(Action<string> setSplashText)
	{
		SyncSettingsHandler.Register();
		BusinessDomain.ChangingDatabase += delegate(object x, EventArgs y)
		{
			DatabaseSyncManager.StopSync();
			ClientSessionHelper.GetAdapterManager().ResetGdprState();
			SyncManager.StopSync();
			SharedDocumentExchange2.Reset();
		};
		BusinessDomain.DatabaseConnected += delegate(object x, DatabaseConnectedArgs y)
		{
			DatabaseConnectedArgs dbDelegate = y;
			// isRestoringConnection makes a DatabaseConnected raised while TryRestoreConnection
			// runs return at once, so there is no nested restore or second StartSync. finally
			// clears it even when the restore throws.
			if (StartupLauncher.isRestoringConnection)
			{
				return;
			}
			if (DatabaseSyncManager.IsReplicaDatabase(BusinessDomain.DataAccessProvider))
			{
				try
				{
					StartupLauncher.isRestoringConnection = true;
					DatabaseSyncManager.TryRestoreConnection();
				}
				finally
				{
					StartupLauncher.isRestoringConnection = false;
				}
			}
			SyncManager.StartSync();
			ComponentHelper.Invoke(delegate
			{
				SyncState state = SyncManager.WaitForState();
				switch (state)
				{
				case SyncState.None:
				case SyncState.Disabled:
				case SyncState.NotConfigured:
				case SyncState.Unavailable:
					// These states leave the connection as it is, with no further checks.
					return;
				case SyncState.Connecting:
					// While Connecting, it polls every 70 ms with the adapter marked busy, then
					// falls through to the checks below with the new state.
					while ((state = SyncManager.WaitForState()) == SyncState.Connecting)
					{
						ClientSessionHelper.GetAdapterManager().SetBusy(true);
						Thread.Sleep(70);
					}
					ClientSessionHelper.GetAdapterManager().SetBusy(false);
					break;
				}
				if (state == SyncState.DatabaseMismatch)
				{
					SplashScreen.HideSplash();
					// Each failure hides the splash so the dialog is visible, then cancels through
					// the captured connect arguments.
					MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678068390), null), ErrorSeverity.Error, null, MessageButtons.Ok);
					dbDelegate.Cancelled = true;
					return;
				}
				if (state == SyncState.VersionMismatch)
				{
					SplashScreen.HideSplash();
					MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678068287), null), ErrorSeverity.Error, null, MessageButtons.Ok);
					dbDelegate.Cancelled = true;
					return;
				}
				// Offline skips waiting for the session. Any other state must complete or the
				// connection is cancelled.
				if (state != SyncState.Offline && !ClientSessionHelper.WaitForCompletion(null, true))
				{
					SplashScreen.HideSplash();
					MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678091157), null), ErrorSeverity.Error, null, MessageButtons.Ok);
					dbDelegate.Cancelled = true;
					return;
				}
				if (!ClientSessionHelper.GetAdapterManager().LoadGdprSettings())
				{
					SplashScreen.HideSplash();
					MessageError.ShowDialog(Translator.GetString(StringResources.GetString(-1678091066), null), ErrorSeverity.Error, null, MessageButtons.Ok);
					dbDelegate.Cancelled = true;
					return;
				}
			}, true, true);
		};
		BusinessDomain.WorkstationInitialized += delegate(object x, EventArgs y)
		{
			DatabaseSyncManager.StartSync();
			SyncManager.PauseSync();
		};
		BusinessDomain.Deinitialized += delegate(object x, EventArgs y)
		{
			DatabaseSyncManager.StopSync();
			ClientSessionHelper.GetAdapterManager().ResetGdprState();
			SyncManager.StopSync();
			SharedDocumentExchange2.Reset();
			ClientSessionHelper.DisposeThreadPool();
		};
		// The license refresh is started without waiting for it.
		DataHelper.FireAndForget(delegate()
		{
			LicenseRefreshScheduler.Start();
		});
		NavisionSyncService.Subscribe();
		FinaSyncService.SubscribeEvents();
	}

	/// <summary>
	/// Static, so the guard is shared by every StartupLauncher instance.
	/// </summary>
	private static bool isRestoringConnection;
}
