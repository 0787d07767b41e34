/*
 * Holds the outcome of one settlement run: base amounts received, applied and left as excess, the
 * excess account, and the ids of settled, partly settled and generated records. Setters are
 * internal, so only code in the same assembly fills it.
 */
using System.Collections.Generic;

namespace Warehouse.Business.Journal
{
    /// <summary>Outcome of one settlement run.</summary>
    public sealed class JournalSettlementResult
    {
        public long RunId { get; internal set; }

        public decimal TotalBaseReceived { get; internal set; }
        public decimal TotalBaseApplied { get; internal set; }
        public decimal TotalBaseExcess { get; internal set; }

        /// <summary>Account created with the residue, null when there is no residue.</summary>
        public long? ExcessAccountId { get; internal set; }

        /// <summary>
        /// The lists are created empty and cannot be replaced, so callers add ids to them.
        /// </summary>
        public List<long> SettledAccountIds { get; } = new List<long>();
        public List<long> PartiallySettledAccountIds { get; } = new List<long>();
        public List<long> GeneratedPaymentIds { get; } = new List<long>();
        public JournalPostingOutcome Posting { get; } = new JournalPostingOutcome();
    }
}
