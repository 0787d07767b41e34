using System.Data.Common;
using Mono.Data.Sqlite;
using Warehouse.Data.Backup;

namespace Warehouse.Data.SQLite;

/// <summary>
/// The provider for a database in one SQLite file. The database is the file's path; a name
/// without a folder is a file in the program's common data folder.
/// </summary>
public class DataProvider : Warehouse.Data.SQL.DataProvider
{
    public DataProvider(ITranslationProvider translator, string server, uint serverPort, string user, string password)
        : base(translator, server, serverPort, user, password)
    {
    }

    public static string GetFileName(string databaseName) =>
        Path.IsPathRooted(databaseName) ? databaseName : Path.Combine(StoragePaths.CommonAppDataFolder, databaseName + ".db3");

    protected override DbConnection CreateConnection(string databaseName) =>
        new SqliteConnection($"Data Source={GetFileName(databaseName)};Version=3;Default Timeout={CommandTimeout};Foreign Keys=False");

    /// <summary>
    /// A transaction takes the file's write lock as it begins (BEGIN IMMEDIATE), so the transactions of two
    /// threads (a save and a lazy commit on a timer's thread) wait for each other; begun deferred, one that
    /// read first would keep its read lock while waiting to write, the other's commit would wait for that
    /// lock, and both would fail as locked.
    /// </summary>
    protected override System.Data.Common.DbTransaction BeginTransaction(DbConnection connection, System.Data.IsolationLevel isolation) =>
        connection.BeginTransaction(System.Data.IsolationLevel.Serializable);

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

    /// <summary>A file has no server to reach: only a database set is opened.</summary>
    public override void TryConnect()
    {
        if (!string.IsNullOrEmpty(Database))
            base.TryConnect();
    }

    /// <summary>Moves the database's file to the new name's.</summary>
    public override bool RenameDatabase(string newName, Action<double> progress)
    {
        string file = GetFileName(Database);
        if (CheckDatabaseExists(newName))
            return false;
        Database = null;
        SqliteConnection.ClearAllPools();
        File.Move(file, GetFileName(newName));
        Database = newName;
        progress(100);
        return true;
    }

    protected override string AutoIdColumn => "INTEGER PRIMARY KEY AUTOINCREMENT";
    protected override string LastAutoIdSql => "SELECT last_insert_rowid()";

    public override bool SupportsBackup => true;

    public override bool UsesServer => false;

    /// <summary>The program works on one database file, so a backup is restored over it.</summary>
    public override bool PrefersRestoreInPlace => true;

    public override SqlHelper GetSqlHelper() => new SqliteHelper(FieldsTable);

    public override int? MaxParams => 999;

    public override string GetCastAsLongStatement(string expression) => "CAST(" + expression + " AS INTEGER)";

    public override string GetIsNumericStatement(string expression) => "(" + expression + " <> '' AND " + expression + " NOT GLOB '*[^0-9]*')";

    public override string GetConcatStatement(params string[] expressions) => "(" + string.Join(" || ", expressions) + ")";

    public override string GetGroupConcatStatement(string expression, string separator) => "GROUP_CONCAT(" + expression + ", " + separator + ")";

    public override string GetDateWithYearAndMonthOnly(string expression) => "strftime('%Y-%m-01', " + expression + ")";

    public override string GetAddMinutes(string expression, int minutes) => "datetime(" + expression + ", '" + minutes.ToString(System.Globalization.CultureInfo.InvariantCulture) + " minutes')";

    public override string GetDaysDiff(string to, string from) => "CAST(julianday(date(" + to + ")) - julianday(date(" + from + ")) AS INTEGER)";

    private sealed class SqliteHelper : SqlHelper
    {
        public SqliteHelper(FieldTranslationCollection fTrans) : base(fTrans)
        {
        }

        public override string CurrentDateTimeFunction => "datetime('now', 'localtime')";

        public override string CurrentDateFunction => "date('now', 'localtime')";
    }

    private DbConnection OpenConnection(string databaseName)
    {
        DbConnection connection = CreateConnection(databaseName);
        connection.Open();
        return connection;
    }

    public override BackupSnapshot OpenBackupSnapshot() => new Snapshot(OpenConnection(Database), GetFileName(Database));

    public override BackupRestoreTarget OpenRestoreTarget(string databaseName) => new RestoreTarget(OpenConnection(databaseName));

