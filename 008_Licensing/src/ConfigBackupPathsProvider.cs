/*
 * Mono.Addins extension listing configuration files to back up: files in the common application
 * data folder that match a resource pattern, or none when that folder is missing.
 */
using System.Collections.Generic;
using System.IO;
using Warehouse.Business;
using Warehouse.Business.Licensing;
using Warehouse.Data.Model;
using Warehouse.Data;

[Mono.Addins.Extension("/Warehouse/Data/ConfigFileBackupPaths")]
sealed class ConfigBackupPathsProvider : IConfigFileBackupPathsProvider
{
	public ConfigBackupPathsProvider()
	{
	}
	public IEnumerable<string> GetAll()
	{
		if (!Directory.Exists(StoragePaths.CommonAppDataFolder))
			return new string[0];
		return Directory.GetFiles(StoragePaths.CommonAppDataFolder, ResourceStrings.GetString(475164280));
	}
}
