/*
 * Declares the steps that prepare a database for synchronization: checking provisioning,
 * provisioning a replica with an ID offset and step, converting to big IDs, and deprovisioning,
 * each reporting progress through a callback.
 */
using System;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Prepares a database for synchronization.
    /// </summary>
    public interface ISyncProvisioner
    {
        bool CheckProvisioned(bool shouldUseBigIds, Action onReprovision, Action<double> progress);

        void Provision(int offset, int step, bool useBigIds, Action<double> progress, Guid replicaId);

        void ConvertToBigIds(Action<double> progress, Warehouse.Data.SQL.DataProvider dProvider);

        /// <summary>
        /// The progress callback is optional here and defaults to null.
        /// </summary>
        void Deprovision(Action<double> progress = null);
    }
}
