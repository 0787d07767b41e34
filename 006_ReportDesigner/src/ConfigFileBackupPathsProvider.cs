/*
 * Builds the dock layout XML path in the user's application data folder, and GetAll returns it as
 * the single backup path this extension registers.
 */
using System.Collections.Generic;
using System.IO;

using Mono.Addins;

using Warehouse.Data;

[Extension ("/Warehouse/Data/ConfigFileBackupPaths")]
internal sealed class ConfigFileBackupPathsProvider : IConfigFileBackupPathsProvider
{
	public static string GetDefaultBackupPath ()
	{
		return Path.Combine (StoragePaths.UserAppDataFolder, "CustomReportDockLayout.xml");
	}

	public IEnumerable<string> GetAll ()
	{
		return new string [] {
			GetDefaultBackupPath (),
		};
	}
}
