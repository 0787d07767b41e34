using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Reflection;
using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// Access to the program's database. The SQL providers (MySQL and SQLite) supply the
/// connections and the dialect; this class runs commands with their values as parameters, maps
/// rows to objects and keeps each thread's transaction.
/// </summary>
public abstract partial class DataProvider : IDisposable
{
    private readonly object connectionsLock = new object();
    private readonly Dictionary<int, DbConnection> connections = new();
    private readonly Dictionary<int, TransactionState> transactions = new();
    private string database;

    /// <summary>Runs before a database's schema is upgraded, with the provider and the version it had.</summary>
    public static Action<DataProvider, string> BeforeSchemaUpgrade { get; set; }

    protected DataProvider(ITranslationProvider translator, string server, uint serverPort, string user, string password)
    {
        Translator = translator;
        Server = server;
        ServerPort = serverPort;
        User = user;
        Password = password;
    }

    /// <summary>Creates the provider whose type has the given full name.</summary>
    public static DataProvider CreateProvider(string typeName, ITranslationProvider translator, string server, uint serverPort, string user, string password)
    {
        Type type = typeof(DataProvider).Assembly.GetType(typeName, false) ?? Type.GetType(typeName, false);
        if (type == null || !typeof(DataProvider).IsAssignableFrom(type))
            throw new ArgumentException("Unknown data provider: " + typeName, nameof(typeName));

        return (DataProvider) Activator.CreateInstance(type, translator, server, serverPort, user, password);
    }

    public ITranslationProvider Translator { get; }
    public string Server { get; }
    public uint ServerPort { get; }
    public string User { get; }
    public string Password { get; }
    /// <summary>Seconds a connection may take to open.</summary>
    public int ConnectTimeout { get; set; } = 20;
    /// <summary>Seconds a command may run.</summary>
    public int CommandTimeout { get; set; } = 100;
    public string TypeName => GetType().FullName;

    /// <summary>The database the commands run in; changing it closes the open connections.</summary>
    public string Database
    {
        get => database;
        set
        {
            if (database == value)
                return;
            CloseConnections();
            database = value;
        }
    }

    /// <summary>Version of the schema this provider creates.</summary>
    public virtual string ProviderVersion => "1.0";

    public virtual bool SupportsBackup => false;

    /// <summary>Whether the database is on a server that other workstations may use at once (not a file of this workstation).</summary>
    public virtual bool UsesServer => true;

    /// <summary>Whether a connection names a server port, a user and a password: a database on a server does, a file does not.</summary>
    public bool UsesServerPort => UsesServer;

    public bool UsesUser => UsesServer;

    public bool UsesPassword => UsesServer;

    /// <summary>Whether a backup is best restored over the current database rather than as a new one.</summary>
    public virtual bool PrefersRestoreInPlace => false;

    /// <summary>The names of the data fields in this provider's statements.</summary>
    public abstract FieldTranslationCollection FieldsTable { get; }

    public abstract SqlHelper GetSqlHelper();

    /// <summary>A new, empty select of the provider's SQL.</summary>
    public virtual SQL.SelectBuilder GetSelectBuilder() => new SQL.SelectBuilder();

    /// <summary>The newest patch of the schema this version knows; the schema has had none yet.</summary>
    public virtual int LatestPatchVersion => 0;

    /// <summary>Opens and closes a connection to the database, or to the server while none is set; throws when neither can be reached.</summary>
    public virtual void TryConnect()
    {
        using DbConnection connection = CreateConnection(string.IsNullOrEmpty(Database) ? null : Database);
        connection.Open();
    }

    public bool IsDatabaseConnected
    {
        get
        {
            if (string.IsNullOrEmpty(Database) || !CheckDatabaseExists(Database))
                return false;
            try {
                GetConnection();
                return true;
            } catch (DbException) {
                return false;
            }
        }
    }

    #region What each SQL provider supplies

    /// <summary>A new, closed connection to the database, or to the server when it is null.</summary>
    protected abstract DbConnection CreateConnection(string databaseName);
    public abstract bool CheckDatabaseExists(string databaseName);
    /// <summary>Makes the empty database the schema is then created in.</summary>
    protected abstract void CreateEmptyDatabaseCore(string databaseName);
    public abstract void DropDatabase(string databaseName);
    /// <summary>Gives the current database the new name, which it keeps as the current one; progress goes from 0 to 100. False when the new name is taken.</summary>
    public abstract bool RenameDatabase(string newName, Action<double> progress);
    /// <summary>The schema's column type of an auto-increment primary key.</summary>
    protected abstract string AutoIdColumn { get; }
    protected abstract string LastAutoIdSql { get; }

