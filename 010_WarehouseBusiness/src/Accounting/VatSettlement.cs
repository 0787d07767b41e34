using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// End-of-period VAT settlement: moving the open VAT balance.
    ///
    /// VAT collected (account 439) and VAT paid / input VAT (account 155) accumulate through the year.
    /// At closing the two are offset and the difference is transferred to a final account - what the
    /// period ends up owing, or being owed:
    ///
    ///   Output exceeds input  ->  DEBIT  439 output / CREDIT 449 VAT payable
    ///   Input exceeds output  ->  DEBIT  166 receivable / CREDIT 155 input
    ///
    /// The entry is one settlement entry, dated the last day of the period, with its source pointing at
    /// the accounting period - so posting again replaces it, and removing it deletes just this.
    /// </summary>
    public static class VatSettlement
    {
        #region Account codes

        /// <summary>VAT paid on purchases - the input account (its balance is natural debit).</summary>
        public const string InputCode = "155";

        /// <summary>VAT collected on sales (its balance is natural credit).</summary>
        public const string OutputCode = "439";

        /// <summary>VAT payable - what the period ends up owing to the tax authority.</summary>
        public const string PayableCode = "449";

        /// <summary>VAT receivable - what the period ends up being owed.</summary>
        public const string ReceivableCode = "166";

        /// <summary>Account 868: non-deductible VAT paid.</summary>
        public const string NonDeductibleCode = "868";
        #endregion

        #region Look / post

        /// <summary>Whether the chart of accounts carries the accounts a settlement needs.</summary>
        public static bool IsAvailable()
        {
            // Account 868 is not needed here; only the four accounts that Post writes to or reads
            // from are checked.
            return Account.GetByCode( InputCode ) != null &&
                   Account.GetByCode( OutputCode ) != null &&
                   Account.GetByCode( PayableCode ) != null &&
                   Account.GetByCode( ReceivableCode ) != null;
        }

        /// <summary>
        /// What a period would settle: the VAT open over it. A period already settled shows the
        /// entry that did it, so every look at it agrees with the post.
        /// </summary>
        public static Preview Look( long periodId )
        {
            DataProvider provider = BusinessDomain.DataAccessProvider;
            AccountingPeriod period = AccountingPeriod.GetById( periodId );

            if ( period == null )
            {
                throw new InvalidOperationException( "The accounting period no longer exists." );
            }

            Preview preview = new Preview();

            // An entry already posted takes priority over a fresh computation, so the preview
            // shows what was actually booked even if balances changed afterwards.
            long existing = ExistingEntry( provider, period );

            if ( existing > 0 )
            {
                preview.EntryId = existing;

                // The figures are read back from the posted lines: the debit on 439 is the output
                // that was cleared, and the credit on 155 is the input that was cleared.
                foreach ( ObjectsContainer<long, double, double, string> line in provider.GetJournalLines( existing ) )
                {
                    Account account = Account.GetById( line.Value1 );

                    // Lines whose account has since been removed are skipped, and their amounts
                    // stay at zero in the preview.
                    if ( account == null )
                    {
                        continue;
                    }

                    if ( account.Code == OutputCode )
                    {
                        preview.Output = line.Value2;
                    }

                    if ( account.Code == InputCode )
                    {
                        preview.Input = line.Value3;
                    }
                }

                return preview;
            }

            Account outputAccount = Account.GetByCode( OutputCode );
            Account inputAccount = Account.GetByCode( InputCode );
            // The cutoff is the day after DateTo, so balances include every posting made on the
            // last day of the period.
            DateTime cutoff = period.DateTo.Date.AddDays( 1 );

            // If an account is missing, its side stays at zero instead of failing, so Look still
            // works on an incomplete chart of accounts; Post rejects that case.
            if ( outputAccount != null )
            {
                // Output VAT accumulates as a credit balance; the liability is the negative of it.
                preview.Output = Math.Round( -provider.GetAccountBalanceBefore( outputAccount.Id, cutoff, 0 ), 2 );
            }

            if ( inputAccount != null )
            {
                // Input VAT accumulates as a debit balance.
                preview.Input = Math.Round( provider.GetAccountBalanceBefore( inputAccount.Id, cutoff, 0 ), 2 );
            }

            return preview;
        }

        /// <summary>
        /// Posts the settlement: one entry dated the last day of the period, its source the
        /// period, so rewriting or removing it touches nothing else. A period with nothing open
        /// settles to nothing and posts no entry at all, an old entry for it removed with the write.
        /// </summary>
        public static Preview Post( long periodId, long userId )
        {
            DataProvider provider = BusinessDomain.DataAccessProvider;
            AccountingPeriod period = AccountingPeriod.GetById( periodId );

            if ( period == null )
            {
                throw new InvalidOperationException( "The accounting period no longer exists." );
            }

            // Only an open period can take the entry; closed and locked periods are rejected
            // before anything is deleted.
            if ( !period.IsOpen )
            {
                throw new InvalidOperationException(
                    string.Format( "Period {0} is {1}; reopen it before settling VAT into it.", period.Code, period.Status ) );
            }

            Account outputAccount = Account.GetByCode( OutputCode );
            Account inputAccount = Account.GetByCode( InputCode );
            Account payableAccount = Account.GetByCode( PayableCode );
            Account receivableAccount = Account.GetByCode( ReceivableCode );

            // Every account must exist before the transaction starts, so a failure here leaves any
            // earlier settlement in place.
            if ( outputAccount == null || inputAccount == null || payableAccount == null || receivableAccount == null )
            {
                throw new InvalidOperationException(
                    string.Format( "The chart of accounts needs {0}, {1}, {2} and {3} to settle VAT.",
                        OutputCode, InputCode, PayableCode, ReceivableCode ) );
            }

            // Deleting, recomputing and inserting all share one transaction, so if it fails the
            // previous settlement entry survives.
            using ( DbTransaction transaction = new DbTransaction( provider ) )
            {
                // Recompute from the source of truth: whatever it shows now is what goes in,
                // never a figure a caller typed or carried over the wire.
                provider.DeleteJournalEntriesBySource( PostingSourceTypes.VatSettlement, period.Id );

                // The old entry is deleted before the balances are read, so they do not include
                // the settlement being replaced, and reposting gives the same result instead of
                // netting to zero.
                DateTime cutoff = period.DateTo.Date.AddDays( 1 );
                Preview net = new Preview()
                {
                    Output = Math.Round( -provider.GetAccountBalanceBefore( outputAccount.Id, cutoff, 0 ), 2 ),
                    Input = Math.Round( provider.GetAccountBalanceBefore( inputAccount.Id, cutoff, 0 ), 2 )
                };

                // When both sides are below half a cent, the old entry stays deleted and no new
                // one is written, so the returned preview has EntryId zero.
                if ( IsNothing( net.Output ) && IsNothing( net.Input ) )
                {
                    transaction.Complete();

                    return net;
                }

                // The entry is numbered and dated on the period's last day, and its source points
                // at the period id so the DeleteJournalEntriesBySource call above can find it
                // again.
                long entryId = provider.InsertJournalEntry(
                    provider.GetNextJournalEntryNumber( period.DateTo ),
                    period.DateTo,
                    period.Id,
                    string.Format( "{0} {1}", Translator.GetString( "VAT settlement" ), period.Code ),
                    PostingSourceTypes.VatSettlement,
                    period.Id,
                    string.Empty,
                    null,
                    userId );

                // Line order starts at 1 and follows Lines: output, then input, then the net line.
                int order = 1;

                foreach ( ( long accountId, double debit, double credit ) line in Lines(
                    net, outputAccount.Id, inputAccount.Id, payableAccount.Id, receivableAccount.Id ) )
                {
                    provider.InsertJournalLine(
                        entryId, order++, line.accountId, line.debit, line.credit, 0, 0, 0, 0, string.Empty );
                }

                net.EntryId = entryId;

                transaction.Complete();

                return net;
            }
        }

        /// <summary>
        /// The settlement's lines for a computed position: the offset line pair (DEBIT output clears
        /// collected VAT; CREDIT input clears paid VAT), then the net the offset leaves - debit
        /// receivable 166 or credit payable 449. A position that is already nothing yields no lines
        /// at all: a settlement that moves nothing has nothing to write.
        /// </summary>
        public static List<( long AccountId, double Debit, double Credit )> Lines(
            Preview preview, long outputId, long inputId, long payableId, long receivableId )
        {
            List<( long AccountId, double Debit, double Credit )> lines = new List<( long AccountId, double Debit, double Credit )>();

            if ( !IsNothing( preview.Output ) )
            {
                // A negative output balance, meaning the account was in debit, is cleared by a
                // credit of its absolute value.
                lines.Add( preview.Output > 0
                    ? ( outputId, preview.Output, 0.0 )
                    : ( outputId, 0.0, -preview.Output ) );
            }

            if ( !IsNothing( preview.Input ) )
            {
                // A negative input balance is cleared by a debit instead of a credit.
                lines.Add( preview.Input > 0
                    ? ( inputId, 0.0, preview.Input )
                    : ( inputId, -preview.Input, 0.0 ) );
            }

            // Net is rounded to cents, so debits and credits match to the cent. Example: output
            // 1000.00, input 350.00 gives debit 439 1000, credit 155 350, credit 449 650.
            double net = preview.Net;

            // A net of exactly zero adds no third line; the two offset lines already balance each
            // other.
            if ( net > 0 )
            {
                lines.Add( ( payableId, 0.0, net ) );
            }
            else if ( net < 0 )
            {
                lines.Add( ( receivableId, -net, 0.0 ) );
            }

            return lines;
        }
        #endregion

        #region Helpers

        /// <summary>The settlement entry already posted against a period, or zero when there is none.</summary>
        private static long ExistingEntry( DataProvider provider, AccountingPeriod period )
        {
            // The search window is the period's own date range; matching on Value1 against the
            // period id picks out this period's entry, and zero is returned when there is none.
            return provider.GetPostedDocumentEntries(
                    PostingSourceTypes.VatSettlement,
                    period.DateFrom, period.DateTo.Date.AddDays( 1 ) )
                .Where( entry => entry.Value1 == period.Id )
                .Select( entry => entry.Value2 )
                .FirstOrDefault();
        }

        /// <summary>Whether an amount is close enough to zero to settle nothing.</summary>
        private static bool IsNothing( double amount )
        {
            // Half a cent is the threshold, the same as in IsBalanced and in the two-decimal
            // rounding.
            return Math.Abs( amount ) < 0.005;
        }
        #endregion

        #region Preview

        /// <summary>
        /// A period's VAT settlement as the service computes it, so the user sees what settling
        /// will do before it is posted.
        /// </summary>
        public sealed class Preview
        {
            #region Position

            /// <summary>Settleable output VAT (account 439).</summary>
            public double Output { get; set; }

            /// <summary>Input VAT to offset (account 155).</summary>
            public double Input { get; set; }

            /// <summary>
            /// What the settlement moves to: collected output less paid input - positive means
            /// payable VAT 449, negative receivable VAT 166.
            /// </summary>
            public double Net => Math.Round( Output - Input, 2 );

            /// <summary>The account the net lands on; empty when nothing is open.</summary>
            public string SettlementAccountCode => IsNothing( Net ) ? string.Empty :
                Net > 0 ? VatSettlement.PayableCode : VatSettlement.ReceivableCode;
            #endregion

            #region State

            /// <summary>The posted settlement entry; zero when not settled yet.</summary>
            public long EntryId { get; set; }

            /// <summary>Whether the period is already settled.</summary>
            public bool IsPosted { get { return EntryId > 0; } }
            #endregion
        }
        #endregion
    }
}
