using System.Data.Common;
using MySqlConnector;
using Warehouse.Data.Backup;

namespace Warehouse.Data.MySQL;

/// <summary>
/// The provider for a MySQL or MariaDB server.
/// </summary>
public class DataProvider : Warehouse.Data.SQL.DataProvider
{
    public DataProvider(ITranslationProvider translator, string server, uint serverPort, string user, string password)
        : base(translator, server, serverPort, user, password)
    {
    }

    protected override DbConnection CreateConnection(string databaseName)
    {
        var builder = new MySqlConnectionStringBuilder {
            Server = Server,
            Port = ServerPort == 0 ? 3306 : ServerPort,
            UserID = User,
            Password = Password,
            ConnectionTimeout = (uint) ConnectTimeout,
            DefaultCommandTimeout = (uint) CommandTimeout,
            CharacterSet = "utf8mb4",
            AllowUserVariables = true
        };
        if (!string.IsNullOrEmpty(databaseName))
            builder.Database = databaseName;
        return new MySqlConnection(builder.ConnectionString);
    }

    private object ExecuteOnServer(string sql, string databaseName, bool scalar)
    {
        using DbConnection connection = CreateConnection(null);
        connection.Open();
        using DbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        var parameter = command.CreateParameter();
        parameter.ParameterName = "@name";
        parameter.Value = databaseName;
        command.Parameters.Add(parameter);
        return scalar ? command.ExecuteScalar() : command.ExecuteNonQuery();
    }

    /// <summary>A database name quoted for the statements that cannot take it as a parameter.</summary>
    private static string Quote(string name) => "`" + name.Replace("`", "``") + "`";

    public override bool CheckDatabaseExists(string databaseName) =>
        !string.IsNullOrEmpty(databaseName) &&
        Convert.ToInt64(ExecuteOnServer("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @name", databaseName, true)) > 0;

    protected override void CreateEmptyDatabaseCore(string databaseName) =>
        ExecuteOnServer($"CREATE DATABASE {Quote(databaseName)} CHARACTER SET utf8mb4", databaseName, false);

    public override void DropDatabase(string databaseName)
    {
        if (databaseName == Database)
            Database = null;
        // The pooled connections to the database would outlive it on the server.
        using (var connection = (MySqlConnection) CreateConnection(databaseName))
            MySqlConnection.ClearPool(connection);
        ExecuteOnServer($"DROP DATABASE IF EXISTS {Quote(databaseName)}", databaseName, false);
    }

    /// <summary>Moves the database's tables one by one into a new database of the new name, then drops the emptied one.</summary>
    public override bool RenameDatabase(string newName, Action<double> progress)
    {
        string oldName = Database;
        if (CheckDatabaseExists(newName))
            return false;
        List<string> tables = ExecuteList<string>("SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = @name", new DbParam("name", oldName));
        CreateEmptyDatabaseCore(newName);
        for (int i = 0; i < tables.Count; i++) {
            ExecuteOnServer($"RENAME TABLE {Quote(oldName)}.{Quote(tables[i])} TO {Quote(newName)}.{Quote(tables[i])}", null, false);
            progress(100.0 * (i + 1) / tables.Count);
        }
        DropDatabase(oldName);
        Database = newName;
        return true;
    }

    protected override string AutoIdColumn => "BIGINT NOT NULL AUTO_INCREMENT PRIMARY KEY";
    protected override string LastAutoIdSql => "SELECT LAST_INSERT_ID()";

    public override bool SupportsBackup => true;

    private DbConnection OpenConnection(string databaseName)
    {
        DbConnection connection = CreateConnection(databaseName);
        connection.Open();
        return connection;
    }

    public override BackupSnapshot OpenBackupSnapshot() => new Snapshot(OpenConnection(Database));

    public override BackupRestoreTarget OpenRestoreTarget(string databaseName) => new RestoreTarget(OpenConnection(databaseName));

    private const string TablesSql = "SELECT TABLE_NAME FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND TABLE_TYPE = 'BASE TABLE' ORDER BY TABLE_NAME";

    protected override string AllTablesSql => TablesSql;

    protected override string AllColumnsSql => "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table";

    private static List<string> ReadStrings(DbCommand command)
    {
        var values = new List<string>();
        using (command)
        using (DbDataReader reader = command.ExecuteReader())
            while (reader.Read())
                values.Add(reader.GetString(0));
        return values;
    }

    /// <summary>Reads the database inside one consistent-snapshot transaction.</summary>
    private sealed class Snapshot : BackupSnapshot
    {
        public Snapshot(DbConnection connection) : base(connection)
        {
            using DbCommand command = CreateCommand("START TRANSACTION WITH CONSISTENT SNAPSHOT");
            command.ExecuteNonQuery();
        }

        public override string Engine => "MySQL";

        public override IList<string> GetTables() => ReadStrings(CreateCommand(TablesSql));

        public override IList<string> GetCreateStatements(string table)
        {
            using DbCommand command = CreateCommand("SHOW CREATE TABLE " + Quote(table));
            using DbDataReader reader = command.ExecuteReader();
            return reader.Read() ? new List<string> { reader.GetString(1) } : null;
        }

        public override IDictionary<string, long> GetLastIds()
        {
            var ids = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            using DbCommand command = CreateCommand("SELECT TABLE_NAME, AUTO_INCREMENT FROM information_schema.TABLES WHERE TABLE_SCHEMA = DATABASE() AND AUTO_INCREMENT IS NOT NULL");
            using DbDataReader reader = command.ExecuteReader();
            while (reader.Read())
                ids[reader.GetString(0)] = Convert.ToInt64(reader.GetValue(1)) - 1;
            return ids;
        }

        /// <summary>Ends the snapshot's transaction, which a pooled connection would otherwise keep open.</summary>
        public override void Dispose()
        {
            if (Connection != null)
                using (DbCommand command = CreateCommand("ROLLBACK"))
                    command.ExecuteNonQuery();
            base.Dispose();
        }
    }

    /// <summary>Writes into a MySQL database with the key and uniqueness checks off until the commit.</summary>
    private sealed class RestoreTarget : BackupRestoreTarget
    {
        public RestoreTarget(DbConnection connection) : base(connection)
        {
        }

        protected override int MaxRowsPerInsert => 500;
        protected override int MaxParameters => 65535;

        protected override void PrepareSession() => Execute("SET FOREIGN_KEY_CHECKS = 0, UNIQUE_CHECKS = 0");

        protected override void RestoreSession() => Execute("SET FOREIGN_KEY_CHECKS = 1, UNIQUE_CHECKS = 1");

        public override ISet<string> GetTables() => new HashSet<string>(ReadStrings(CreateCommand(TablesSql)), StringComparer.OrdinalIgnoreCase);

        protected override string GetColumnType(BackupValueType type) => type switch {
            BackupValueType.Int64 => "BIGINT NULL",
            BackupValueType.Double => "DOUBLE NULL",
            BackupValueType.Decimal => "DECIMAL(30,10) NULL",
            BackupValueType.Boolean => "TINYINT(1) NULL",
            BackupValueType.DateTime => "DATETIME NULL",
            BackupValueType.Bytes => "LONGBLOB NULL",
            BackupValueType.Guid => "CHAR(36) NULL",
            BackupValueType.TimeSpan => "TIME NULL",
            _ => "LONGTEXT NULL"
        };

        public override void SetLastId(string tableName, long lastId) =>
            Execute($"ALTER TABLE {Quote(tableName)} AUTO_INCREMENT = {lastId + 1}");
    }
}