    #endregion

    #region Databases

    /// <summary>
    /// Creates the database with the schema that ships with the program, and makes it the current one.
    /// </summary>
    public void CreateDatabase(string databaseName)
    {
        CreateEmptyDatabaseCore(databaseName);
        Database = databaseName;
        foreach (string statement in GetSchemaStatements())
            ExecuteNonQuery(statement);
        ExecuteNonQuery("INSERT INTO system (Version) VALUES (@version)", new DbParam("version", ProviderVersion));
    }

    /// <summary>Creates the database with the schema, as <see cref="CreateDatabase(string)"/>; the type's basic data is the business layer's (BusinessDomain.CreateDatabase).</summary>
    public void CreateDatabase(string databaseName, CreateDatabaseType type, Action<double> progress)
    {
        CreateDatabase(databaseName);
        progress(100);
    }

    /// <summary>The highest operation number; 0 when there is none.</summary>
    public long GetMaxOperationId() => ExecuteScalar<long>("SELECT COALESCE(MAX(Acct), 0) FROM operations");

    /// <summary>Whether an operation of the type has that number.</summary>
    public bool CheckOperationExistsById(OperationType type, long id) =>
        ExecuteScalar<long>("SELECT COUNT(*) FROM operations WHERE OperType = @type AND Acct = @id", new DbParam("type", (int) type), new DbParam("id", id)) > 0;

    /// <summary>Puts every stock movement into the default lot, as when lots are not kept.</summary>
    public void DisableLots() => ExecuteNonQuery("UPDATE operations SET LotID = @id, Lot = @name", new DbParam("id", 1L), new DbParam("name", "NA"));

    /// <summary>The users that are not deleted, with their level.</summary>
    public List<T> GetAllUsers<T>() => ExecuteList<T>("SELECT ID AS Id, Code, Name, UserLevel FROM users WHERE Deleted = 0");

    /// <summary>The CREATE statements of the schema, in this provider's dialect.</summary>
    public IEnumerable<string> GetSchemaStatements()
    {
        using Stream stream = typeof(DataProvider).Assembly.GetManifestResourceStream("Warehouse.Data.Schema.sql");
        using var reader = new StreamReader(stream);
        string schema = reader.ReadToEnd().Replace("{AUTO_ID}", AutoIdColumn);
        return schema.Split(';')
            .Select(s => string.Join("\n", s.Split('\n').Where(line => !line.TrimStart().StartsWith("--"))).Trim())
            .Where(s => s.Length > 0);
    }

    #endregion

    #region Configuration

    /// <summary>Set while the program works on its own copy of a database cut off from the server it syncs with.</summary>
    public bool DisconnectedMode { get; set; }

    /// <summary>The value this database keeps under the key: its configuration (no other settings are kept apart), or null.</summary>
    public string GetLocalConfigByKey(string key) => GetConfigurationByKey(key);

    /// <summary>The value stored under the key for every user, or null when there is none.</summary>
    public string GetConfigurationByKey(string key) =>
        ExecuteScalar<string>("SELECT Value FROM configuration WHERE `Key` = @key AND UserID = -1", new DbParam("key", key));

    /// <summary>Stores the value under the key, for the user or, with no user, for everyone.</summary>
    public void SetConfiguration(string key, long? userId, string value)
    {
        var parameters = new[] { new DbParam("key", key), new DbParam("userId", userId ?? -1), new DbParam("value", value) };
        if (ExecuteNonQuery("UPDATE configuration SET Value = @value WHERE `Key` = @key AND UserID = @userId", parameters) == 0)
            ExecuteNonQuery("INSERT INTO configuration (`Key`, Value, UserID) VALUES (@key, @value, @userId)", parameters);
    }

    /// <summary>Stores the value under the key in this database's own configuration.</summary>
    public void SetLocalConfig(string key, string value) => SetConfiguration(key, null, value);

    public void DeleteLocalConfig(string key) => DeleteConfiguration(key, -1);

