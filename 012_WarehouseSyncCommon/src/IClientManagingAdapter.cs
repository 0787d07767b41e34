/*
 * Combines the client sync, generic sync and provisioning contracts into one interface. It also
 * adds location lookups, custom command handlers, a switch for processing pending operations, and
 * a way to replace the database provider.
 */
using System.Collections.Generic;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Client synchronization adapter that also manages locations and provisioning.
    /// </summary>
    public interface IClientManagingAdapter : IClientSyncAdapter, ISyncAdapter, ISyncProvisioner
    {
        Dictionary<long, string> LocationsManagement { get; }

        HashSet<long> AllLocalLocations { get; }

        HashSet<long> AllLocalOrUnknownLocations { get; }

        /// <summary>
        /// Write-only, so an implementation receives the handlers but callers cannot read them back
        /// through this interface.
        /// </summary>
        ISyncCommandHandler[] CustomSyncCommandHandlers { set; }

        void ClearCaches();

        void EnablePendingOperationsProcessing();

        void DisablePendingOperationsProcessing();

        void SetDatabaseProvider(Warehouse.Data.DataProvider provider);
    }
}
