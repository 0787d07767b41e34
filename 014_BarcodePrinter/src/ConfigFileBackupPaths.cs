/*
 * Lists two backup locations under the user application data folder: the plugin's XML settings
 * file and an "exportconfig" entry.
 */
using System.Collections.Generic;
using Warehouse.Data;
using Mono.Addins;

/// <summary>
/// Wires the Barcode Printer config files into the backup system
/// </summary>
[Extension("/Warehouse/Data/ConfigFileBackupPaths")]
internal sealed class ConfigFileBackupPaths : IConfigFileBackupPathsProvider
{
	public IEnumerable<string> GetAll()
	{
		// A new list is built on each call, with the default path always first and the secondary
		// path second.
		return new List<string> { GetDefaultBackupPath (), GetSecondaryBackupPath () };
	}

	public static string GetDefaultBackupPath ()
	{
		return System.IO.Path.Combine (Warehouse.Data.StoragePaths.UserAppDataFolder, "plugin_wazzabarcodeprinter.xml");
	}
	
	public static string GetSecondaryBackupPath ()
	{
		return System.IO.Path.Combine (Warehouse.Data.StoragePaths.UserAppDataFolder, "exportconfig");
	}
}
