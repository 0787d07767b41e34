using System.Collections.Generic;

namespace Warehouse.Business.Journal
{
    /// <summary>
    /// What the journal did to a posted manufacturing document, so that a posting
    /// that succeeded in the warehouse can say plainly when it did not also enter
    /// the ledger, instead of leaving the balance sheet to be wrong in silence.
    /// </summary>
    public sealed class JournalPostingOutcome
    {
        /// <summary>The ledger entries the document produced, in the order they were posted.</summary>
        public List<long> EntryIds { get; } = new List<long>();

        /// <summary>
        /// Why a posting did not make it into the ledger. Empty when nothing was
        /// asked of the account, or when everything asked of it succeeded.
        /// </summary>
        public List<string> Failures { get; } = new List<string>();

        public bool HasFailures
        {
            // True when any bridge post failed, even if others on the same document went into the
            // ledger.
            get { return Failures.Count > 0; }
        }
    }
}
