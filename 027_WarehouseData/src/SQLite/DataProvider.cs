using System.Data.Common;
using Mono.Data.Sqlite;

namespace Warehouse.Data.SQLite;

/// <summary>
/// The provider for a database in one SQLite file. The database is the file's path; a name
/// without a folder is a file in the program's common data folder.
/// </summary>
public class DataProvider : Warehouse.Data.DataProvider
{
    public DataProvider(ITranslationProvider translator, string server, uint serverPort, string user, string password)
        : base(translator, server, serverPort, user, password)
    {
    }

    public static string GetFileName(string databaseName) =>
        Path.IsPathRooted(databaseName) ? databaseName : Path.Combine(StoragePaths.CommonAppDataFolder, databaseName + ".db3");

    protected override DbConnection CreateConnection(string databaseName) =>
        new SqliteConnection($"Data Source={GetFileName(databaseName)};Version=3;Default Timeout={CommandTimeout};Foreign Keys=False");

    public override bool CheckDatabaseExists(string databaseName) =>
        !string.IsNullOrEmpty(databaseName) && File.Exists(GetFileName(databaseName));

    protected override void CreateEmptyDatabaseCore(string databaseName)
    {
        string file = GetFileName(databaseName);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        SqliteConnection.CreateFile(file);
    }

    public override void DropDatabase(string databaseName)
    {
        if (databaseName == Database)
            Database = null;
        SqliteConnection.ClearAllPools();
        File.Delete(GetFileName(databaseName));
    }

    protected override string AutoIdColumn => "INTEGER PRIMARY KEY AUTOINCREMENT";
    protected override string LastAutoIdSql => "SELECT last_insert_rowid()";
}
