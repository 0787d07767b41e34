using System.Data.Common;
using System.Data.SqlClient;

namespace Warehouse.Data.MSSQL;

/// <summary>
/// The provider for a Microsoft SQL Server (through the framework's SqlClient). No SQL Server runs
/// here, so it is built and chosen by type, never connected in the tests.
/// </summary>
public class DataProvider : Warehouse.Data.SQL.DataProvider
{
    public DataProvider(ITranslationProvider translator, string server, uint serverPort, string user, string password)
        : base(translator, server, serverPort, user, password)
    {
    }

    public override SqlHelper GetSqlHelper() => new MssqlHelper(FieldsTable);

    public override void ConvertTableForBigIds(string table, params string[] fields)
    {
        foreach (string field in fields)
            ExecuteNonQuery($"ALTER TABLE {table} ALTER COLUMN {field} BIGINT NOT NULL");
    }

    public override void EnableIdInsert(string table) => ExecuteNonQuery($"SET IDENTITY_INSERT {table} ON");

    public override void DisableIdInsert(string table) => ExecuteNonQuery($"SET IDENTITY_INSERT {table} OFF");

    protected override DbConnection CreateConnection(string databaseName)
    {
        var builder = new SqlConnectionStringBuilder {
            DataSource = ServerPort == 0 ? Server : Server + "," + ServerPort,
            UserID = User,
            Password = Password,
            ConnectTimeout = ConnectTimeout
        };
        if (!string.IsNullOrEmpty(databaseName))
            builder.InitialCatalog = databaseName;
        return new SqlConnection(builder.ConnectionString);
    }

    private object ExecuteOnServer(string sql, string databaseName, bool scalar)
    {
        using DbConnection connection = CreateConnection(null);
        connection.Open();
        using DbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        command.Parameters.Add(new SqlParameter("@name", databaseName));
        return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
    }

    private static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

    public override bool CheckDatabaseExists(string databaseName) =>
        !string.IsNullOrEmpty(databaseName) && Convert.ToInt64(ExecuteOnServer("SELECT COUNT(*) FROM sys.databases WHERE name = @name", databaseName, true)) > 0;

    protected override void CreateEmptyDatabaseCore(string databaseName) => ExecuteOnServer($"CREATE DATABASE {Quote(databaseName)}", databaseName, false);

    public override void DropDatabase(string databaseName)
    {
        if (databaseName == Database)
            Database = null;
        ExecuteOnServer($"DROP DATABASE {Quote(databaseName)}", databaseName, false);
    }

    public override bool RenameDatabase(string newName, Action<double> progress)
    {
        if (CheckDatabaseExists(newName))
            return false;
        string oldName = Database;
        Database = null;
        ExecuteOnServer($"ALTER DATABASE {Quote(oldName)} MODIFY NAME = {Quote(newName)}", null, false);
        Database = newName;
        progress(100);
        return true;
    }

    // SupportsBackup stays false: the program's backup has no SQL Server engine.
    public override Backup.BackupSnapshot OpenBackupSnapshot() => throw new NotSupportedException();

    public override Backup.BackupRestoreTarget OpenRestoreTarget(string databaseName) => throw new NotSupportedException();

    protected override string AutoIdColumn => "BIGINT IDENTITY(1,1) PRIMARY KEY";
    protected override string LastAutoIdSql => "SELECT CAST(SCOPE_IDENTITY() AS BIGINT)";
}
