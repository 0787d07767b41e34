/*
 * Keeps a local SQLite replica of the connected server database current on a background thread,
 * and can switch the application between the replica and the server. StartSync launches the
 * thread. It first copies rows that match a filter in an existing replica back to the server under
 * new ids (_SyncDatabase and _SyncOperationIds). It then repeatedly copies a fixed sequence of
 * tables from the server into the replica in 500-row chunks (_SyncTable), skipping tables whose
 * markers or modification dates show no change. The replica is named from a GUID kept in local
 * settings under a key built from the connection parameters and database name; LoadReplicaId,
 * IsReplicaDatabase, SwitchToDatabase and TryRestoreConnection all depend on that key format.
 * Shared static fields coordinate StartSync, StopSync, the thread and status listeners.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Licensing;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Sync.Common;
using SQLDataProvider = Warehouse.Data.SQL.DataProvider;
using SQLiteDataProvider = Warehouse.Data.SQLite.DataProvider;

internal static class DatabaseSyncManager
{
    /// <summary>
    /// Ten minutes (600000 ms), used as the pause after a successful pull and as the replica
    /// provider's command timeout.
    /// </summary>
    const int _WebClientLongTimeoutMilliseconds = 10 * 60 * 1000;
    /// <summary>
    /// One second, used as the starting retry backoff and as the pause between passes while the
    /// status is not Started.
    /// </summary>
    const int _WebClientShortTimeoutMilliseconds = 1000;
    /// <summary>
    /// Upper bound for the doubling backoff: 1000, 2000, ... 256000, then 512000 is cut to 300000.
    /// </summary>
    const int _MaxRetryWaitMilliseconds = 5 * 60 * 1000;

    /// <summary>
    /// Holds the status listeners; it changes only through the compare-and-swap loops below and is
    /// raised with a null sender.
    /// </summary>
    static EventHandler _DatabaseReplicaStatusChanged;

    /// <summary>
    /// StopSync signals it to wake whichever wait the thread is in. StartSync clears it before a
    /// new thread starts, so an old signal cannot end the new thread at once.
    /// </summary>
    static readonly AutoResetEvent _SyncThreadCancellation = new AutoResetEvent(false);
    static Thread _SyncThread = null;
    /// <summary>
    /// True once the thread has exited or StopSync has asked it to. StartSync checks this together
    /// with _SyncThread to decide whether a live thread exists.
    /// </summary>
    static bool _SyncThreadFinished = false;
    /// <summary>
    /// Count of consecutive failed passes; it picks the log severity and is reset to zero after a
    /// successful pull.
    /// </summary>
    static int _SyncThreadErrors = 0;
    static ConnectionMode _DatabaseReplicaStatus = ConnectionMode.Stopped;
    /// <summary>
    /// Current retry wait; it doubles after each failure and returns to the short timeout after a
    /// successful pull.
    /// </summary>
    static int _LoopWaitTimeoutMilliseconds = _WebClientShortTimeoutMilliseconds;
    /// <summary>
    /// True only while SwitchToDatabase runs, so that TryRestoreConnection refuses to switch back
    /// during the change.
    /// </summary>
    static bool _RestoringDatabase = false;

    /// <summary>
    /// Adds a handler without a lock. Each pass combines the handler into the list it last read and
    /// publishes the result only if the field still holds that list. Otherwise it retries with the
    /// newer list, so concurrent adds and removes are not lost.
    /// </summary>
    public static void AddStatusListener(EventHandler handler)
    {
        EventHandler currentHandlers = _DatabaseReplicaStatusChanged;
        EventHandler existingHandlers;
        do
        {
            existingHandlers = currentHandlers;
            EventHandler newHandlers = (EventHandler)EventHandler.Combine(existingHandlers, handler);
            // CompareExchange returns the value it found. The loop ends only when that value is
            // the list the new one was built from.
            currentHandlers = Interlocked.CompareExchange(ref _DatabaseReplicaStatusChanged, newHandlers, existingHandlers);
        }
        while ((object)currentHandlers != existingHandlers);
    }
    
    /// <summary>
    /// Same compare-and-swap loop as AddStatusListener. Removing a handler that is not subscribed
    /// leaves the list as it was.
    /// </summary>
    public static void RemoveStatusListener(EventHandler handler)
    {
        EventHandler currentHandlers = _DatabaseReplicaStatusChanged;
        EventHandler existingHandlers;
        do
        {
            existingHandlers = currentHandlers;
            EventHandler newHandlers = (EventHandler)EventHandler.Remove(existingHandlers, handler);
            currentHandlers = Interlocked.CompareExchange(ref _DatabaseReplicaStatusChanged, newHandlers, existingHandlers);
        }
        while ((object)currentHandlers != existingHandlers);
    }
    
    /// <summary>
    /// Returns the last value written by _SetDatabaseReplicaStatus, read without synchronisation.
    /// </summary>
    public static ConnectionMode GetState()
    {
        return _DatabaseReplicaStatus;
    }

    /// <summary>
    /// True only when the client adapter reports a replica id, a database is connected, it is not a
    /// local database and GdprHooks.IsServiceEnabled is false. A null adapter makes the id null, so
    /// the result is false.
    /// </summary>
    public static bool CanSyncReplica()
    {
        Guid? replicaId = ((IClientSyncAdapter)ClientSessionHelper.GetClientAdapter(null))?.GetReplicaId(false);
        return replicaId.HasValue
            && BusinessDomain.IsDatabaseConnected
            && !BusinessDomain.IsLocalDatabase
            && !GdprHooks.IsServiceEnabled();
    }
    
    public static bool HasReplicaId()
    {
        return LoadReplicaId().HasValue;
    }
    
    /// <summary>
    /// Creates and saves a new GUID only when none is stored for the current connection. An
    /// existing id is kept, so the replica database name stays the same across runs.
    /// </summary>
    public static void EnsureReplicaId()
    {
        Guid? replicaId = LoadReplicaId();
        if (replicaId != null)
            return;

        replicaId = Guid.NewGuid();
        _SetReplicaId(replicaId);
        BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678095754), StringResources.GetString(-1678095776), null);
    }

    /// <summary>
    /// Drops the replica database for the stored id, if it exists, and then removes the id from
    /// local settings. It does nothing when no id is stored.
    /// </summary>
    public static void ResetReplica()
    {
        Guid? replicaId = LoadReplicaId();
        if (replicaId == null)
            return;

        string databaseReplicaName  = _GetDatabaseReplicaName(replicaId);
        var dataProvider = _CreateSQLiteDataProvider();

        if (dataProvider.CheckDatabaseExists(databaseReplicaName))
            dataProvider.DropDatabase(databaseReplicaName);
        
        _SetReplicaId(null);
        BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678095754), StringResources.GetString(-1678095786), null);
    }
    
    /// <summary>
    /// Does nothing while a thread exists that has not finished. Otherwise it prepares the shared
    /// state and starts a new sync thread.
    /// </summary>
    public static void StartSync()
    {
        if (_SyncThread != null && !_SyncThreadFinished)
            return;

        // Waits for a previous, finished thread to exit completely before the shared flags are
        // reset for the new one.
        _SyncThread?.Join();
        _SyncThreadFinished = false;
        _SyncThreadCancellation.Reset();

        // The status is set before the thread starts, so WaitForState sees TryingConnect. The
        // first pull in _SyncTable also reads this status to force copying tables whose markers
        // already match.
        _SetDatabaseReplicaStatus(ConnectionMode.TryingConnect);
        // A new Thread is a foreground thread by default, so it keeps running until one of its
        // exit paths ends it.
        _SyncThread = new Thread(_SynchronizeReplicaThreadFunction){Name = StringResources.GetString(-1678095801)};
        _SyncThread.Start();
    }

    /// <summary>
    /// Sets the finished flag before signalling, so the thread sees the request whether it wakes
    /// from a wait or reaches the check at the top of its loop. Join then blocks until the thread
    /// exits. A second call returns early.
    /// </summary>
    public static void StopSync()
    {
        if (_SyncThreadFinished)
            return;

        _SyncThreadFinished = true;
        _SyncThreadCancellation.Set();
        _SyncThread?.Join();
    }

    /// <summary>
    /// Polls every 50 ms for at most 5 seconds while the status is TryingConnect. It returns
    /// whatever status holds then, which may still be TryingConnect.
    /// </summary>
    public static ConnectionMode WaitForState()
    {
        DateTime limit = DateTime.Now.AddSeconds(5);
        while (_DatabaseReplicaStatus == ConnectionMode.TryingConnect && limit > DateTime.Now)
            Thread.Sleep(50);

        return _DatabaseReplicaStatus;
    }

    /// <summary>
    /// The outer loop restarts the whole procedure after any exception, after a backoff wait. It
    /// ends on a stop request, on a provider that is not the SQL one, when no replica id is stored,
    /// or when the inner loop sees cancellation.
    /// </summary>
    static void _SynchronizeReplicaThreadFunction()
    {
        while (true)
        {
            // Don't connect if database is not connected, unless thread is asked to stop
            if (!BusinessDomain.IsDatabaseConnected && !_SyncThreadFinished)
            {
                // A one-second wait that StopSync can cut short. When the flag is set, the next
                // pass skips this branch and reaches the exit below.
                _SyncThreadCancellation.WaitOne(1000);
                continue;
            }

            // The cast yields null for any provider that is not the SQL server provider, such as
            // the replica itself, and the thread then stops.
            var mainDataProvider = BusinessDomain.DataAccessProvider as SQLDataProvider;

            if (_SyncThreadFinished || mainDataProvider == null)
            {
                _SetDatabaseReplicaStatus(ConnectionMode.Stopped);
                _SyncThreadFinished = true;
                return;
            }

            try
            {
                Guid? replicaId = LoadReplicaId();
                if (replicaId == null)
                {
                    // Without a stored id there is nothing to sync. The status reports that SQLite
                    // is not supported when the connected database is itself a replica, and
                    // Stopped otherwise.
                    _SetDatabaseReplicaStatus(IsReplicaDatabase(mainDataProvider) ? ConnectionMode.ErrorSQLiteNotSupported : ConnectionMode.Stopped);
                    _SyncThreadFinished = true;
                    break;
                }

                string databaseReplicaName = _GetDatabaseReplicaName(replicaId);
                var databaseReplica = _CreateSQLiteDataProvider();

                // If replica doesn't exist, create all data structures now.
                if (!databaseReplica.CheckDatabaseExists(databaseReplicaName))
                {
                    // A newly created replica has no rows to send back, so the push to the server
                    // is skipped.
                    databaseReplica.CreateDatabase(databaseReplicaName);
                    databaseReplica.Database = databaseReplicaName;
                }
                else
                {
                    databaseReplica.Database = databaseReplicaName;
                    // For an existing replica, the compatibility check runs first. Then rows
                    // matching the filters are copied from the replica to the server, before the
                    // pull below rewrites the replica's tables.
                    databaseReplica.CheckCompatible(databaseReplica.ProviderVersion, null);
                    _SyncDatabase(databaseReplica, mainDataProvider);
                }

                // Each pass of this loop is one full pull. The wait is ten minutes after a
                // successful pull and one second otherwise, and it returns true, ending the loop,
                // once StopSync signals.
                do
                {
                    WarehouseLicenseConsumer license = WarehouseLicenseConsumer.GetInstance();
                    // With no valid license, the status becomes ErrorLicense and the pull is
                    // retried every second. This does not count as an error.
                    if (license == null || license.Status != LicenseConsumerStatus.Valid)
                    {
                        _SetDatabaseReplicaStatus(ConnectionMode.ErrorLicense);
                    }
                    else
                    {
                        BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678095754), StringResources.GetString(-1678095825), null);
                        // One key column and one modification column are shared by every table
                        // copied below.
                        string keyColumn = StringResources.GetString(-1678095848);
                        string modifiedColumn = StringResources.GetString(-1678095630);

                        // The tables are copied in this fixed order, each through _SyncTable. The
                        // entity type sets the marker key, and the last argument enables
                        // date-based incremental copying where one is given.
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050324), mainDataProvider.ConfigurationDefaultFields, keyColumn, StringResources.GetString(-1678095869) + (-100).ToString(), typeof(ConfigEntry), null);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050981), mainDataProvider.ItemsGroupDefaultFields, keyColumn, null, typeof(ItemsGroup), null);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050568), mainDataProvider.ItemDefaultFields, keyColumn, null, typeof(Item), modifiedColumn);
                        // The two link tables that follow are copied only when the tag table call
                        // returns true, meaning it copied rows. They pass no entity type and no
                        // date column, so each time they run they are cleared and fully recopied.
                        if (_SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050923), mainDataProvider.ItemsTagDefaultFields, keyColumn, null, typeof(ItemsTag), null))
                        {
                            // This overload takes a ready-made field list string instead of
                            // DbField values.
                            _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051227), StringResources.GetString(-1678095633), keyColumn, null, null, null);
                            _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050837), StringResources.GetString(-1678095668), keyColumn, null, null, null);
                        }
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051019), mainDataProvider.ItemImageDefaultFields, keyColumn, null, typeof(ItemImage), modifiedColumn);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050819), mainDataProvider.ItemPropertyDefaultFields, keyColumn, null, typeof(ItemProperty), modifiedColumn);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050636), mainDataProvider.LocationsGroupDefaultFields, keyColumn, null, typeof(LocationsGroup), null);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678056596), mainDataProvider.LocationDefaultFields, keyColumn, null, typeof(Location), null);
                        if (_SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051033), mainDataProvider.LocationsTagDefaultFields, keyColumn, null, typeof(LocationsTag), null))
                        {
                            _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051103), StringResources.GetString(-1678095699), keyColumn, null, null, null);
                            _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051319), StringResources.GetString(-1678095668), keyColumn, null, null, null);
                        }
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050600), mainDataProvider.LocationImageDefaultFields, keyColumn, null, typeof(LocationImage), modifiedColumn);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051311), mainDataProvider.LocationPropertyDefaultFields, keyColumn, null, typeof(LocationsProperty), modifiedColumn);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051249), mainDataProvider.PartnersGroupDefaultFields, keyColumn, null, typeof(PartnersGroup), null);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678080132), mainDataProvider.PartnerDefaultFields, keyColumn, null, typeof(Partner), modifiedColumn);
                        if (_SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050660), mainDataProvider.PartnersTagDefaultFields, keyColumn, null, typeof(PartnersTag), null))
                        {
                            _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678080147), StringResources.GetString(-1678095731), keyColumn, null, null, null);
                            _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051149), StringResources.GetString(-1678095668), keyColumn, null, null, null);
                        }
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051248), mainDataProvider.PartnerImageDefaultFields, keyColumn, null, typeof(PartnerImage), modifiedColumn);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051112), mainDataProvider.PartnerPropertyDefaultFields, keyColumn, null, typeof(PartnerProperty), modifiedColumn);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050985), mainDataProvider.UserDefaultFields, keyColumn, null, typeof(User), null);
                        if (_SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050939), mainDataProvider.UsersTagDefaultFields, keyColumn, null, typeof(UsersTag), null))
                        {
                            _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051270), StringResources.GetString(-1678096033), keyColumn, null, null, null);
                            _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050881), StringResources.GetString(-1678095668), keyColumn, null, null, null);
                        }
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051055), mainDataProvider.UserImageDefaultFields, keyColumn, null, typeof(UserImage), modifiedColumn);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678096067), mainDataProvider.CurrencyDefaultFields, keyColumn, null, typeof(Currency), null);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051211), mainDataProvider.VATGroupDefaultFields, keyColumn, null, typeof(VATGroup), null);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050950), mainDataProvider.WorkstationDefaultFields, keyColumn, null, typeof(Workstation), null);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678051187), mainDataProvider.PriceRulesDefaultFields, keyColumn, null, typeof(PriceRule), null);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678050679), mainDataProvider.PaymentTypeDefaultFields, keyColumn, null, typeof(PaymentType), null);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678095879), mainDataProvider.PaymentAccountDefaultFields, keyColumn, null, typeof(PaymentAccount), null);

                        // The operation type codes 105, 1105 and 2105 are formatted with the
                        // invariant culture and joined into one filter, which is used by both
                        // operation tables.
                        string[] excludedOperationTypes = new[] { 105, 1105, 2105 }.Select(c => c.ToString(CultureInfo.InvariantCulture)).ToArray();
                        // Both operation calls pass typeof(Promotion), so they read and write the
                        // same marker key.
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678049349), mainDataProvider.OperationDefaultFields, keyColumn,
                            StringResources.GetString(-1678095958) + String.Join(StringResources.GetString(-1678050423), excludedOperationTypes) + StringResources.GetString(-1678095994), typeof(Promotion), modifiedColumn);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678096259), mainDataProvider.OperationPropertyDefaultFields, keyColumn,
                            StringResources.GetString(-1678095958) + String.Join(StringResources.GetString(-1678050423), excludedOperationTypes) + StringResources.GetString(-1678095994), typeof(Promotion), modifiedColumn);
                        _SyncTable(mainDataProvider, databaseReplica, StringResources.GetString(-1678049319), mainDataProvider.CustomConfigDefaultFields, keyColumn, null, typeof(CustomConfig), modifiedColumn);
                        // When a current workstation exists, it is applied to the replica provider
                        // after the tables are copied.
                        BusinessDomain.CurrentWorkstation?.SetAsCurrent(databaseReplica);
                        // A successful pull marks the replica Started and resets the failure count
                        // and the backoff to their starting values.
                        _SetDatabaseReplicaStatus(ConnectionMode.Started);
                        _SyncThreadErrors = 0;
                        _LoopWaitTimeoutMilliseconds = _WebClientShortTimeoutMilliseconds;
                    }

                    // Wait next iteration or cancellation
                }
                while (!_SyncThreadCancellation.WaitOne(_DatabaseReplicaStatus == ConnectionMode.Started ? _WebClientLongTimeoutMilliseconds : _WebClientShortTimeoutMilliseconds));

                // This point is reached only when the wait above reports cancellation. The thread
                // marks itself finished and leaves the outer loop.
                _SetDatabaseReplicaStatus(ConnectionMode.Stopped);
                _SyncThreadFinished = true;
                break;
            }
            catch (DbConnectionLostException ex)
            {
                // Only a lost connection changes the status. Other exceptions leave it as it was,
                // for example TryingConnect or Started.
                _SetDatabaseReplicaStatus(ConnectionMode.ConnectionLost);
                _SyncThreadErrors++;
                // The first failure and every tenth one are logged as ConfigurationError, and the
                // rest as ExternalProblem. For example, failures 1, 10 and 20 are
                // ConfigurationError, and failures 2 to 9 are ExternalProblem.
                if (_SyncThreadErrors == 1 || _SyncThreadErrors % 10 == 0)
                    ErrorHandling.LogException(ex, StringResources.GetString(-1678096298) + _SyncThreadErrors.ToString() + StringResources.GetString(-1678071500), ErrorSeverity.ConfigurationError);
                else
                    ErrorHandling.LogException(ex, StringResources.GetString(-1678096298) + _SyncThreadErrors.ToString() + StringResources.GetString(-1678071500), ErrorSeverity.ExternalProblem);
                // StopSync can interrupt this backoff. Because the flag is already set, the top of
                // the loop then exits.
                _SyncThreadCancellation.WaitOne(_LoopWaitTimeoutMilliseconds);
                _LoopWaitTimeoutMilliseconds = Math.Min(_LoopWaitTimeoutMilliseconds * 2, _MaxRetryWaitMilliseconds);
            }
            catch (Exception ex)
            {
                // Any other exception counts toward the same failure counter and backoff as a lost
                // connection.
                _SyncThreadErrors++;
                if (_SyncThreadErrors == 1 || _SyncThreadErrors % 10 == 0)
                    ErrorHandling.LogException(ex, StringResources.GetString(-1678096327) + _SyncThreadErrors.ToString() + StringResources.GetString(-1678071500), ErrorSeverity.ConfigurationError);
                else
                    ErrorHandling.LogException(ex, StringResources.GetString(-1678096327) + _SyncThreadErrors.ToString() + StringResources.GetString(-1678071500), ErrorSeverity.ExternalProblem);
                _SyncThreadCancellation.WaitOne(_LoopWaitTimeoutMilliseconds);
                _LoopWaitTimeoutMilliseconds = Math.Min(_LoopWaitTimeoutMilliseconds * 2, _MaxRetryWaitMilliseconds);
            }
        }
    }

    /// <summary>
    /// The handlers run on the calling thread, which is either the sync thread or the thread that
    /// called StartSync.
    /// </summary>
    static void _SetDatabaseReplicaStatus(ConnectionMode value)
    {
        // Avoid raising events when the value is not actually changing
        if (_DatabaseReplicaStatus == value)
            return;

        _DatabaseReplicaStatus = value;
        _DatabaseReplicaStatusChanged?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>
    /// Builds a SQLite provider with an empty server, zero port and empty credentials. It copies
    /// the connect timeout and purchase currency precision from the current settings and uses the
    /// long timeout for commands. If TryConnect throws, the exception is logged and null is
    /// returned.
    /// </summary>
    static SQLiteDataProvider _CreateSQLiteDataProvider()
    {
        DataProvider dataAccessProvider = BusinessDomain.DataAccessProvider;
        ConfigurationHolder config = BusinessDomain.AppConfiguration;
        var replicaDataProvider = DataProvider.CreateProvider(typeof(SQLiteDataProvider).FullName, Translator.GetHelper(), String.Empty, 0U, String.Empty, String.Empty);
        replicaDataProvider.ConnectTimeout = dataAccessProvider.ConnectTimeout;
        replicaDataProvider.CommandTimeout = _WebClientLongTimeoutMilliseconds;
        replicaDataProvider.PurchaseCurrencyPrecision = config.PurchaseCurrencyPrecision;
        try
        {
            replicaDataProvider.TryConnect();
            return (SQLiteDataProvider)replicaDataProvider;
        }
        catch (Exception ex)
        {
            ErrorHandling.LogException(ex);
            return null;
        }
    }

    /// <summary>
    /// Opens a transaction on the replica and, inside it, one on the server. The operations table
    /// goes first. The property, receipt and internal log tables are sent only when operations were
    /// copied, each rewritten with the old-to-new id map. The server transaction is completed
    /// before the replica one, and an exception skips both Complete calls before the finally blocks
    /// dispose them.
    /// </summary>
    static void _SyncDatabase(SQLDataProvider databaseReplica, SQLDataProvider mainDataProvider)
    {
        var replicaTransaction = new DbTransaction(databaseReplica, IsolationLevel.ReadCommitted);
        try
        {
            var masterTransaction = new DbTransaction(mainDataProvider, IsolationLevel.ReadCommitted);
            try
            {
                Dictionary<long, long> replicaOperationIds;
                // The first call fills replicaOperationIds. The lambdas below capture that map and
                // use it to rewrite references in the dependent rows.
                if (_SyncOperationIds(databaseReplica, mainDataProvider, StringResources.GetString(-1678049349), databaseReplica.OperationDefaultFields, out replicaOperationIds, StringResources.GetString(-1678095848), StringResources.GetString(-1678096357), null))
                {
                    _SyncOperationIds(databaseReplica, mainDataProvider, StringResources.GetString(-1678096259), databaseReplica.OperationPropertyDefaultFields, out _, StringResources.GetString(-1678095848), StringResources.GetString(-1678096357), p => _RemapOperationPropertyParams(p, replicaOperationIds));
                    _SyncOperationIds(databaseReplica, mainDataProvider, StringResources.GetString(-1678096373), databaseReplica.ECRReceiptDefaultFields, out _, StringResources.GetString(-1678095848), StringResources.GetString(-1678096155), p => _RemapReceiptParams(p, replicaOperationIds));
                    _SyncOperationIds(databaseReplica, mainDataProvider, StringResources.GetString(-1678050810), databaseReplica.InternalLogDefaultFields, out _, StringResources.GetString(-1678095848), StringResources.GetString(-1678096172), p => _RemapInternalLogParams(p, replicaOperationIds));
                }
                masterTransaction.Complete();
                replicaTransaction.Complete();
            }
            finally
            {
                masterTransaction.Dispose();
            }
        }
        finally
        {
            replicaTransaction.Dispose();
        }
    }
    
    /// <summary>
    /// Moves rows that match the filter from one provider to another under new keys. It first
    /// counts matching rows and returns false when there are none. Otherwise it reads chunks of 500
    /// after a key checkpoint. Each row is inserted without its key, the generated key is recorded
    /// in the map, and the source row is deleted. It returns true after the last chunk.
    /// </summary>
    static bool _SyncOperationIds(SQLDataProvider fromDataProvider, SQLDataProvider toDataProvider, string tableName, DbField[] sourceTableFields, out Dictionary<long, long> replicaOperationIds, string keyFieldName, string filter, Action<List<DbParam>> specializedConversion)
    {
        // The map is always assigned, so callers get an empty map even on the early return.
        replicaOperationIds = new Dictionary<long, long>();

        // Check if all data is up to date
        long numOperationsToSync = fromDataProvider.ExecuteScalar<long>(
            StringResources.GetString(-1678096183) + tableName + StringResources.GetString(-1678096212) + filter);
        if (numOperationsToSync == 0)
            return false;

        var sourceTableFieldNames = sourceTableFields
            .Select(f => fromDataProvider.FieldsTable.GetFieldName(f))
            .ToList();
        string sourceTableFieldList = String.Join(StringResources.GetString(-1678050423), sourceTableFieldNames);
        // The key column is left out of the insert list, so the destination assigns a new key to
        // each row.
        string destinationTableFieldList = String.Join(StringResources.GetString(-1678050423), sourceTableFieldNames.Where(c => c != keyFieldName));

        // Perform copy by chunks of 500 records
        string lastCheckpoint = null;
        while (true)
        {
            // The first chunk uses a fixed fragment. Later chunks compare the key with the
            // checkpoint parameter added below.
            string copyCommand = String.Format(StringResources.GetString(-1678096227),
                tableName,
                String.IsNullOrEmpty(lastCheckpoint) ? StringResources.GetString(-1678092449) : keyFieldName + StringResources.GetString(-1678050537),
                500,
                sourceTableFieldList,
                String.IsNullOrEmpty(filter) ? String.Empty : StringResources.GetString(-1678092479) + filter + StringResources.GetString(-1678071500),
                keyFieldName);

            List<DbParam> getParams = new List<DbParam>();
            if (!String.IsNullOrEmpty(lastCheckpoint))
                getParams.Add(new DbParam(StringResources.GetString(-1678058327), lastCheckpoint));

            var rows = new List<List<DbParam>>();
            // Set from the first row's column names. It stays -1 only when a chunk returns no
            // rows.
            int keyIndex = -1;
            using (IDataReader reader = fromDataProvider.ExecuteReader(copyCommand, getParams.ToArray()))
            {
                var fieldNames = new List<string>();
                object[] fieldValues = null;
                while (reader.Read())
                {
                    // Update fields
                    if (fieldNames.Count == 0)
                    {
                        // Column names are read once per chunk. A GetName failure is logged and
                        // the loop continues with the next column.
                        for (int ix = 0; ix < reader.FieldCount; ix ++)
                        {
                            try
                            {
                                fieldNames.Add(reader.GetName(ix));
                            }
                            catch (Exception ex)
                            {
                                ErrorHandling.LogException(ex);
                            }
                        }
                        keyIndex = fieldNames.IndexOf(keyFieldName);
                    }
                    if (fieldValues == null)
                        fieldValues = new object[reader.FieldCount];
                    try
                    {
                        reader.GetValues(fieldValues);
                    }
                    catch (Exception ex)
                    {
                        ErrorHandling.LogException(ex);
                    }
                    rows.Add(fieldNames.Select((f, ix) => new DbParam(f, fieldValues[ix])).ToList());
                }
            }

            // Get next checkpoint
            if (rows.Count == 0)
                break;
            // The last row's key, as a string, becomes the checkpoint for the next chunk.
            string nextCheckpoint = rows[rows.Count - 1].First(p => p.ParameterName == keyFieldName).Value.ToString();

            // Copy data to destination database
            foreach (var row in rows)
            {
                // The key is taken out of the row so that the row matches
                // destinationTableFieldList.
                DbParam keyParam = row[keyIndex];
                row.RemoveAt(keyIndex);
                // The remapper, when given, replaces operation ids in the row with the server ids
                // recorded earlier.
                specializedConversion?.Invoke(row);

                // Rows are inserted one at a time, so that GetLastAutoId returns the key of this
                // row.
                toDataProvider.BulkInsert(tableName, destinationTableFieldList, new List<List<DbParam>> { row }, String.Empty);

                long newKey = toDataProvider.GetLastAutoId();
                // For example, if replica key 7 is inserted on the server as 1523, the map gains 7
                // → 1523.
                replicaOperationIds[(long)keyParam.Value] = newKey;

                // The copied row is deleted from the source by its original key. Once the whole
                // transaction completes, no copied row stays behind in the replica.
                fromDataProvider.ExecuteNonQuery(StringResources.GetString(-1678092492) + tableName + StringResources.GetString(-1678050527) + keyFieldName + StringResources.GetString(-1678092511) + fromDataProvider.FieldsTable.GetParameterName(keyParam.ParameterName), keyParam);
            }

            // Check finish condition
            if (rows.Count < 500)
                break;
            else
                lastCheckpoint = nextCheckpoint;
        }
        return true;
    }

    /// <summary>
    /// Converts the DbField array into a separated list of source column names and the entity type
    /// into its Name, then delegates.
    /// </summary>
    static bool _SyncTable(DataProvider fromDataProvider, DataProvider toDataProvider, string sourceTableName, DbField[] sourceTableFields, string keyColumn, string syncFilter, Type overridenWarehouseEntityType, string modificationDateField)
    {
        string sourceTableFieldList = String.Join(StringResources.GetString(-1678050423), sourceTableFields.Select(f => fromDataProvider.FieldsTable.GetFieldName(f)));
        return _SyncTable(fromDataProvider, toDataProvider, sourceTableName, sourceTableFieldList, keyColumn, syncFilter, overridenWarehouseEntityType != null ? overridenWarehouseEntityType.Name : null, modificationDateField);
    }
    
    /// <summary>
    /// The entity type name makes up the marker key. When both sides hold the same non-null marker
    /// and this is not the first pass, the table is skipped. Equal markers that are null, or seen
    /// on the first pass, are renewed after copying, and differing markers are copied to the
    /// replica. A date column allows copying only newer rows. Otherwise the destination rows that
    /// match the filter are deleted and all matching rows are recopied. The method returns true
    /// only when rows were copied.
    /// </summary>
    static bool _SyncTable(DataProvider fromDataProvider, DataProvider toDataProvider, string sourceTableName, string sourceTableFieldNames, string keyColumn, string syncFilter, string overridenWarehouseEntityType, string modificationDateField)
    {
        string configKey = StringResources.GetString(-1678092501) + overridenWarehouseEntityType;
        string syncMarker = null;
        bool renewSyncMarker = false;

        using (var asyncHelper = new AsyncDataHelper())
        {
            if (overridenWarehouseEntityType != null)
            {
                syncMarker = fromDataProvider.GetLocalConfigByKey(configKey);
                string replicaSyncMarker = toDataProvider.GetLocalConfigByKey(configKey);
                // Two null markers also count as equal, so a table that has never been marked is
                // copied and then given a new marker.
                if (syncMarker == replicaSyncMarker)
                {
                    if (syncMarker != null && _DatabaseReplicaStatus != ConnectionMode.TryingConnect)
                        return false;

                    renewSyncMarker = true;
                }
            }

            // Compute the filter
            DbParam[] filterParams = Array.Empty<DbParam>();
            string filterSyntax = String.IsNullOrEmpty(syncFilter) ? String.Empty : StringResources.GetString(-1678050527) + syncFilter;
            bool clearDestination = true;
            if (!String.IsNullOrWhiteSpace(modificationDateField))
            {
                DateTime sourceDate = fromDataProvider.ExecuteScalar<DateTime>(StringResources.GetString(-1678092537) + modificationDateField + StringResources.GetString(-1678092303) + sourceTableName + StringResources.GetString(-1678092314) + filterSyntax);
                DateTime replicaDate = toDataProvider.ExecuteScalar<DateTime>(StringResources.GetString(-1678092537) + modificationDateField + StringResources.GetString(-1678092303) + sourceTableName + StringResources.GetString(-1678092314) + filterSyntax);
                // Equal dates skip the table only when the year is later than 2000, so a value
                // such as DateTime.MinValue on both sides never counts as up to date.
                if (sourceDate == replicaDate && sourceDate.Year > 2000)
                    return false;

                // When the source is newer, the filter is extended with the modification column
                // and the replica's date as a parameter, and the destination is not cleared. When
                // the replica's date is equal or later, the full clear and copy below runs.
                if (sourceDate > replicaDate)
                {
                    if (filterSyntax.Length == 0)
                        filterSyntax = StringResources.GetString(-1678050527);
                    else
                        filterSyntax += StringResources.GetString(-1678092306);
                    filterSyntax = filterSyntax + modificationDateField + StringResources.GetString(-1678092334);
                    filterParams = new[] { new DbParam(StringResources.GetString(-1678092341), replicaDate) };
                    clearDestination = false;
                }
            }

            // The destination rows that match the filter are deleted before a full copy, so rows
            // removed at the source do not remain.
            if (clearDestination)
                toDataProvider.ExecuteNonQuery(StringResources.GetString(-1678050703) + sourceTableName + StringResources.GetString(-1678092314) + filterSyntax, filterParams);

            // Check if all data is up at date
            if (fromDataProvider.ExecuteScalar<long>(StringResources.GetString(-1678096183) + sourceTableName + StringResources.GetString(-1678092314) + filterSyntax, filterParams) == 0)
                return false;

            // Copy data by chunks of 500 records
            string lastCheckpoint = null;
            while (true)
            {
                // Get the next chunk of records after the last checkpoint
                var copyCommand = String.Format(StringResources.GetString(-1678092377),
                    sourceTableName,
                    String.IsNullOrEmpty(lastCheckpoint) ? StringResources.GetString(-1678092449) : keyColumn + StringResources.GetString(-1678050537),
                    keyColumn,
                    500,
                    sourceTableFieldNames,
                    String.IsNullOrEmpty(syncFilter) ? String.Empty : StringResources.GetString(-1678092479) + syncFilter + StringResources.GetString(-1678071500));
                List<DbParam> getParams = new List<DbParam>();
                // The date parameter, when there is one, is passed to each chunk query along with
                // the checkpoint.
                if (filterParams.Length != 0)
                    getParams.AddRange(filterParams);
                if (!String.IsNullOrEmpty(lastCheckpoint))
                    getParams.Add(new DbParam(StringResources.GetString(-1678058327), lastCheckpoint));
                var rows = new List<List<DbParam>>();
                // Collects this chunk's key values, so the write can delete existing copies of
                // these rows before inserting them again.
                var checkpoints = new List<object>();
                using (IDataReader reader = fromDataProvider.ExecuteReader(copyCommand, getParams.ToArray()))
                {
                    // Copy data to replica
                    List<string> fieldNames = new List<string>();
                    object[] fieldValues = null;
                    while (reader.Read())
                    {
                        // Update fields
                        if (fieldNames.Count == 0)
                        {
                            for (int fieldIndex = 0; fieldIndex < reader.FieldCount; fieldIndex ++)
                            {
                                try
                                {
                                    fieldNames.Add(reader.GetName(fieldIndex));
                                }
                                catch (Exception ex)
                                {
                                    ErrorHandling.LogException(ex);
                                }
                            }
                        }
                        if (fieldValues == null)
                            fieldValues = new object[reader.FieldCount];
                        try
                        {
                            reader.GetValues(fieldValues);
                        }
                        catch (Exception ex)
                        {
                            ErrorHandling.LogException(ex);
                        }
                        rows.Add(fieldNames.Select((f, ix) => new DbParam(f, fieldValues[ix])).ToList());
                        // Records the key of each row in the chunk for the delete step.
                        checkpoints.Add(fieldValues[fieldNames.IndexOf(keyColumn)]);
                    }
                }
                // Get next checkpoint
                if (rows.Count == 0)
                    break;
                // The last row's key becomes the lower bound of the next chunk.
                string nextCheckpoint = rows[rows.Count - 1].First(p => p.ParameterName == keyColumn).Value.ToString();

                // Copy data to destination database
                asyncHelper.StartAsyncCommand(() =>
                {
                    var replicaTransaction = new DbTransaction(toDataProvider, IsolationLevel.ReadCommitted);
                    try
                    {
                        // Explicit key inserts are switched on only for the delete and insert, so
                        // the replica keeps the source keys. The whole chunk is written in one
                        // transaction.
                        toDataProvider.EnableIdInsert(sourceTableName);
                        // Deleting by key and then inserting replaces rows already present, which
                        // incremental copies need.
                        toDataProvider.BulkDelete(sourceTableName, keyColumn, checkpoints, String.Empty);
                        toDataProvider.BulkInsert(sourceTableName, sourceTableFieldNames, rows, String.Empty);
                        toDataProvider.DisableIdInsert(sourceTableName);
                        replicaTransaction.Complete();
                    }
                    finally
                    {
                        replicaTransaction.Dispose();
                    }
                });

                // Check finish condition
                if (rows.Count < 500)
                {
                    break;
                }
                else
                {
                    lastCheckpoint = nextCheckpoint;
                }
            }

            // Waits without a time limit for every queued chunk write, so the markers below are
            // written only after the data.
            asyncHelper.WaitAsyncCommandFinished(-1);
            // For example, with two equal null markers, a new random value such as "98765" is
            // written to both sides. With a source marker of "123" against "456", the replica
            // becomes "123", and the next pass skips the table unless it is the first pass.
            if (overridenWarehouseEntityType != null && renewSyncMarker)
            {
                syncMarker = new Random().Next().ToString(CultureInfo.InvariantCulture);
                fromDataProvider.SetLocalConfig(configKey, syncMarker);
                toDataProvider.SetLocalConfig(configKey, syncMarker);
            }
            else if (syncMarker != null)
            {
                toDataProvider.SetLocalConfig(configKey, syncMarker);
            }
            return true;
        }
    }

    /// <summary>
    /// Rewrites the id of an operation property row to the server id, keeping its sign: -7 with 7 →
    /// 1523 becomes -1523. Only when the key parameter equals a specific value is the owner also
    /// remapped by its absolute value, without the sign: -7 becomes 1523. Ids missing from the map
    /// stay as they were.
    /// </summary>
    static void _RemapOperationPropertyParams(List<DbParam> p, Dictionary<long, long> operationIds)
    {
        var paramId = p.FirstOrDefault(c => c.ParameterName == StringResources.GetString(-1678095582));
        if (paramId == null || paramId.Value == null || paramId.Value == DBNull.Value)
            return;

        long id = Convert.ToInt64(paramId.Value);
        int sign = Math.Sign(id);
        long newId;
        if (operationIds.TryGetValue(Math.Abs(id), out newId))
            paramId.Value = newId * sign;

        var paramKey = p.FirstOrDefault(c => c.ParameterName == StringResources.GetString(-1678073183));
        if (paramKey?.Value?.ToString() != StringResources.GetString(-1678095606))
            return;

        var paramOwner = p.FirstOrDefault(c => c.ParameterName == StringResources.GetString(-1678056577));
        if (paramOwner == null || paramOwner.Value == null || paramOwner.Value == DBNull.Value)
            return;

        id = Convert.ToInt64(paramOwner.Value);
        if (operationIds.TryGetValue(Math.Abs(id), out newId))
            paramOwner.Value = newId;
    }

    /// <summary>
    /// The stored value v refers to operation -v - 10. For example, v = -17 gives id 7; with 7 →
    /// 1523 it is rewritten to -1523 - 10 = -1533.
    /// </summary>
    static void _RemapReceiptParams(List<DbParam> p, Dictionary<long, long> operationIds)
    {
        var paramID = p.FirstOrDefault(c => c.ParameterName == StringResources.GetString(-1678095597));
        if (paramID?.Value == null || paramID.Value == DBNull.Value)
            return;

        long id = -Convert.ToInt64(paramID.Value) - 10;
        if (operationIds.TryGetValue(id, out long newId))
            paramID.Value = -newId - 10;
    }

    /// <summary>
    /// First throws when the value parameter is missing, which aborts the whole push in
    /// _SyncDatabase. When the pattern matches and its named group maps to a server id, every match
    /// of the replacement pattern is rewritten to include the new id.
    /// </summary>
    static void _RemapInternalLogParams(List<DbParam> p, Dictionary<long, long> operationIds)
    {
        var paramValue = p.First(c => c.ParameterName == StringResources.GetString(-1678095612));
        string valueString = Convert.ToString(paramValue.Value);
        var match = Regex.Match(valueString, StringResources.GetString(-1678095378));
        if (!match.Success)
            return;

        long id = Convert.ToInt64(match.Groups[StringResources.GetString(-1678095435)].Value);
        if (!operationIds.TryGetValue(id, out long newId))
            return;

        var replacement = Regex.Replace(valueString, StringResources.GetString(-1678095430), StringResources.GetString(-1678095483) + newId.ToString(CultureInfo.InvariantCulture) + StringResources.GetString(-1678095473));
        paramValue.Value = replacement;
    }

    /// <summary>
    /// Builds the prefix of the local setting key that stores the replica id: a fixed start, then
    /// provider type, server, port, user and encrypted password, each followed by ':'. Fields the
    /// provider does not use stay empty. When no provider is active, one is created from the
    /// configuration. TryRestoreConnection splits the full key on ':' and reads these values, plus
    /// the database name, from positions 1 to 6.
    /// </summary>
    static string GetParametersString()
    {
        var config = BusinessDomain.AppConfiguration;
        var dataAccessProvider = BusinessDomain.DataAccessProvider ?? DataProvider.CreateProvider(config.DbProvider, Translator.GetHelper(), config.DbServer, config.DbServerPort, config.DbUser, config.DbPassword);
        var stringBuilder = new StringBuilder(StringResources.GetString(-1678092703));
        stringBuilder.Append(dataAccessProvider.TypeName);
        stringBuilder.Append(':');
        if (dataAccessProvider.UsesServer)
        {
            stringBuilder.Append(dataAccessProvider.Server);
        }
        stringBuilder.Append(':');
        if (dataAccessProvider.UsesServerPort)
        {
            stringBuilder.Append(dataAccessProvider.ServerPort);
        }
        stringBuilder.Append(':');
        if (dataAccessProvider.UsesUser)
        {
            stringBuilder.Append(dataAccessProvider.User);
        }
        stringBuilder.Append(':');
        if (dataAccessProvider.UsesPassword)
        {
            stringBuilder.Append(Encryption.EncryptToBase64(dataAccessProvider.Password));
        }
        stringBuilder.Append(':');
        return stringBuilder.ToString();
    }

    /// <summary>
    /// The key is the parameter string plus the database name. A null id removes the setting, and
    /// the settings are saved at once.
    /// </summary>
    static void _SetReplicaId(Guid? replicaId)
    {
        var config = (ConfigurationProvider)BusinessDomain.AppConfiguration;
        if (replicaId != null)
            config.SetLocalSetting(GetParametersString() + BusinessDomain.AppConfiguration.DbDatabase, replicaId.Value.ToString());
        else
            config.RemoveLocalSetting(GetParametersString() + BusinessDomain.AppConfiguration.DbDatabase);
        config.SaveLocalSettings();
    }

    /// <summary>
    /// The id is looked up per connection: a different provider, server, port, user, password or
    /// database gives a different key. It returns null when the setting is missing or is not a
    /// valid GUID.
    /// </summary>
    internal static Guid? LoadReplicaId()
    {
        var config = (ConfigurationProvider)BusinessDomain.AppConfiguration;
        string replicaIdCandidate = null;
        Guid replicaId;
        if (config.TryGetLocalSetting(GetParametersString() + BusinessDomain.AppConfiguration.DbDatabase, ref replicaIdCandidate) &&
            Guid.TryParse(replicaIdCandidate, out replicaId))
        {
            return replicaId;
        }
        return null;
    }
    
    /// <summary>
    /// True only when the provider's type name matches a specific value, the database name matches
    /// a pattern whose first group parses as a GUID, and some local setting under the replica key
    /// prefix holds that GUID as its value.
    /// </summary>
    public static bool IsReplicaDatabase(DataProvider dataProvider)
    {
        if (String.IsNullOrWhiteSpace(dataProvider?.Database))
            return false;
        if (dataProvider.TypeName != StringResources.GetString(-1678092720))
            return false;
        Match matchGuid = Regex.Match(dataProvider.Database, StringResources.GetString(-1678092729));
        if (!matchGuid.Success)
            return false;
        string guid = matchGuid.Groups[1].Value;
        if (!Guid.TryParse(guid, out Guid _))
            return false;
        if (!((ConfigurationProvider)BusinessDomain.AppConfiguration).GetAllLocalSettingsWithPrefix(StringResources.GetString(-1678092703)).Any(c => c.Value == guid))
            return false;

        return true;
    }

    /// <summary>
    /// The name is a fixed prefix followed by the GUID in its default form.
    /// </summary>
    static string _GetDatabaseReplicaName(Guid? replicaId)
    {
        return StringResources.GetString(-1678092768) + replicaId;
    }

    /// <summary>
    /// Uses the given id, or else the stored one, and does nothing when neither exists. It marks
    /// the current provider disconnected, points the configuration at the SQLite replica,
    /// reconnects, reloads the configuration and records an event. The flag stays set throughout
    /// and is cleared in finally, even on an exception.
    /// </summary>
    public static void SwitchToDatabase(Guid? explicitReplicaId)
    {
        var replicaId = explicitReplicaId ?? LoadReplicaId();
        if (replicaId == null)
        {
            return;
        }

        try
        {
            _RestoringDatabase = true;

            if (BusinessDomain.DataAccessProvider != null)
            {
                BusinessDomain.DataAccessProvider.DisconnectedMode = true;
            }
            BusinessDomain.OnChangingDatabase();
            BusinessDomain.AppConfiguration.DbProvider = typeof(SQLiteDataProvider).FullName;
            BusinessDomain.AppConfiguration.DbDatabase = _GetDatabaseReplicaName(replicaId);
            BusinessDomain.InitDataAccessProvider();
            BusinessDomain.OnDatabaseConnected();
            BusinessDomain.AppConfiguration.DatabaseLoad();
            BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678095754), StringResources.GetString(-1678092769), null);
        }
        finally
        {
            _RestoringDatabase = false;
        }
    }

    /// <summary>
    /// Reverses SwitchToDatabase. When the current database is a replica, it finds the local
    /// setting whose value is that replica's GUID, restores the server settings stored in its key,
    /// and reconnects. If the reconnect fails, it switches back to the replica and returns false.
    /// </summary>
    public static bool TryRestoreConnection()
    {
        if (_RestoringDatabase)
            return false;

        DataProvider dataAccessProvider = BusinessDomain.DataAccessProvider;
        if (String.IsNullOrWhiteSpace(dataAccessProvider?.Database))
            return false;
        if (dataAccessProvider.TypeName != StringResources.GetString(-1678092720))
            return false;
        Match matchGuid = Regex.Match(dataAccessProvider.Database, StringResources.GetString(-1678092729));
        if (!matchGuid.Success)
            return false;
        string guid = matchGuid.Groups[1].Value;
        if (!Guid.TryParse(guid, out Guid replicaId))
            return false;
        string config = ((ConfigurationProvider)BusinessDomain.AppConfiguration).GetAllLocalSettingsWithPrefix(StringResources.GetString(-1678092703)).Where(c => c.Value == guid).Select(c => c.Key).FirstOrDefault();
        if (config == null)
            return false;

        var configParts = config.Split(':');
        // Positions 1 to 6 are read below, so a key with fewer than seven parts is rejected.
        if (configParts.Length < 7)
            return false;

        if (dataAccessProvider != null)
        {
            dataAccessProvider.DisconnectedMode = true;
        }

        BusinessDomain.OnChangingDatabase();
        BusinessDomain.AppConfiguration.DbProvider = configParts[1];
        BusinessDomain.AppConfiguration.DbServer = configParts[2];
        // An empty or unparsable port becomes 0.
        BusinessDomain.AppConfiguration.DbServerPort = (uint)(!String.IsNullOrWhiteSpace(configParts[3]) && UInt32.TryParse(configParts[3], out uint port) ? (int)port : 0);
        BusinessDomain.AppConfiguration.DbUser = configParts[4];
        // The password was stored encrypted by GetParametersString; an empty part gives an empty
        // password.
        BusinessDomain.AppConfiguration.DbPassword = !String.IsNullOrWhiteSpace(configParts[5]) ? Encryption.DecryptFromBase64(configParts[5]) : String.Empty;
        BusinessDomain.AppConfiguration.DbDatabase = configParts[6];

        if (BusinessDomain.InitDataAccessProvider() != DatabaseConnectResult.Connected)
        {
            // Falls back to the replica whose GUID was found above, so the application stays
            // connected to a database.
            SwitchToDatabase(replicaId);
            return false;
        }
        BusinessDomain.OnDatabaseConnected();
        BusinessDomain.AppConfiguration.DatabaseLoad();
        BusinessDomain.FeedbackProvider.TrackEvent(StringResources.GetString(-1678095754), StringResources.GetString(-1678092548), null);
        return true;
    }
}
