using System;

namespace Warehouse.Business.Journal
{
    /// <summary>
    /// Posts accounting-bridge entries in a way that cannot take a document's
    /// posting down with it, and keeps the reason — see <see cref="JournalPostingOutcome"/>.
    /// </summary>
    public static class JournalAccountingBridge
    {
        /// <summary>
        /// Runs one bridge post and records what happened. An
        /// <c>InvalidOperationException</c> or <c>ArgumentException</c> is kept as a
        /// failure; anything else propagates.
        /// </summary>
        public static void TryPost(JournalPostingOutcome outcome, Func<long> post)
        {
            // A missing outcome or post does nothing, and nothing is recorded.
            if (outcome == null || post == null) return;

            try
            {
                long entryId = post();
                // A zero or negative id counts as nothing posted: it is neither kept nor recorded
                // as a failure.
                if (entryId > 0) outcome.EntryIds.Add(entryId);
            }
            catch (InvalidOperationException ex)
            {
                // Only the message is kept, so the document's own posting goes on. Every other
                // exception type still escapes to the caller.
                outcome.Failures.Add(ex.Message);
            }
            catch (ArgumentException ex)
            {
                outcome.Failures.Add(ex.Message);
            }
        }
    }
}
