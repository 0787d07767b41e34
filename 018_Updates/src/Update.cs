using System;
using System.IO;
using Warehouse.Business;
using Warehouse.Data;

/// <summary>
/// A build the update server offers: its version, release date and where it is downloaded from.
/// </summary>
internal sealed class Update
{
	public Version Version { get; set; }

	public DateTime Date { get; set; }

	public string DownloadUrl { get; set; }

	/// <summary>Whether the build is newer than the running program.</summary>
	public bool IsNewerVersion => Version != null && Version > BusinessDomain.ApplicationVersion;

	/// <summary>Where the downloaded build is kept: the updates folder, under the download's file name.</summary>
	public string GetLocalFileLocation ()
	{
		return Path.Combine (StoragePaths.UpdatesFolder, Path.GetFileName (new Uri (DownloadUrl).LocalPath));
	}
}
