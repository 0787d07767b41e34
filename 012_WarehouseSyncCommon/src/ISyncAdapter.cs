using System.Collections.Generic;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Reads and writes the changes of a database during synchronization.
    /// </summary>
    public interface ISyncAdapter
    {
        /// <summary>Gets the current change tick count.</summary>
        long GetCurrentTickCount();

        /// <summary>Gets a batch of changes starting at the given change ID.</summary>
        ChangeSet GetChangeSet(long firstId, int batchSize);

        /// <summary>Gets the entities for the given changes.</summary>
        EntitySet GetEntities(IList<ChangeItem> changes);

        /// <summary>Deletes all data.</summary>
        void WipeAllData();

        /// <summary>Gets the managing replica of every location.</summary>
        IEnumerable<KeyValuePair<long, string>> GetAllLocationsManagement();

        /// <summary>Finalizes a restore.</summary>
        void FinalizeRestore();
    }
}
