using System.Text.RegularExpressions;
using Warehouse.Data.Backup;

namespace Warehouse.Data;

/// <summary>
/// What backups and restores need from a provider: a consistent read of its database, a writer
/// into another database, and the databases made, emptied and brought up to date for a restore.
/// </summary>
public abstract partial class DataProvider
{
    /// <summary>A snapshot of the current database that a backup reads from.</summary>
    public abstract BackupSnapshot OpenBackupSnapshot();

    /// <summary>A writer of rows and tables into the named database.</summary>
    public abstract BackupRestoreTarget OpenRestoreTarget(string databaseName);

    /// <summary>Makes the database from a copy in the engine's own format; false when the engine has none.</summary>
    public virtual bool CreateDatabaseFromNative(string databaseName, string nativeFile) => false;

    /// <summary>A name a new database may take: letters, digits, '_' and '-', at most 64.</summary>
    public static bool IsValidDatabaseName(string name) => name != null && Regex.IsMatch(name, @"^[\w\-]{1,64}$");

    /// <summary>Makes the database with no tables in it.</summary>
    public void CreateEmptyDatabase(string databaseName) => CreateEmptyDatabaseCore(databaseName);

    /// <summary>Drops every table of the database, leaving it empty.</summary>
    public void ClearDatabase(string databaseName)
    {
        using BackupRestoreTarget target = OpenRestoreTarget(databaseName);
        target.DropTables();
    }

    /// <summary>
    /// Creates the schema, with no rows, in the database that a restore then fills; the database
    /// is made first unless it exists already.
    /// </summary>
    public void CreateDatabaseForRestore(string databaseName, int patchVersion, Action<double> progress, bool useExistingDatabase)
    {
        if (!useExistingDatabase)
            CreateEmptyDatabaseCore(databaseName);
        using BackupRestoreTarget target = OpenRestoreTarget(databaseName);
        target.CreateSchema(GetSchemaStatements());
        progress?.Invoke(1);
    }

    /// <summary>Brings a restored database to this version's schema: the tables it lacks are created.</summary>
    public void UpgradeRestoredDatabase(string databaseName)
    {
        using BackupRestoreTarget target = OpenRestoreTarget(databaseName);
        ISet<string> tables = target.GetTables();
        target.CreateSchema(GetSchemaStatements().Where(statement =>
            !tables.Contains(Regex.Match(statement, @"CREATE TABLE\s+`?(\w+)").Groups[1].Value)));
    }

    public void SetLastBackupDate(DateTime date) => ExecuteNonQuery("UPDATE system SET LastBackup = @date", new DbParam("date", date));
}
