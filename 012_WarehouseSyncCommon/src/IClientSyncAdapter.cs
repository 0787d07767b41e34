/*
 * Declares what a synchronizer needs from a client database beyond reading changes. That covers
 * bulk entity enumeration and saving, replica identity and its initialized flag, last-sync tick
 * and time bookkeeping, and per-location managing replicas. It also covers maintenance operations
 * that report an OptimizationResultType.
 */
using System;
using System.Collections.Generic;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Synchronization adapter of a client database.
    /// </summary>
    public interface IClientSyncAdapter : ISyncAdapter
    {
        /// <summary>
        /// The cursor and batchSize let entities be read in batches, and progress is passed as a
        /// plain value rather than as a callback like the Action&lt;double&gt; parameters
        /// elsewhere.
        /// </summary>
        EntitySet GetAllEntities(EnumerationCursor cursor, int batchSize, double progress);

        void SaveEntities(IList<EntityItem> entities, bool trackChanges, bool fixRelations, double progress, bool async);

        string LastError { get; }

        bool ConfigChanged { get; set; }

        /// <summary>
        /// Nullable return, so callers must handle a database that has no replica ID.
        /// </summary>
        Guid? GetReplicaId(bool throwDatabaseConnectionExceptions = false);

        void SetReplicaId(Guid id);

        long GetLastSyncTickCount();

        void SetLastSyncTickCount(long tick);

        long CleanupChanges(long firstId, long lastId);

        string GetSchemaVersion();

        void SetReplicaInitialized(bool state);

        bool GetReplicaInitialized();

        /// <summary>
        /// Nullable, unlike the Guid taken by SetManagingReplicaForLocation, so a location may have
        /// no managing replica recorded.
        /// </summary>
        Guid? GetManagingReplicaForLocation(long locationId);

        void SetManagingReplicaForLocation(long locationId, Guid replicaId);

        bool GetUsesLots();

        void SetError(string error);

        QueryResult ExecuteQuery(string query);

        CheckForUpdateResult CheckForUpdate(int releaseType);

        OptimizationResultType DeletePeriod(Dictionary<string, object> pars, Action<double> progressHandler);

        OptimizationResultType RestoreDeletedPeriod();

        OptimizationResultType CostReCalculate(Dictionary<string, object> pars, Action<double> progressHandler);

        DateTime? GetLastSyncTime();

        void SetLastSyncTime(DateTime dateTime);

        void SendErrorLog();
    }
}
