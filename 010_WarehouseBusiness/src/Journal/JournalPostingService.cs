/*
 * Turns three kinds of journal event, an account charge, an approved payment and a completed
 * settlement run, into balanced double-entry journal entries, each keyed by a numeric source type
 * and the event's id. The public Post methods check their input, build a description with the
 * partner or user name, and pass the amount to PostSingleAmount. PostSingleAmount reads the
 * posting rules for that source type, refuses a second posting of the same source, and writes the
 * entry with its lines in one transaction. Unpost deletes the entry found for a source, after
 * which that event can be posted again.
 */
using System;
using System.Linq;
using Warehouse.Business.Accounting;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Journal
{
    /// <summary>
    /// Posting of journal events into the double-entry accounting. The posting rules of the
    /// event's operation type name the accounts and the side of each of them.
    /// </summary>
    public class JournalPostingService
    {
        /// <summary>Posts the total of a journal account.</summary>
        public long PostCharge(JournalAccount account, long userId)
        {
            if (account == null)
                throw new ArgumentNullException("account");

            // The charge uses source type 9013 with the account id as source id; an account
            // without a partner puts 0 on every line.
            return PostSingleAmount(9013, account.Id, account.Total, account.CreatedAt,
                Describe(Translator.GetString("Journal charge"), account.Id, PartnerName(account.PartnerId), account.Name), account.PartnerId ?? 0L, userId);
        }

        /// <summary>Posts the base amount of an approved payment.</summary>
        public long PostCollection(JournalPayment payment, long userId)
        {
            if (payment == null)
                throw new ArgumentNullException("payment");
            if (!payment.IsApproved)
                throw new InvalidOperationException(Translator.GetString("Only approved payments can be posted."));

            // A payment with no account id skips the lookup, so the name and partner come only
            // from the payment itself.
            JournalAccount account = payment.AccountId > 0 ? JournalAccount.GetById(payment.AccountId) : null;

            // The partner on the lines is the payment's own, else the account's, else 0.
            return PostSingleAmount(9014, payment.Id, payment.AmountBase, payment.CreatedAt,
                Describe(Translator.GetString("Journal collection"), payment.Id, PartnerName(payment.PartnerId ?? account?.PartnerId), account?.Name),
                payment.PartnerId ?? account?.PartnerId ?? 0L, userId);
        }

        /// <summary>Posts the applied total of a completed settlement run.</summary>
        public long PostUserSettlement(JournalSettlementRun run, long userId)
        {
            if (run == null)
                throw new ArgumentNullException("run");
            // Any run not in Completed status is rejected, so only a final TotalBaseApplied
            // reaches the ledger.
            if (run.Status != JournalSettlementStatus.Completed)
                throw new InvalidOperationException(Translator.GetString("Only a completed settlement can be posted."));

            // The entry date falls back to StartedAt when FinishedAt is null, and no partner is
            // attached to the lines.
            return PostSingleAmount(9015, run.Id, run.TotalBaseApplied, run.FinishedAt ?? run.StartedAt,
                Describe(Translator.GetString("Journal settlement"), run.Id, UserName(run.UserId), null), 0L, userId);
        }

        private static string Describe(string what, long sourceId, string who, string detail)
        {
            // Produces text such as "Journal charge · name · detail (#42)", leaving out the name
            // or detail part when it is blank.
            string text = what;
            if (!string.IsNullOrWhiteSpace(who))
                text += " · " + who.Trim();
            if (!string.IsNullOrWhiteSpace(detail))
                text += " · " + detail.Trim();
            text += string.Format(" (#{0})", sourceId);
            // The cut to 255 characters happens after the id is appended, so a very long name or
            // detail removes the id suffix.
            return text.Length > 255 ? text.Substring(0, 255) : text;
        }

        private static string PartnerName(long? partnerId)
        {
            // The negated test also catches null, because a lifted comparison with null is false.
            if (!(partnerId > 0))
                return string.Empty;
            // Any failure in the cache lookup gives an empty name, and Describe then leaves the
            // partner part out.
            try
            {
                return Partner.Cache.GetById(partnerId.Value)?.Name ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static string UserName(long userId)
        {
            if (userId <= 0)
                return string.Empty;
            // A failing user lookup gives an empty name rather than stopping the posting.
            try
            {
                return Entities.User.GetById(userId)?.Name ?? string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Removes the journal entry posted for a source event, if there is one.
        /// </summary>
        public void Unpost(int sourceType, long sourceId)
        {
            DataProvider dp = BusinessDomain.DataAccessProvider;
            // Uses the same source key that PostSingleAmount checks; when no entry exists nothing
            // is deleted.
            long entryId = dp.GetJournalEntryIdBySource(sourceType, sourceId);
            if (entryId > 0)
                dp.DeleteJournalEntry(entryId);
        }

        /// <summary>
        /// Builds and stores the balanced entry from the posting rules of the source OperType.
        /// Every rule with AmountKind.Gross contributes one line for the full <paramref name="amountBase"/>
        /// (debit or credit according to its Leg); every other rule is ignored.
        /// </summary>
        private long PostSingleAmount(int sourceType, long sourceId, decimal amountBase, DateTime date,
            string description, long partnerId, long userId)
        {
            // Zero or negative amounts are rejected before any database access.
            if (amountBase <= 0m)
                throw new InvalidOperationException(Translator.GetString("There is nothing to post."));

            DataProvider dp = BusinessDomain.DataAccessProvider;
            // Allows one entry per source: posting the same event again throws until Unpost
            // removes the first entry.
            if (dp.GetJournalEntryIdBySource(sourceType, sourceId) > 0)
                throw new InvalidOperationException(Translator.GetString("This entry has already been posted."));

            var rules = PostingRule.GetForOperType(sourceType);
            if (rules.Count == 0)
                throw new InvalidOperationException(Translator.GetString("No posting rules are defined for this journal event."));

            double amount = (double)amountBase;
            // Priority sets the line order; only Gross rules give lines, each carrying the whole
            // amount on its Leg's side, e.g. a Debit and a Credit rule for 100 give (account, 100,
            // 0) and (account, 0, 100).
            var lines = rules
                .OrderBy(r => r.Priority)
                .Where(r => r.AmountKind == AmountKind.Gross)
                .Select(r => r.Leg == PostingLeg.Debit
                    ? Tuple.Create(r.AccountId, amount, 0.0)
                    : Tuple.Create(r.AccountId, 0.0, amount))
                .ToList();
            if (lines.Count == 0)
                throw new InvalidOperationException(Translator.GetString("The posting rules for this journal event produce no lines."));

            double debit = lines.Sum(line => line.Item2);
            double credit = lines.Sum(line => line.Item3);
            // Because every line carries the same amount, balance holds only when Gross debit and
            // credit rules are equal in number: two debits and one credit give 200 against 100 and
            // throw.
            if (!Number.IsEqualTo(debit, credit))
                throw new InvalidOperationException(string.Format(Translator.GetString("The journal posting rules produce an unbalanced entry: debit {0}, credit {1}."), debit, credit));

            using (var tran = new DbTransaction(dp))
            {
                long? periodId = PostingEngine.ResolvePeriod(dp, date);
                long entryId = dp.InsertJournalEntry(dp.GetNextJournalEntryNumber(date), date, periodId,
                    description, sourceType, sourceId, string.Empty, null, userId);

                // Line numbers start at 1, and every line carries the partner and the current
                // company id.
                for (int lineNumber = 0; lineNumber < lines.Count; lineNumber++)
                    dp.InsertJournalLine(entryId, lineNumber + 1, lines[lineNumber].Item1, lines[lineNumber].Item2, lines[lineNumber].Item3,
                        partnerId, 0L, GetCurrentCompanyId(), 0L, string.Empty);

                // Complete is reached only after the header and all lines are inserted.
                tran.Complete();

                return entryId;
            }
        }

        /// <summary>
        /// Returns 0 when there is no current company or reading it throws.
        /// </summary>
        private static long GetCurrentCompanyId()
        {
            try
            {
                return BusinessDomain.CurrentCompany != null ? BusinessDomain.CurrentCompany.Id : 0L;
            }
            catch
            {
                return 0L;
            }
        }
    }
}
