/*
 * Supplies the two configuration file paths under the user's application data folder that are
 * included in backups. Mono.Addins discovers it through the ConfigFileBackupPaths extension point,
 * and GetAll returns the settings path first, then the data path.
 */
using System.IO;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;

[Extension("/Warehouse/Data/ConfigFileBackupPaths")]
internal sealed class WarehouseConfigBackupPathsProvider: IConfigFileBackupPathsProvider
{
	public static string GetSettingsBackupPath()
	{
		return Path.Combine(StoragePaths.UserAppDataFolder, "Warehouse.Fiscal Printer.config");
	}

	public static string GetDataBackupPath()
	{
		return Path.Combine(StoragePaths.UserAppDataFolder, "Warehouse.Fiscal Printer Service.config");
	}

	#region IConfigFileBackupPathsProvider implementation
	public System.Collections.Generic.IEnumerable<string> GetAll()
	{
		return new[] {
			GetSettingsBackupPath(),
			GetDataBackupPath()
		};
	}
	#endregion

	public WarehouseConfigBackupPathsProvider()
	{
	}
}
