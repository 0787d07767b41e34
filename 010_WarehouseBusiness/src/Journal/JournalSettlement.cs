/*
 * Declares plain data carriers for settlement: the pending amount of an account, one application
 * of money to an account, the plan that totals and lists those applications, and an input line
 * with its own rate and coefficient. None of them holds logic. Every setter except
 * SettlementLine's is internal, so outside this assembly the other objects are read-only.
 */
using System.Collections.Generic;
using Warehouse.Data.Model;

namespace Warehouse.Business.Journal
{
    // Data types describing settlement plans and their applications to accounts.
    public sealed class PendingAccount
    {
        /// <summary>
        /// Pending is the only member that can change after construction, and only code in this
        /// assembly can change it.
        /// </summary>
        public PendingAccount(long accountId, decimal pending)
        {
            AccountId = accountId;
            Pending = pending;
        }

        public long AccountId { get; }
        public decimal Pending { get; internal set; }
    }

    public sealed class SettlementApplication
    {
        public long AccountId { get; internal set; }
        public decimal AmountBase { get; internal set; }
        public decimal AmountReal { get; internal set; }
        public decimal Rate { get; internal set; }
        public decimal Coefficient { get; internal set; }
    }

    public sealed class SettlementPlan
    {
        public decimal TotalBaseReceived { get; internal set; }
        public decimal TotalBaseApplied { get; internal set; }
        public decimal TotalBaseExcess { get; internal set; }
        public decimal TotalRealExcess { get; internal set; }
        /// <summary>
        /// Get-only, so the list cannot be replaced, but anyone holding the plan can still add or
        /// remove applications.
        /// </summary>
        public List<SettlementApplication> Applications { get; } = new List<SettlementApplication>();
    }

    public sealed class SettlementLine
    {
        public decimal AmountReal { get; set; }
        public decimal Rate { get; set; } = 1;
        public decimal Coefficient { get; set; } = 1;
    }
}
