using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Accounting
{
    /// <summary>
    /// A named budget (e.g. "FY2026 plan", "Aggressive growth") that owns up to 12 months × N accounts
    /// of budget figures. Multiple budgets per company are supported.
    /// </summary>
    public class Budget
    {
        [DbColumn(DataField.BudgetId)]
        public long Id { get; set; }

        [DbColumn(DataField.BudgetName, 255)]
        public string Name { get; set; } = string.Empty;

        [DbColumn(DataField.BudgetYear)]
        public int Year { get; set; }

        [DbColumn(DataField.BudgetIsActive)]
        public bool IsActive { get; set; } = true;

        public Budget CommitChanges()
        {
            // Inserts or updates in one call and returns the instance for chaining.
            BusinessDomain.DataAccessProvider.AddUpdateBudget(this);
            return this;
        }

        /// <summary>All budgets (so a report can offer a picker).</summary>
        public static LazyListModel<Budget> GetAll()
            => BusinessDomain.DataAccessProvider.GetAllBudgets<Budget>();

        /// <summary>
        /// Loads all budgets and scans them, so the lookup costs as much as GetAll.
        /// </summary>
        public static Budget? GetById(long id)
            => GetAll().FirstOrDefault(b => b.Id == id);

        public static void Delete(long id)
            => BusinessDomain.DataAccessProvider.DeleteBudget(id);
    }

    /// <summary>
    /// One row of a <see cref="Budget"/> - the planned amount for a single (account, month) pair.
    /// <see cref="AccountId"/> is the chart-of-accounts Id.
    /// </summary>
    public class BudgetLine
    {
        [DbColumn(DataField.BudgetLineId)]
        public long Id { get; set; }

        [DbColumn(DataField.BudgetLineBudgetId)]
        public long BudgetId { get; set; }

        [DbColumn(DataField.BudgetLineAccountId)]
        public long AccountId { get; set; }

        /// <summary>1..12. Lines outside that range are skipped by <see cref="Replace"/>.</summary>
        [DbColumn(DataField.BudgetLineMonth)]
        public int Month { get; set; }

        [DbColumn(DataField.BudgetLineAmount)]
        public double Amount { get; set; }

        public static List<BudgetLine> GetForBudget(long budgetId)
            => BusinessDomain.DataAccessProvider.GetBudgetLines<BudgetLine>(budgetId).ToList();

        /// <summary>
        /// Replace the entire line set of a budget. Lines without an account, outside months 1..12
        /// or with a zero amount are not saved.
        /// </summary>
        public static void Replace(long budgetId, IEnumerable<BudgetLine> lines)
            => BusinessDomain.DataAccessProvider.ReplaceBudgetLines(
                budgetId, lines.Where(l => l.AccountId > 0 && l.Month >= 1 && l.Month <= 12 && l.Amount != 0));
    }

    /// <summary>
    /// One cell of a Budget-vs-Actual report.
    /// </summary>
    public readonly struct BudgetVsActual
    {
        /// <summary>
        /// Immutable, so one report cell cannot be altered after it is built.
        /// </summary>
        public BudgetVsActual(double budgeted, double actual)
        {
            Budgeted = budgeted;
            Actual = actual;
        }

        public double Budgeted { get; }
        public double Actual { get; }

        /// <summary>Actual minus Budgeted. Sign convention is whatever the caller stamped in (income positive, expense negative).</summary>
        public double Variance => Actual - Budgeted;

        /// <summary>Variance as a % of |Budgeted|; null when Budgeted is 0 (division by zero, undefined).</summary>
        public double? VariancePercent => Budgeted == 0 ? null : Math.Round((Actual - Budgeted) / Math.Abs(Budgeted) * 100d, 1);
    }
}
