/*
 * Handles the "update" sync command and reports back only through the parameters dictionary, since
 * the method itself returns null. It first resets the "error", IsError and "version-new" entries.
 * Under the installer's lock it refuses to start while an update is in progress. Otherwise it
 * fetches an update at the configured stability, or falls back to an already pending one, and
 * hands the install to a background thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Sync.Common;

/// <summary>
/// Sync command to check for update
/// </summary>
[Extension("/Warehouse/Sync/Common")]
internal sealed class UpdatesSyncCommandHandler : ISyncCommandHandler, ISyncCommandAddin
{
	public string CommandName
	{
		get { return "update"; }
	}

	public string Execute(Dictionary<string, object> parameters, Action<double> progressDelegate)
	{
		try
		{
			//Default values
			parameters["error"] = null;
			parameters[Command.IsError] = false;
			// Until an update is found, "version-new" reports the running version.
			parameters["version-new"] = Common.Version.ToString();

			// Holding the lock makes the in-progress check and the later SetUpdateInProgress(true)
			// a single step, so two concurrent calls cannot both start an install thread.
			lock (UpdateInstaller.GetSyncRoot())
			{
				if (UpdateInstaller.IsUpdateInProgress())
				{
					parameters["error"] = "Operation in progress";
					return null;
				}

				Version newVersion;
				DateTime? newVersionReleaseDate;
				// The pending update is read before fetching, but it is used only when the fetch
				// returns null.
				bool isNewVersionAvailable = UpdateInstaller.TryGetPendingUpdate(out newVersion, out newVersionReleaseDate);
				string error;
				// The update is looked for at the stability the settings ask for.
				var checkUpdatesResult = UpdateInstaller.FetchUpdate(out error, null, (int)UpdateConfigAddin.Addin.MinReleaseStability);
				if (checkUpdatesResult != null)
				{
					parameters["version-new"] = checkUpdatesResult.Version;
					parameters[Command.IsError] = true;
					// The flag is set before the thread starts and cleared in its finally block,
					// so it stays true through the download and install, even if they throw.
					UpdateInstaller.SetUpdateInProgress(true);

					new Thread(() =>
					{
						try
						{
							var updateFileDownloaded = UpdateInstaller.InstallUpdate(false, false, false, checkUpdatesResult);
			
							if (!updateFileDownloaded)
								return;

							Thread.Sleep(5000);
							UpdateInstaller.InstallPendingUpdate(false);
						}
						finally
						{
							UpdateInstaller.SetUpdateInProgress(false);
						}
					}).Start();
				}
				else if (isNewVersionAvailable)
				{
					parameters["version-new"] = newVersion.ToString();
					parameters[Command.IsError] = true;
					UpdateInstaller.SetUpdateInProgress(true);

					new Thread(() =>
					{
						try
						{
							// A declined prompt ends the thread without installing, and the flag
							// is still cleared.
							if (!UpdateInstaller.ShowRestartPrompt())
								return;

							Thread.Sleep(5000);
							UpdateInstaller.InstallPendingUpdate(false);
						}
						finally
						{
							UpdateInstaller.SetUpdateInProgress(false);
						}
					}).Start();
				}
				else
				{
					// With nothing to install, the fetch's error message, possibly null, is passed
					// back.
					parameters["error"] = error;
				}
			}
		}
		catch (Exception ex)
		{
			// Exceptions are logged, not rethrown, so the caller still gets null and whatever
			// parameters were set before the failure.
			ErrorHandling.LogException(ex, null, ErrorSeverity.Error);
		}

		return null;
	}
}
