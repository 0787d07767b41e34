using Mono.Addins;

namespace Warehouse.Data;

/// <summary>
/// An add-in at /Warehouse/Data/ConfigFileBackupPaths naming the settings files that a backup
/// keeps beside the database.
/// </summary>
[TypeExtensionPoint("/Warehouse/Data/ConfigFileBackupPaths")]
public interface IConfigFileBackupPathsProvider
{
    IEnumerable<string> GetAll();
}
