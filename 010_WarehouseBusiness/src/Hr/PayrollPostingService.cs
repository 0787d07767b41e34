/*
 * Turns a calculated payroll run into one balanced journal entry, and can remove that entry again.
 * Post checks the run's status and approval, then evaluates every payroll posting rule through
 * AmountFor. AmountFor reads either the run totals or the per-role employer contribution sums from
 * LoadRoleSums. The lines must balance before anything is written; then the entry, its lines and
 * the run's new status are written inside one DbTransaction. Unpost deletes the linked entry and
 * sets the run back to Calculated so it can be posted again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Accounting;
using Warehouse.Business.Approvals;
using Warehouse.Data;

namespace Warehouse.Business.Hr
{
    /// <summary>
    /// Contabilizzazione delle paghe. La scrittura viene composta dalle
    /// regole di contabilizzazione configurabili (PostingRule, operazione 9003):
    /// ogni regola indica conto, lato (dare/avere) e tipo di importo.
    /// Una sola scrittura per busta collettiva; se dare e avere non coincidono
    /// la contabilizzazione viene rifiutata.
    ///
    /// Se non esiste alcuna regola per le paghe nessuna scrittura viene
    /// composta — non si usano mai conti predefiniti hardcoded.
    /// </summary>
    public class PayrollPostingService
    {
        /// <summary>
        /// Used both to fetch the posting rules and as the operation type passed to
        /// InsertJournalEntry along with the run ID.
        /// </summary>
        private const int PayrollOperationType = 9003;

        /// <summary>Addendi contributivi per ruolo del componente.</summary>
        public sealed class RoleSums
        {
            /// <summary>
            /// LoadRoleSums fills each sum from the employer-contribution lines of one role, and
            /// roles without lines stay 0. Unassigned subtracts all four from the employer cost, so
            /// 500 − 50 − 20 − 30 − 300 leaves 100.
            /// </summary>
            public double Vacation { get; set; }
            public double Subsidy { get; set; }
            public double LaborTax { get; set; }
            public double SocialSecurity { get; set; }

            /// <summary>Costo residuo non classificato (componenti senza ruolo).</summary>
            public double Unassigned(double totalEmployerCost)
                => Math.Round(totalEmployerCost - Vacation - Subsidy - LaborTax - SocialSecurity, 2);
        }

        /// <summary>
        /// Effettua la scrittura contabile della busta collettiva.
        /// Ritorna l'ID della scrittura generata.
        /// </summary>
        public long Post(PayrollRun run, long userId)
        {
            if (run == null) throw new ArgumentNullException(nameof(run));
            // Posted is tested first, so a second post gets its own message instead of the generic
            // not-calculated one.
            if (run.Status == PayrollRunStatus.Posted)
                throw new InvalidOperationException(Translator.GetString("This payroll run is already posted."));
            if (run.Status != PayrollRunStatus.Calculated)
                throw new InvalidOperationException(Translator.GetString("Calculate the payroll run before posting it."));

            // Approval gate: a pending run waits, a rejected one must be
            // corrected and calculated again before it can be posted.
            var status = new ApprovalService().StatusOf("PayrollRun", run.Id);
            // Any status other than Pending or Rejected lets posting continue.
            if (status == ApprovalStatus.Pending)
                throw new InvalidOperationException(Translator.GetString(
                    "This payroll run is waiting for approval."));
            if (status == ApprovalStatus.Rejected)
                throw new InvalidOperationException(Translator.GetString(
                    "This payroll run was rejected; correct it and calculate it again."));

            var rules = PostingRule.GetForOperType(PayrollOperationType);
            if (rules.Count == 0)
                throw new InvalidOperationException(Translator.GetString(
                    "No posting rules are defined for payroll."));

            // Role sums are loaded once and shared by every rule that asks for a role-based
            // amount.
            var roleSums = LoadRoleSums(run.Id);

            // Build the journal lines; the posting rules carry account, leg
            // and amount kind.
            var lines = new List<(long AccountId, double Debit, double Credit, string ElementCode, long CostCenterId)>();
            foreach (var rule in rules)
            {
                // An AmountKind that AmountFor does not handle yields 0 and so adds no line.
                var amount = AmountFor(run, roleSums, rule.AmountKind);
                // Zero amounts are skipped, so the entry carries only lines with a value.
                if (Number.IsZero(amount)) continue;
                // The leg puts the amount in either the debit or the credit column and leaves the
                // other at 0.
                lines.Add(rule.Leg == PostingLeg.Debit
                    ? (rule.AccountId, amount, 0d, ExpenseDimensions.PayrollElement(rule), ExpenseDimensions.CostCenterFor(rule, 0L))
                    : (rule.AccountId, 0d, amount, ExpenseDimensions.PayrollElement(rule), ExpenseDimensions.CostCenterFor(rule, 0L)));
            }
            if (lines.Count == 0)
                throw new InvalidOperationException(Translator.GetString(
                    "This payroll run has nothing to post."));

            // ── Balance check: derived, never assumed ──
            double debitTotal = lines.Sum(line => line.Debit);
            double creditTotal = lines.Sum(line => line.Credit);
            // Checked with Number.IsEqualTo rather than ==. For example, rules that debit gross
            // 1000 but credit only net 800 give debit 1000 against credit 800 and stop here,
            // before any write.
            if (!Number.IsEqualTo(debitTotal, creditTotal))
                throw new InvalidOperationException(string.Format(
                    Translator.GetString("The payroll posting rules produce an unbalanced entry: debit {0}, credit {1}."),
                    debitTotal, creditTotal));

            var dataProvider = BusinessDomain.DataAccessProvider;
            // Every write below runs inside this transaction. Complete is called only after the
            // run itself is updated, so an exception on the way leaves the using block without
            // Complete.
            using var transaction = new DbTransaction(dataProvider);

            // The pay date chooses the period, dates the entry and is passed when taking the next
            // entry number.
            var periodId = PostingEngine.ResolvePeriod(dataProvider, run.PayDate);

            var entryId = dataProvider.InsertJournalEntry(
                dataProvider.GetNextJournalEntryNumber(run.PayDate),
                run.PayDate,
                periodId,
                string.Format("{0} {1}", Translator.GetString("Payroll"), run.Code),
                PayrollOperationType,
                run.Id,
                string.Empty,
                null,
                userId);

            // Lines are numbered from 1, in the order of the rules that produced a non-zero
            // amount.
            for (int i = 0; i < lines.Count; i++)
            {
                dataProvider.InsertJournalLine(
                    entryId,
                    i + 1,
                    lines[i].AccountId,
                    lines[i].Debit,
                    lines[i].Credit,
                    0,
                    0,
                    GetCurrentCompanyId(),
                    0,
                    string.Empty,
                    0,
                    0,
                    0,
                    lines[i].ElementCode,
                    lines[i].CostCenterId);
            }

            // The entry ID is stored on the run in the same transaction, which is how Unpost later
            // finds the entry to delete.
            run.JournalEntryId = entryId;
            run.Status = PayrollRunStatus.Posted;
            run.CommitChanges();

            transaction.Complete();
            return entryId;
        }

        public void Unpost(PayrollRun run)
        {
            if (run == null) throw new ArgumentNullException(nameof(run));
            if (run.Status != PayrollRunStatus.Posted)
                throw new InvalidOperationException(Translator.GetString("This payroll run is not posted."));

            var dataProvider = BusinessDomain.DataAccessProvider;
            using var transaction = new DbTransaction(dataProvider);

            // A posted run without a stored entry ID still goes back to Calculated; only the
            // deletion is skipped.
            if (run.JournalEntryId.HasValue)
            {
                PostingEngine.ResolvePeriod(dataProvider, run.PayDate);

                dataProvider.DeleteJournalEntry(run.JournalEntryId.Value);
            }

            // Clearing the link and returning to Calculated lets Post run again for this run.
            run.JournalEntryId = null;
            run.Status = PayrollRunStatus.Calculated;
            run.CommitChanges();

            transaction.Complete();
        }

        /// <summary>
        /// Importo per un tipo di addendo (AmountKind), in base alla
        /// busta collettiva e agli addendi contributivi per ruolo.
        /// </summary>
        public static double AmountFor(PayrollRun run, RoleSums roleSums, AmountKind kind)
        {
            // A null RoleSums is replaced by an empty one, so the role-based kinds return 0
            // instead of throwing.
            roleSums = roleSums ?? new RoleSums();
            switch (kind)
            {
                case AmountKind.PayrollGross: return run.TotalGross;
                case AmountKind.PayrollDeductions: return run.TotalDeductions;
                case AmountKind.PayrollNet: return run.TotalNet;
                case AmountKind.PayrollEmployerCost: return run.TotalEmployerCost;
                case AmountKind.PayrollVacationProvision: return roleSums.Vacation;
                case AmountKind.PayrollSubsidyProvision: return roleSums.Subsidy;
                case AmountKind.PayrollLaborTax: return roleSums.LaborTax;
                case AmountKind.PayrollSocialSecurity: return roleSums.SocialSecurity;
                case AmountKind.PayrollEmployerCostUnassigned: return roleSums.Unassigned(run.TotalEmployerCost);
                default: return 0;
            }
        }

        private static RoleSums LoadRoleSums(long runId)
        {
            var sums = new RoleSums();
            // Sums only the employer-contribution lines of this run's payslips whose component has
            // a non-zero role, giving one row per role.
            using var reader = BusinessDomain.DataAccessProvider.ExecuteReader(@"
                SELECT c.Role, SUM(l.Amount)
                FROM hr_payslip_lines l
                INNER JOIN hr_payslips p ON p.ID = l.PayslipID
                INNER JOIN hr_salary_components c ON c.ID = l.ComponentID
                WHERE p.RunID = @runId AND l.Kind = @employerKind AND c.Role <> 0
                GROUP BY c.Role",
                new DbParam("runId", runId),
                new DbParam("employerKind", (int)SalaryComponentKind.EmployerContribution));
            while (reader.Read())
            {
                var role = (SalaryComponentRole)Convert.ToInt32(reader.GetValue(0));
                var sum = Convert.ToDouble(reader.GetValue(1));
                // Roles not listed here are ignored, and a role with no row keeps its default of
                // 0.
                switch (role)
                {
                    case SalaryComponentRole.VacationProvision: sums.Vacation = sum; break;
                    case SalaryComponentRole.SocialSecuritySubsidy: sums.Subsidy = sum; break;
                    case SalaryComponentRole.LaborForceTax: sums.LaborTax = sum; break;
                    case SalaryComponentRole.SocialSecurityContribution: sums.SocialSecurity = sum; break;
                }
            }
            return sums;
        }

        private static long GetCurrentCompanyId()
        {
            // A missing current company, or any exception while reading it, gives 0, and that
            // value is passed to every journal line.
            try { return BusinessDomain.CurrentCompany != null ? BusinessDomain.CurrentCompany.Id : 0L; }
            catch { return 0L; }
        }
    }
}