    /// <summary>Removes the value stored under the key for the user (-1: for every user).</summary>
    public void DeleteConfiguration(string key, long userId) =>
        ExecuteNonQuery("DELETE FROM configuration WHERE `Key` = @key AND UserID = @userId", new DbParam("key", key), new DbParam("userId", userId));

    /// <summary>The version the schema of the product was made for (its row of the system table), or null.</summary>
    public string GetSchemaVersion(int productId) =>
        ExecuteScalar<string>("SELECT Version FROM system WHERE ProductID = @product", new DbParam("product", productId));

    /// <summary>Throws when the database's schema is of another version than the one given; this version's schema has had no upgrade, so there is none to report progress of.</summary>
    public void CheckCompatible(string version, Action<double> upgradeProgress)
    {
        string schemaVersion = GetSchemaVersion(1);
        if (schemaVersion != version)
            throw new InvalidOperationException("The database " + Database + " has the schema version " + schemaVersion + ", not " + version + ".");
    }

    /// <summary>The version of the database server.</summary>
    public string GetDatabaseVersion()
    {
        using DbConnection connection = CreateConnection(Database);
        connection.Open();
        return connection.ServerVersion;
    }

    /// <summary>The names of the database's tables, only those starting with the prefix when one is given.</summary>
    public List<string> GetAllTables(string prefix = null) =>
        ExecuteList<string>(AllTablesSql).Where(t => prefix == null || t.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();

    protected virtual string AllTablesSql => "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = 'BASE TABLE'";

    public HashSet<string> GetAllColumns(string table) =>
        new HashSet<string>(ExecuteList<string>(AllColumnsSql, new DbParam("table", table)), StringComparer.OrdinalIgnoreCase);

    protected virtual string AllColumnsSql => "SELECT COLUMN_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table";

    // The columns of the tables the local replica mirror (003's DatabaseSyncManager) copies, each read from the database's own schema.
    private DbField[] TableFields(string table) => GetAllColumns(table).Select(column => new DbField(column)).ToArray();

    public DbField[] ConfigurationDefaultFields => TableFields("configuration");
    public DbField[] ItemsGroupDefaultFields => TableFields("goodsgroups");
    public DbField[] ItemDefaultFields => TableFields("goods");
    public DbField[] ItemsTagDefaultFields => TableFields("itemstags");
    public DbField[] ItemImageDefaultFields => TableFields("goodsimages");
    public DbField[] ItemPropertyDefaultFields => TableFields("goodsproperties");
    public DbField[] LocationsGroupDefaultFields => TableFields("objectsgroups");
    public DbField[] LocationDefaultFields => TableFields("objects");
    public DbField[] LocationsTagDefaultFields => TableFields("locationstags");
    public DbField[] LocationImageDefaultFields => TableFields("locationsimages");
    public DbField[] LocationPropertyDefaultFields => TableFields("locationproperties");
    public DbField[] PartnersGroupDefaultFields => TableFields("partnersgroups");
    public DbField[] PartnerDefaultFields => TableFields("partners");
    public DbField[] PartnersTagDefaultFields => TableFields("partnerstags");
    public DbField[] PartnerImageDefaultFields => TableFields("partnersimages");
    public DbField[] PartnerPropertyDefaultFields => TableFields("partnerproperties");
    public DbField[] UserDefaultFields => TableFields("users");
    public DbField[] UsersTagDefaultFields => TableFields("userstags");
    public DbField[] UserImageDefaultFields => TableFields("usersimages");
    public DbField[] CurrencyDefaultFields => TableFields("currencies");
    public DbField[] VATGroupDefaultFields => TableFields("vatgroups");
    public DbField[] WorkstationDefaultFields => TableFields("workstations");
    public DbField[] PriceRulesDefaultFields => TableFields("pricerules");
    public DbField[] PaymentTypeDefaultFields => TableFields("paymenttypes");
    public DbField[] PaymentAccountDefaultFields => TableFields("paymentaccounts");
    public DbField[] OperationDefaultFields => TableFields("operations");
    public DbField[] OperationPropertyDefaultFields => TableFields("operationproperties");
    public DbField[] CustomConfigDefaultFields => TableFields("customconfig");
    public DbField[] ECRReceiptDefaultFields => TableFields("ecrreceipts");
    public DbField[] InternalLogDefaultFields => TableFields("internallog");

    // The columns of the other tables the database copy (025's DatabaseCloner) takes: this schema's table where it has one, else the table the copy names.
    public DbField[] CompanyRecordDefaultFields => TableFields("IdEntity");
    public DbField[] LocalizationDefaultFields => TableFields("IdEntityLocalization");
    public DbField[] UsersGroupDefaultFields => TableFields("UsersGroup");
    public DbField[] UserLevelDefaultFields => TableFields("UserLevel");
    public DbField[] UserPropertyDefaultFields => TableFields("UserProperty");
    public DbField[] UsersRestrictionDefaultFields => TableFields("UsersRestriction");
    public DbField[] VATGroupParentDefaultFields => TableFields("VATGroupParent");
    public DbField[] WorkstationsGroupDefaultFields => TableFields("WorkstationsGroup");
    public DbField[] PaymentAccountsGroupDefaultFields => TableFields("GroupAccount");
    public DbField[] PaymentAccountRulesDefaultFields => TableFields("AccountRule");
    public DbField[] TurnoverTypeDefaultFields => TableFields("cashbooktypes");
    public DbField[] VoucherDefaultFields => TableFields("Voucher");
    public DbField[] PaymentDefaultFields => TableFields("payments");
    public DbField[] CashbookEntryDefaultFields => TableFields("cashbook");
    public DbField[] DocumentDefaultFields => TableFields("Document");

    /// <summary>Widens the id columns of the table to 64-bit integers.</summary>
    public virtual void ConvertTableForBigIds(string table, params string[] fields)
    {
        foreach (string field in fields)
            ExecuteNonQuery($"ALTER TABLE {table} MODIFY {field} BIGINT NOT NULL");
    }

    /// <summary>Lets rows with their own ids into the table (only SQL Server refuses them by default).</summary>
    public virtual void EnableIdInsert(string table) { }

    public virtual void DisableIdInsert(string table) { }

    /// <summary>
    /// The last auto id read after a write goes back to the row's own: the providers here read it per
    /// connection, and the change log's trigger rows do not move it, so there is nothing to reset.
    /// </summary>
    public virtual void ResetLastAutoIdFromTrigger() { }

    #endregion

    #region Change tracking

    /// <summary>Whether writes are marked as local changes for the cloud sync (CommandExecuted); off while the sync writes what it got.</summary>
    public bool TrackingEnabled { get; private set; } = true;

    public void EnableTracking() => TrackingEnabled = true;

    public void DisableTracking() => TrackingEnabled = false;

    /// <summary>A transfer's goods come into the store of its location: those of a transfer in that arrived, or of a transfer out that was deleted.</summary>
    public void ApplyTransferInInsertToStore(SqlHelper operation, bool useLots) => AddToStore(operation, useLots);

    public void ApplyTransferOutDeleteToStore(SqlHelper operation, bool useLots) => AddToStore(operation, useLots);

    /// <summary>Adds the quantity of the operation row (its columns as parameters) to the store of its location and item, lot by lot with lots.</summary>
    private void AddToStore(SqlHelper operation, bool useLots)
    {
        DbParam[] row = operation.Parameters;
        string where = "ObjectID = @ObjectID AND GoodID = @GoodID" + (useLots ? " AND Lot = @Lot" : string.Empty);
        if (ExecuteNonQuery("UPDATE store SET Qtty = Qtty + @Qtty WHERE " + where, row) == 0)
            ExecuteNonQuery("INSERT INTO store (ObjectID, GoodID, Qtty, Price, Lot, LotID) VALUES (@ObjectID, @GoodID, @Qtty, @PriceIn, @Lot, @LotID)", row);
    }

    #endregion

    #region Commands

    /// <summary>Raised after each command that may write (the cloud sync watches the writes).</summary>
    public event EventHandler<DataCommandEventArgs> CommandExecuted;

    /// <summary>Raised when a location is saved for the first time (the sync hands it to the replica that manages it).</summary>
    public event EventHandler<LocationAddedArgs> LocationAdded;

    public void OnLocationAdded(long locationId)
    {
        LocationAdded?.Invoke(this, new LocationAddedArgs(locationId));
    }

    public int ExecuteNonQuery(string sql, params DbParam[] parameters)
    {
        using DbCommand command = CreateCommand(GetConnection(), sql, parameters);
        int result = command.ExecuteNonQuery();
        if (TrackingEnabled)
            CommandExecuted?.Invoke(this, new DataCommandEventArgs(sql, false));
        return result;
    }

    public object ExecuteScalar(string sql, params DbParam[] parameters)
    {
        using DbCommand command = CreateCommand(GetConnection(), sql, parameters);
        object value = command.ExecuteScalar();
        return value == DBNull.Value ? null : value;
    }

    public T ExecuteScalar<T>(string sql, params DbParam[] parameters) => ConvertValue<T>(ExecuteScalar(sql, parameters));

    /// <summary>
    /// A reader of the rows; outside a transaction it has a connection of its own, closed with the reader.
    /// </summary>
    public IDataReader ExecuteReader(string sql, params DbParam[] parameters)
    {
        DbConnection connection = CurrentTransaction?.Connection;
        bool own = connection == null;
        if (own) {
            connection = CreateConnection(Database);
            connection.Open();
        }

        DbCommand command = CreateCommand(connection, sql, parameters);
        return command.ExecuteReader(own ? CommandBehavior.CloseConnection : CommandBehavior.Default);
    }

    /// <summary>The first row as a T, or default when there is none.</summary>
    public T ExecuteObject<T>(string sql, params DbParam[] parameters) => ExecuteList<T>(sql, parameters).FirstOrDefault();

    public List<T> ExecuteList<T>(string sql, params DbParam[] parameters)
    {
        var list = new List<T>();
        using IDataReader reader = ExecuteReader(sql, parameters);
        var map = new RowMapper(typeof(T), reader);
        while (reader.Read())
            list.Add((T) map.Read(reader));
        return list;
    }

    public long GetLastAutoId() => ExecuteScalar<long>(LastAutoIdSql);

    private DbCommand CreateCommand(DbConnection connection, string sql, DbParam[] parameters)
    {
        DbCommand command = connection.CreateCommand();
        command.CommandText = sql;
        command.CommandTimeout = CommandTimeout;
        command.Transaction = CurrentTransaction?.Transaction;
        foreach (DbParam param in parameters ?? new DbParam[0]) {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = "@" + param.ParameterName.TrimStart('@', '?', ':');
            parameter.Value = ToDbValue(param.Value);
            parameter.Direction = param.Direction;
            command.Parameters.Add(parameter);
        }
        return command;
    }

    private static object ToDbValue(object value) => value switch {
        null => DBNull.Value,
        Enum e => Convert.ToInt64(e, CultureInfo.InvariantCulture),
        _ => value
    };

    internal static T ConvertValue<T>(object value) => (T) ConvertValue(value, typeof(T));

    /// <summary>The value a variable of the type holds before it is set: zero or false for a value type, null otherwise.</summary>
    public static object GetDefaultValue(Type type) => ConvertValue(null, type);

    internal static object ConvertValue(object value, Type type)
    {
        Type target = Nullable.GetUnderlyingType(type) ?? type;
        if (value == null || value == DBNull.Value)
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        if (target.IsInstanceOfType(value))
            return value;
        if (target.IsEnum)
            return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        if (target == typeof(bool) && value is string text)
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        if (target == typeof(DateTime) && value is string date)
            return DateTime.Parse(date, CultureInfo.InvariantCulture);
        return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Turns a row into a T: a single value, an ObjectsContainer filled by position, or an
    /// object whose properties take the columns of their name or of their [DbColumn] field.
    /// </summary>
    private sealed class RowMapper
    {
        private readonly Type type;
        private readonly bool single;
        private readonly PropertyInfo[] properties;

        public RowMapper(Type type, IDataRecord record)
        {
            this.type = type;
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            single = plain.IsPrimitive || plain.IsEnum || plain == typeof(string) || plain == typeof(decimal) ||
                plain == typeof(DateTime) || plain == typeof(byte[]) || plain == typeof(object);
            if (single)
                return;

            bool container = type.IsGenericType && type.Name.StartsWith("ObjectsContainer`", StringComparison.Ordinal);
            properties = new PropertyInfo[record.FieldCount];
            for (int i = 0; i < record.FieldCount; i++)
                properties[i] = container ? type.GetProperty("Value" + (i + 1)) : FindProperty(record.GetName(i));
        }

        private PropertyInfo FindProperty(string column)
        {
            PropertyInfo[] all = type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            return all.FirstOrDefault(p => p.GetCustomAttributes<DbColumnAttribute>().Any(a =>
                       string.Equals(a.FieldName ?? a.DbField.ToString(), column, StringComparison.OrdinalIgnoreCase))) ??
                   all.FirstOrDefault(p => string.Equals(p.Name, column, StringComparison.OrdinalIgnoreCase));
        }

        public object Read(IDataRecord record)
        {
            if (single)
                return ConvertValue(record.GetValue(0), type);

            object item = Activator.CreateInstance(type, true);
            for (int i = 0; i < properties.Length; i++) {
                PropertyInfo property = properties[i];
                if (property != null && property.CanWrite)
                    property.SetValue(item, ConvertValue(DataHelper.OnGettingValueFromDb(
                        property.GetCustomAttributes<DbColumnAttribute>().FirstOrDefault(), record.GetValue(i)), property.PropertyType));
            }
            return item;
        }
    }

    #endregion

    #region Connections and transactions

    private sealed class TransactionState
    {
        public DbConnection Connection;
        public System.Data.Common.DbTransaction Transaction;
        public int Depth;
        public bool RollbackOnly;
    }

    private TransactionState CurrentTransaction
    {
        get
        {
            lock (connectionsLock)
                return transactions.TryGetValue(Thread.CurrentThread.ManagedThreadId, out var state) ? state : null;
        }
    }

    /// <summary>The calling thread's open connection to the database.</summary>
    private DbConnection GetConnection()
    {
        TransactionState state = CurrentTransaction;
        if (state != null)
            return state.Connection;

        int thread = Thread.CurrentThread.ManagedThreadId;
        lock (connectionsLock) {
            if (connections.TryGetValue(thread, out DbConnection connection) && connection.State == ConnectionState.Open)
                return connection;

            connection?.Dispose();
            connection = CreateConnection(Database);
            connection.Open();
            connections[thread] = connection;
            return connection;
        }
    }

    /// <summary>The calling thread's transaction (null outside one), to be carried to another thread.</summary>
    internal object GetTransactionState() => CurrentTransaction;

    /// <summary>Makes the calling thread work in the transaction given (or in none, with null).</summary>
    internal void SetTransactionState(object state)
    {
        lock (connectionsLock) {
            if (state == null)
                transactions.Remove(Thread.CurrentThread.ManagedThreadId);
            else
                transactions[Thread.CurrentThread.ManagedThreadId] = (TransactionState) state;
        }
    }

    /// <summary>Begins the thread's transaction, or joins the one it is already in.</summary>
    internal void BeginTransaction(IsolationLevel isolation)
    {
        TransactionState state = CurrentTransaction;
        if (state == null) {
            DbConnection connection = GetConnection();
            state = new TransactionState { Connection = connection, Transaction = BeginTransaction(connection, isolation) };
            lock (connectionsLock)
                transactions[Thread.CurrentThread.ManagedThreadId] = state;
        }
        state.Depth++;
    }

    /// <summary>Begins a transaction on the connection; a provider may take its locks otherwise.</summary>
    protected virtual System.Data.Common.DbTransaction BeginTransaction(DbConnection connection, IsolationLevel isolation) =>
        connection.BeginTransaction(isolation);

    /// <summary>
    /// Ends one level of the thread's transaction; the outermost level commits, unless a level
    /// inside it rolled back. Returns whether the work stands.
    /// </summary>
    internal bool EndTransaction(bool commit)
    {
        TransactionState state = CurrentTransaction;
        if (state == null)
            return false;

        if (!commit)
            state.RollbackOnly = true;
        if (--state.Depth > 0)
            return !state.RollbackOnly;

        lock (connectionsLock)
            transactions.Remove(Thread.CurrentThread.ManagedThreadId);
        using (state.Transaction) {
            if (state.RollbackOnly)
                state.Transaction.Rollback();
            else
                state.Transaction.Commit();
        }
        return !state.RollbackOnly;
    }

    private void CloseConnections()
    {
        lock (connectionsLock) {
            foreach (DbConnection connection in connections.Values)
                connection.Dispose();
            connections.Clear();
        }
    }

    #endregion

    public virtual void Dispose()
    {
        CloseConnections();
    }

    // The last operations of the kinds asked for, one row an operation (its lines summed), newest
    // first; the query's filters (such as a partner's) choose among them.
        private const string OperationsSummarySql = @"SELECT MIN(o.ID) AS OperationId, o.OperType AS DocumentOperationType, o.Acct AS OperationNumber,
    MAX(o.Date) AS OperationDate, MAX(o.PartnerID) AS PartnerId, MAX(COALESCE(p.Company, '')) AS PartnerName,
    MAX(o.ObjectID) AS OperationLocationId, MAX(COALESCE(l.Name, '')) AS LocationName, MAX(o.UserID) AS OperationUserId,
    SUM(o.Qtty) AS OperationDetailQuantity, MAX(o.Discount) AS OperationDetailDiscount, SUM(o.Qtty * o.PriceOut) AS OperationDetailTotalOut
FROM operations o
    LEFT JOIN partners p ON p.ID = o.PartnerID
    LEFT JOIN objects l ON l.ID = o.ObjectID
WHERE o.OperType IN ({0})
GROUP BY o.OperType, o.Acct";

        public DataQueryResult ReportOperationsSummary(DataQuery query, int maxRows, OperationType[] operationTypes)
        {
                if (operationTypes == null || operationTypes.Length == 0)
                        return new DataQueryResult(query);

                DbParam[] types = operationTypes.Select((type, i) => new DbParam("type" + i, (int) type)).ToArray();
                DataQuery last = query.Clone();
                last.RowsLimit = maxRows;
                if (last.OrderBy is null || last.OrderDirection == SortDirection.None) {
                        last.OrderBy = DataField.OperationDate;
                        last.OrderDirection = SortDirection.Descending;
                }
                return ExecuteDataQuery(last, string.Format(OperationsSummarySql, string.Join(", ", types.Select(t => "@" + t.ParameterName))), types);
        }

    // The lines of the saved promotions and price changes with their item, location and user; a
    // value kept beside the operation (its start, end, price group) or its line (the price before)
    // is an operation property under its key, a moment kept as round-trip text read as "yyyy-MM-dd HH:mm:ss".
    private const string PromotionsAndPriceChangesSql = @"SELECT o.Date AS DocDate, o.Acct AS DocNumber, o.ID AS ADCDocLineNumber, o.PartnerID AS PartnerID,
    {0}, COALESCE(l.Name, '') AS LocationName, COALESCE(g.Code, '') AS ItemCode, COALESCE(g.Name, '') AS ItemName, g.GroupID AS ItemGroupId,
    o.PriceOut AS OperationDetailPriceOut, COALESCE(u.Name, '') AS OperationsUserName
FROM operations o
    LEFT JOIN objects l ON l.ID = o.ObjectID
    LEFT JOIN goods g ON g.ID = o.GoodID
    LEFT JOIN users u ON u.ID = o.UserID
    LEFT JOIN operationproperties p1 ON p1.OperType = o.OperType AND p1.OperationNumber = o.Acct AND p1.PropertyKey = @key1
    LEFT JOIN operationproperties p2 ON {1} AND p2.PropertyKey = @key2
WHERE o.OperType = @type AND o.Acct > 0";

    private static string PropertyMoment(string property) => "REPLACE(SUBSTR(" + property + ".StringValue, 1, 19), 'T', ' ')";

    /// <summary>The promotions' lines with the promotion's start (ValueDate) and end (ValueDate2) and the item's promotion price.</summary>
    public DataQueryResult ReportPromotions(DataQuery query) =>
        ExecuteDataQuery(query, string.Format(PromotionsAndPriceChangesSql, PropertyMoment("p1") + " AS ValueDate, " + PropertyMoment("p2") + " AS ValueDate2",
            "p2.OperType = o.OperType AND p2.OperationNumber = o.Acct"),
            new DbParam("type", (int) OperationType.Promotion), new DbParam("key1", "PromotionStart"), new DbParam("key2", "PromotionEnd"));

    /// <summary>The price changes' lines with the changed price group (CurrencyID, retail when none is kept), the new price and the one before (OldPrice); a price change has no expiry.</summary>
    public DataQueryResult ReportPriceChanges(DataQuery query) =>
        ExecuteDataQuery(query, string.Format(PromotionsAndPriceChangesSql, "NULL AS ExpireDate, COALESCE(" + GetCastAsLongStatement("p1.StringValue") + ", 0) AS CurrencyID, CAST(p2.StringValue AS DECIMAL(18, 4)) AS OldPrice",
            "p2.OperType IS NULL AND p2.OperationNumber = o.ID"),
            new DbParam("type", (int) OperationType.PriceChange), new DbParam("key1", "PriceChangePriceGroup"), new DbParam("key2", "PriceChangeOldPrice"));

    // The revisions of the tables the POS terminals load: each row carries the revision (Nomrev) it
    // was last changed in, a table's revision is its highest, and a terminal is sent the rows newer
    // than the revision it holds; one at revision 0 holds nothing and is sent every row that is not deleted.
    public int MnrevGoodsGroups() => MaxRevision("goodsgroups");
    public int MnrevGoods(string projects) => MaxRevision("goods", "ProektID", projects);
    public int MnrevPartners() => MaxRevision("partners");
    public int MnrevInfKart() => MaxRevision("infkart");
    public int MnrevOperPos() => MaxRevision("operpos");
    public int MnrevPaymentMethod() => MaxRevision("paymenttypes");

    /// <summary>The highest revision of the goods' terminal prices, of the goods of the projects.</summary>
    public int MnrevCenaGoods(string projects)
    {
        var parameters = new List<DbParam>();
        return ExecuteScalar<int>("SELECT COALESCE(MAX(c.Nomrev), 0) FROM cenagoods c JOIN goods g ON g.ID = c.ID WHERE " +
            ProjectsFilter("g.ProektID", projects, parameters), parameters.ToArray());
    }

    public DataQueryResult IdInfKart(DataQuery query, uint revision) => RevisionIds(query, "infkart", revision);
    public DataQueryResult IdOpers(DataQuery query, uint revision) => RevisionIds(query, "operpos", revision);

    /// <summary>The terminal prices newer than the revision, of the goods of the projects: their ids and revisions.</summary>
    public DataQueryResult IdCenaGoods(DataQuery query, uint revision, string projects)
    {
        var parameters = new List<DbParam> { new DbParam("rev", (long) revision) };
        return IdsResult(query, "SELECT c.ID, c.Nomrev FROM cenagoods c JOIN goods g ON g.ID = c.ID WHERE (@rev = 0 OR c.Nomrev > @rev) AND " +
            ProjectsFilter("g.ProektID", projects, parameters) + " ORDER BY c.ID", parameters);
    }

    public List<T> GetAllPaymentMethods<T>() =>
        ExecuteList<T>("SELECT ID AS Id, Name, PaymentMethod AS BaseType, Nomrev FROM paymenttypes ORDER BY ID");

    private int MaxRevision(string table, string projectColumn = null, string projects = null)
    {
        var parameters = new List<DbParam>();
        return ExecuteScalar<int>($"SELECT COALESCE(MAX(Nomrev), 0) FROM {table} WHERE " +
            ProjectsFilter(projectColumn, projects, parameters), parameters.ToArray());
    }

    /// <summary>
    /// The rows of the table newer than the revision (deleted ones too, so that the terminal drops
    /// them), or at revision 0 those that are not deleted; of the projects where a column is given.
    /// </summary>
    private DataQueryResult RevisionIds(DataQuery query, string table, long revision, string projectColumn = null, string projects = null)
    {
        var parameters = new List<DbParam> { new DbParam("rev", revision) };
        return IdsResult(query, $"SELECT ID, Nomrev FROM {table} WHERE (@rev = 0 AND Deleted = 0 OR @rev > 0 AND Nomrev > @rev) AND " +
            ProjectsFilter(projectColumn, projects, parameters) + " ORDER BY ID", parameters);
    }

    private DataQueryResult IdsResult(DataQuery query, string sql, List<DbParam> parameters)
    {
        List<LazyTableDataRow> rows = ExecuteList<ObjectsContainer<int, int>>(sql, parameters.ToArray())
            .ConvertAll(row => new LazyTableDataRow(new object[] { row.Value1, row.Value2 }));
        return new DataQueryResult(query) {
            Columns = new[] { new ColumnInfo { Name = "ID" }, new ColumnInfo { Name = "Nomrev" } },
            Result = new LazyTableModel(() => rows)
        };
    }

    /// <summary>The column in the comma list of project numbers; no list, or no column, keeps every row.</summary>
    private static string ProjectsFilter(string column, string projects, List<DbParam> parameters)
    {
        if (column == null || string.IsNullOrEmpty(projects))
            return "1 = 1";

        string[] numbers = projects.Split(',');
        for (int i = 0; i < numbers.Length; i++)
            parameters.Add(new DbParam("project" + i, int.Parse(numbers[i])));
        return $"{column} IN ({string.Join(", ", numbers.Select((n, i) => "@project" + i))})";
    }
}
