using System;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
    /// <summary>
    /// Event args describing a committed operation.
    /// </summary>
    public class OperationCommittedEventArgs : EventArgs
    {
        /// <summary>The committed operation (its current in-memory state).</summary>
        public Operation Operation { get; }

        /// <summary>The operation's type.</summary>
        public OperationType OperationType { get; }

        /// <summary>The operation's saved document number/account.</summary>
        public long Id { get; }

        /// <summary>True when this commit created the operation (vs. updated an existing one).</summary>
        public bool IsNew { get; }

        /// <summary>True when this commit annulled the operation rather than saving it normally.</summary>
        public bool Annulled { get; }

        public OperationCommittedEventArgs(Operation operation, OperationType operationType, long id, bool isNew, bool annulled)
        {
            Operation = operation;
            OperationType = operationType;
            Id = id;
            IsNew = isNew;
            Annulled = annulled;
        }
    }
}