    /// <summary>The native copy is the database file itself, taken as the new database's file.</summary>
    public override bool CreateDatabaseFromNative(string databaseName, string nativeFile)
    {
        string file = GetFileName(databaseName);
        if (File.Exists(file))
            return false;
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.Copy(nativeFile, file);
        return true;
    }

    private const string TablesSql = "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name";

    protected override string AllTablesSql => TablesSql;

    protected override string AllColumnsSql => "SELECT name FROM pragma_table_info(@table)";

    /// <summary>SQLite's integer ids are 64-bit already.</summary>
    public override void ConvertTableForBigIds(string table, params string[] fields) { }

    private static List<string> ReadStrings(DbCommand command, string table = null)
    {
        var values = new List<string>();
        using (command) {
            if (table != null) {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@table";
                parameter.Value = table;
                command.Parameters.Add(parameter);
            }
            using DbDataReader reader = command.ExecuteReader();
            while (reader.Read())
                values.Add(reader.GetString(0));
        }
        return values;
    }

    /// <summary>
    /// Reads the database inside one read transaction; the file copied while it holds its lock is
    /// the native copy.
    /// </summary>
    private sealed class Snapshot : BackupSnapshot
    {
        public Snapshot(DbConnection connection, string file) : base(connection)
        {
            using (DbCommand begin = CreateCommand("BEGIN"))
                begin.ExecuteNonQuery();
            using (DbCommand read = CreateCommand("SELECT COUNT(*) FROM sqlite_master"))
                read.ExecuteScalar();
            NativeFile = Path.Combine(Path.GetTempPath(), "warehouse-snapshot-" + Guid.NewGuid().ToString("N") + ".db3");
            File.Copy(file, NativeFile);
        }

        public override string Engine => "SQLite";

        public override IList<string> GetTables() => ReadStrings(CreateCommand(TablesSql));

        public override IList<string> GetCreateStatements(string table) =>
            ReadStrings(CreateCommand("SELECT sql FROM sqlite_master WHERE tbl_name = @table AND sql IS NOT NULL ORDER BY type DESC"), table);

        public override IDictionary<string, long> GetLastIds()
        {
            var ids = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            using DbCommand command = CreateCommand("SELECT name, seq FROM sqlite_sequence");
            using DbDataReader reader = command.ExecuteReader();
            while (reader.Read())
                ids[reader.GetString(0)] = Convert.ToInt64(reader.GetValue(1));
            return ids;
        }

        public override void Dispose()
        {
            if (Connection != null)
                using (DbCommand command = CreateCommand("ROLLBACK"))
                    command.ExecuteNonQuery();
            base.Dispose();
            File.Delete(NativeFile);
        }
    }

    /// <summary>Writes into an SQLite database with the foreign keys off.</summary>
    private sealed class RestoreTarget : BackupRestoreTarget
    {
        public RestoreTarget(DbConnection connection) : base(connection)
        {
        }

        protected override int MaxRowsPerInsert => 500;

        protected override void PrepareSession() => Execute("PRAGMA foreign_keys = OFF");

        public override ISet<string> GetTables() => new HashSet<string>(ReadStrings(CreateCommand(TablesSql)), StringComparer.OrdinalIgnoreCase);

        protected override string GetColumnType(BackupValueType type) => type switch {
            BackupValueType.Int64 or BackupValueType.Boolean => "INTEGER NULL",
            BackupValueType.Double => "REAL NULL",
            BackupValueType.Decimal => "NUMERIC NULL",
            BackupValueType.DateTime => "DATETIME NULL",
            BackupValueType.Bytes => "BLOB NULL",
            _ => "TEXT NULL"
        };

        public override void SetLastId(string tableName, long lastId)
        {
            using DbCommand update = CreateCommand("UPDATE sqlite_sequence SET seq = @id WHERE name = @table");
            AddParameter(update, "id", lastId);
            AddParameter(update, "table", tableName);
            if (update.ExecuteNonQuery() > 0)
                return;
            using DbCommand insert = CreateCommand("INSERT INTO sqlite_sequence (name, seq) VALUES (@table, @id)");
            AddParameter(insert, "id", lastId);
            AddParameter(insert, "table", tableName);
            insert.ExecuteNonQuery();
        }

        public override string CheckIntegrity()
        {
            string result = ReadStrings(CreateCommand("PRAGMA integrity_check")).FirstOrDefault();
            return result == "ok" ? null : result;
        }
    }
}
