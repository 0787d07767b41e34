using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// Bank statement header. Manually keyed - the user reads the lines off the real
    /// statement. One header owns many <see cref="StatementLine"/>. Lifecycle:
    /// Open &#x2192; Closed (via <see cref="Close"/>) &#x2192; Open (via <see cref="Reopen"/>).
    /// </summary>
    public class BankStatement
    {
        [DbColumn(DataField.BankStatementId)]
        public long Id { get; set; }

        [DbColumn(DataField.BankStatementBankAccountId)]
        public long BankAccountId { get; set; }

        [DbColumn(DataField.BankStatementReference, 255)]
        public string Reference { get; set; } = string.Empty;

        [DbColumn(DataField.BankStatementDateFrom)]
        public DateTime DateFrom { get; set; }

        [DbColumn(DataField.BankStatementDateTo)]
        public DateTime DateTo { get; set; }

        [DbColumn(DataField.BankStatementClosingBalance)]
        public double ClosingBalance { get; set; }

        /// <summary>Persisted as int (matches the underlying column). Use <see cref="Status"/> in code.</summary>
        [DbColumn(DataField.BankStatementStatus)]
        public int StatusValue { get; set; }

        [DbColumn(DataField.BankStatementCreatedAt)]
        public DateTime CreatedAt { get; set; }

        /// <summary>The statement's lines (saved alongside the header).</summary>
        public List<StatementLine> Lines { get; set; } = new List<StatementLine>();

        /// <summary>Typed view of <see cref="StatusValue"/> (Open / Closed).</summary>
        public StatementStatus Status
        {
            // The cast accepts any stored integer, including values with no named StatementStatus
            // member.
            get => (StatementStatus)StatusValue;
            set => StatusValue = (int)value;
        }

        public static LazyListModel<BankStatement> GetForAccount(long bankAccountId)
            => BusinessDomain.DataAccessProvider.GetBankStatements<BankStatement>(bankAccountId);

        /// <summary>
        /// Direct-load a statement by Id including its lines, without the account filter that
        /// <see cref="GetForAccount(long)"/> applies.
        /// </summary>
        public static BankStatement? GetById(long id)
        {
            // Passing -1 as the account id asks for statements across all accounts, so any
            // statement can be found by its Id alone.
            var statement = BusinessDomain.DataAccessProvider.GetBankStatements<BankStatement>(-1).FirstOrDefault(s => s.Id == id);
            if (statement != null)
            {
                // Lines are loaded only when the header exists; a missing id returns null with no
                // lines query.
                statement.Lines = StatementLine.GetForStatement(id).ToList();
            }
            return statement;
        }

        /// <summary>Persist the header and replace the child lines.</summary>
        public BankStatement CommitChanges()
        {
            // The header is saved first so that Id is set before the lines are stamped with it.
            BusinessDomain.DataAccessProvider.AddBankStatement(this);
            // Lines are bound to this header. Lines new to it start unmatched; lines already on it
            // keep their matches.
            foreach (var line in Lines)
            {
                if (line.StatementId != Id)
                    line.MatchedJournalLineId = null;
                // Every line is rebound to this header, whatever statement it carried before.
                line.StatementId = Id;
            }
            // Replace any prior lines for this statement.
            BusinessDomain.DataAccessProvider.ReplaceStatementLines(Id, Lines.Cast<object>());
            return this;
        }

        // ---------------------------------------------------------------------
        // Lifecycle
        // ---------------------------------------------------------------------

        /// <summary>Mark a statement Closed.</summary>
        public static void Close(long id)
            => BusinessDomain.DataAccessProvider.SetBankStatementStatus(id, (int)StatementStatus.Reconciled);

        /// <summary>Reopen a closed statement.</summary>
        public static void Reopen(long id)
            => BusinessDomain.DataAccessProvider.SetBankStatementStatus(id, (int)StatementStatus.Open);

        /// <summary>
        /// Removes the header by id; whether its lines go with it is left to the data provider.
        /// </summary>
        public static void Delete(long id) => BusinessDomain.DataAccessProvider.DeleteBankStatement(id);
    }

    /// <summary>A row of a manually-keyed bank statement. Matched to a <see cref="BookMovement"/> later.</summary>
    public class StatementLine
    {
        [DbColumn(DataField.StatementLineId)]
        public long Id { get; set; }

        [DbColumn(DataField.StatementLineStatementId)]
        public long StatementId { get; set; }

        [DbColumn(DataField.StatementLineDate)]
        public DateTime Date { get; set; }

        [DbColumn(DataField.StatementLineDescription, 255)]
        public string Description { get; set; } = string.Empty;

        [DbColumn(DataField.StatementLineReference, 100)]
        public string? Reference { get; set; }

        /// <summary>Signed bank-statement amount: credit as positive, debit as negative.</summary>
        [DbColumn(DataField.StatementLineAmount)]
        public double Amount { get; set; }

        /// <summary>null = unmatched; set to a journal-entry-line Id once matched.</summary>
        [DbColumn(DataField.StatementLineMatchedJournalLineId)]
        public long? MatchedJournalLineId { get; set; }

        public static LazyListModel<StatementLine> GetForStatement(long statementId)
            => BusinessDomain.DataAccessProvider.GetStatementLines<StatementLine>(statementId);

        /// <summary>
        /// Pass null to unmatch a line.
        /// </summary>
        public static void SetMatch(long lineId, long? journalLineId)
            => BusinessDomain.DataAccessProvider.SetStatementLineMatch(lineId, journalLineId);
    }
}
