using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Warehouse.Business;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Serializable help record for replication detals
    /// </summary>
    public class ReplicaDescription
    {
        #region Properties
        /// <summary>
        /// Cloud replica id
        /// </summary>
        public static readonly Guid SeldaNexReplicaId = new Guid("3f7fb3cb-8cb7-489a-bf2c-528fcd1487bd");

        /// <summary>
        /// Unique replica identifier
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Replica name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Replication mode
        /// </summary>
        public ReplicationMode Mode { get; set; }

        /// <summary>
        /// Is only local data replicated
        /// </summary>
        public bool LocalDataOnly { get; set; }

        /// <summary>
        /// Priotiy of syncing
        /// </summary>
        public SyncPriority SyncPriority { get; set; }

        /// <summary>
        /// Last sync time
        /// </summary>
        public DateTime? LastSyncTimestamp { get; set; }

        /// <summary>
        /// Status of the replica
        /// </summary>
        public ReplicaStatus Status { get; set; }

        /// <summary>
        /// True if user has requested to disable this replica and all data must be first removed
        /// </summary>
        public bool IsWipePending { get; set; }

        /// <summary>
        /// True if this is support replica and hidden from user
        /// </summary>
        public bool IsSupport { get; set; }

        /// <summary>
        /// True if optimize is available in this type of replica
        /// </summary>
        public bool OptimizeAvailable { get; set; }

        /// <summary>
        /// True if optimization is active
        /// </summary>
        public bool Optimize { get; set; }

        /// <summary>
        /// After how many hours will the optimization be run
        /// </summary>
        public int OptimizeRunAfter { get; set; }

        /// <summary>
        /// True if need to optimize operations table
        /// </summary>
        public bool OptimizeOperations { get; set; }

        /// <summary>
        /// After how many days or months will operations be deleted
        /// </summary>
        public int OptimizeDeletionPeriod { get; set; }

        /// <summary>
        /// In which type is the deletion period
        /// </summary>
        public OptimizationPeriodType OptimizePeriodType { get; set; }

        /// <summary>
        /// True if unpaid operations will be optimized also
        /// </summary>
        public bool OptimizeKeepUnpaidOperations { get; set; }

        /// <summary>
        /// True if operations before cashier day end that are not fully paid will be optimized also
        /// </summary>
        public bool OptimizeKeepOperationsBeforeManagerEndOfDayReport { get; set; }

        /// <summary>
        /// True if operations on which there are manual cash receipts will be optimized also
        /// </summary>
        public bool OptimizeKeepOperationsWithCashReceipts { get; set; }
        #endregion

        #region GetSyncMode
        /// <summary>
        /// Returns the mode string for UI. Because multiple attributes can be checked, it will check all and combine the string
        /// </summary>
        public string GetSyncMode()
        {
            // Flags are gathered in a list so that any combination joins into one comma-separated
            // string.
            List<string> attributes = new List<string>();
            if (this.LocalDataOnly)
            {
                // Local-only and read-only can both apply, giving e.g. "Local data only replica,
                // Read only replica".
                attributes.Add(Translator.GetString("Local data only replica"));
            }
            if (this.Mode == ReplicationMode.ReadOnly)
            {
                attributes.Add(Translator.GetString("Read only replica"));
            }
            // The full read/write label appears only when no restricting attribute was added.
            if (attributes.Count == 0)
            {
                attributes.Add(Translator.GetString("Full read/write replica"));
            }
            return string.Join(", ", attributes);
        }
        #endregion

        #region GetPriorityString
        /// <summary>
        /// Returns priority as string
        /// </summary>
        public string GetPriorityString()
        {
            // Only Low and High have labels; any other SyncPriority value falls through to an
            // empty string.
            switch (this.SyncPriority)
            {
                case SyncPriority.Low:
                    return Translator.GetString("Low");

                case SyncPriority.High:
                    return Translator.GetString("High");
            }
            return string.Empty;
        }
        #endregion

        #region ToString
        /// <summary>
        /// Returns string
        /// </summary>
        public override string ToString()
        {
            // Shows both name and Id because the name alone may be null or ambiguous, e.g.
            // "Replica name: Shop (…guid…)".
            return string.Format("Replica name: {0} ({1})", this.Name, this.Id);
        }
        #endregion
    }
}
