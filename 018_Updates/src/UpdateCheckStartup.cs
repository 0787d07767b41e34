/*
 * Startup extension that may first ask the user for an update preference and then installs any
 * pending update, aborting startup when one is applied. After that it checks for a newer update in
 * the background, according to the configured behavior, and installs it under the installer's
 * shared lock.
 */
using System;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.SetupAssistant;
using Warehouse.Updates;

[Extension("/Warehouse/Presentation/StartUp")]
internal sealed class UpdateCheckStartup : IStartupLauncher
{
    public UpdateCheckStartup() { }

    public void Launch(Action<string> progressReporter)
    {
        PerformFirstStartupChecks();
        // Throwing ApplicationAbortException stops the rest of startup once the pending update has
        // been installed.
        if (UpdateInstaller.InstallPendingUpdate(true))
            throw new ApplicationAbortException();

        DataHelper.FireAndForget(() =>
        {
            try
            {
                UpdateConfigAddin addin = UpdateConfigAddin.Addin;
                bool forceDownload =
                  addin.CheckForUpdates == UpdateBehavior.OnStartup;

                // Only OnStartup and DownloadOnStartup continue; OnStartup additionally sets both
                // force arguments of InstallUpdate.
                if (!forceDownload
                  && addin.CheckForUpdates
                   != UpdateBehavior.DownloadOnStartup)
                    return;

                // Serializes the fetch and install with other users of the installer's sync root.
                lock (UpdateInstaller.GetSyncRoot())
                {
                    string changeLog;
                    Update latest =
                      UpdateInstaller.FetchUpdate(
                        out changeLog,
                        null,
                        (int)addin.MinReleaseStability);

                    if (latest == null)
                        return;

                    if (UpdateInstaller.InstallUpdate(
                      false, forceDownload, forceDownload, latest))
                        UpdateInstaller.InstallPendingUpdate(false);
                }
            }
            catch (Exception exc)
            {
                // Failures in the background check are logged as warnings and never reach startup.
                ErrorHandling.LogException(
                  exc, null, ErrorSeverity.Warning);
            }
        });
    }

    /// <summary>
    /// The dialog is shown only after setup has finished and while no update preference has been
    /// chosen; it is disposed even if Run throws.
    /// </summary>
    private static void PerformFirstStartupChecks()
    {
        if (!BusinessDomain.AppConfiguration.AppSetupFinished)
            return;
        if (UpdateConfigAddin.Addin.CheckForUpdates
          != UpdateBehavior.NotSet)
            return;

        Assistant dlg = new Assistant(new UpdateCheckStep());
        try { dlg.Run(); }
        finally { dlg.Dispose(); }
    }
}
