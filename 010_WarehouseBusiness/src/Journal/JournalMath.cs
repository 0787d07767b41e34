using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Warehouse.Business.Journal
{
    /// <summary>Strategy allocating an amount across N payments.</summary>
    public enum JournalDistribution
    {
        /// <summary>First payment takes the remainder, the others the equal share.</summary>
        EqualFirstRemainder,
        DivisibleByTen,
        DivisibleByFive,
        EqualAll,
        /// <summary>User-specified amount per payment.</summary>
        Manual
    }

    /// <summary>Pure computations of the journal implementation. No database access.</summary>
    public static class JournalMath
    {
        /// <summary>Tolerance used when comparing a total with the amounts paid against it.</summary>
        public const decimal SettlementTolerance = 0.01m;

        /// <summary>amount_base = amount_real / (rate * coefficient), rounded down to cents.</summary>
        public static decimal ComputeAmountBase(decimal amountReal, decimal rate, decimal coefficient)
        {
            decimal divisor = rate * coefficient;
            // A zero or negative rate or coefficient leaves the amount unconverted instead of
            // dividing by zero or flipping the sign.
            if (divisor <= 0m)
                return amountReal;

            // Flooring to cents keeps the base from exceeding what the real amount can buy; for
            // example, 100.00 at rate 3 and coefficient 1 gives 33.33.
            return Math.Floor(amountReal / divisor * 100m) / 100m;
        }

        /// <summary>amount_real = ceiling(amount_base * rate * coefficient), in cents.</summary>
        public static decimal ComputeAmountReal(decimal amountBase, decimal rate, decimal coefficient)
        {
            decimal factor = rate * coefficient;
            // With a non-positive factor the base amount passes through unconverted, matching
            // ComputeAmountBase.
            if (factor <= 0m)
                return amountBase;

            // Ceiling is the opposite rounding to ComputeAmountBase, so converting 33.33 back at
            // factor 3 gives 99.99 and the real side never comes out short.
            return Math.Ceiling(amountBase * factor * 100m) / 100m;
        }

        /// <summary>Total of a split account (the written total wins).</summary>
        public static decimal PartTotal(decimal writtenTotal, int quantity, decimal unitPrice)
            => writtenTotal > 0m ? writtenTotal : quantity * unitPrice;

        /// <summary>Compares two amounts rounded to cents.</summary>
        public static bool AreAmountsEqual(decimal a, decimal b) => Math.Round(a, 2) == Math.Round(b, 2);

        /// <summary>Rate = 1 / ExchangeRate.</summary>
        public static decimal RateFromErp(double exchangeRate)
        {
            // A zero or negative exchange rate falls back to rate 1 rather than dividing by zero.
            if (exchangeRate <= 0d)
                return 1m;
            // The double is converted to decimal before the division, so this throws
            // OverflowException for values beyond the decimal range.
            return 1m / (decimal)exchangeRate;
        }

        /// <summary>Fully covered (tolerance of one cent).</summary>
        public static bool IsCovered(decimal accountTotal, decimal approvedBase, int approvedCount)
            => approvedCount > 0 && accountTotal - approvedBase <= SettlementTolerance;

        /// <summary>
        /// Downgrades IsPaid when not covered anymore; NEVER downgrades any other status.
        /// </summary>
        public static JournalAccountStatus EvaluateStatus(JournalAccountStatus current, decimal accountTotal,
            decimal approvedBase, int approvedCount)
        {
            // An account with no approved payments is never covered, even when its total is zero.
            if (IsCovered(accountTotal, approvedBase, approvedCount))
                return JournalAccountStatus.IsPaid;
            // Only IsPaid is downgraded, and always to Waiting; any other status is returned
            // unchanged when not covered.
            if (current == JournalAccountStatus.IsPaid)
                return JournalAccountStatus.Waiting;
            return current;
        }

        /// <summary>Remaining total: the tolerance rounds the remainder down to 0.</summary>
        public static decimal Remaining(decimal accountTotal, decimal allPaymentsBase)
        {
            decimal rest = accountTotal - allPaymentsBase;
            // A remainder of a cent or less counts as settled, but only once something has been
            // paid; an account with no payments keeps even a tiny remainder.
            if (allPaymentsBase > 0m && rest <= SettlementTolerance)
                return 0m;
            // Overpayment is clamped to zero and never returned as a negative remainder.
            return rest > 0m ? rest : 0m;
        }

        /// <summary>
        /// Distributes the amounts that actually came in over the pending accounts in order;
        /// whatever is left over is reported as excess.
        /// </summary>
        public static SettlementPlan DistributeFifo(IEnumerable<SettlementLine> lines, IEnumerable<PendingAccount> pendingAccounts)
        {
            var plan = new SettlementPlan();
            if (lines == null)
                return plan;

            // The accounts are copied so that reducing Pending here leaves the caller's objects
            // untouched; accounts with nothing pending are dropped up front.
            var pending = (pendingAccounts ?? Enumerable.Empty<PendingAccount>())
                .Select(a => new PendingAccount(a.AccountId, a.Pending))
                .Where(a => a.Pending > 0m)
                .ToList();

            foreach (var line in lines)
            {
                if (line == null || line.AmountReal <= 0m)
                    continue;

                // Allocation runs in base currency, and each line converts with its own rate and
                // coefficient.
                decimal remaining = ComputeAmountBase(line.AmountReal, line.Rate, line.Coefficient);
                plan.TotalBaseReceived += remaining;

                foreach (var account in pending)
                {
                    if (remaining <= 0m)
                        break;
                    if (account.Pending <= 0m)
                        continue;

                    // Accounts are filled in list order, and each one is filled completely before
                    // the next receives anything.
                    decimal applied = Math.Min(remaining, account.Pending);
                    plan.Applications.Add(new SettlementApplication
                    {
                        AccountId = account.AccountId,
                        AmountBase = applied,
                        AmountReal = ComputeAmountReal(applied, line.Rate, line.Coefficient),
                        Rate = line.Rate,
                        Coefficient = line.Coefficient
                    });
                    plan.TotalBaseApplied += applied;

                    account.Pending -= applied;
                    remaining -= applied;
                }

                // Whatever no pending account could absorb becomes excess, counted in both base
                // and real terms.
                if (remaining > 0m)
                {
                    plan.TotalBaseExcess += remaining;
                    plan.TotalRealExcess += ComputeAmountReal(remaining, line.Rate, line.Coefficient);
                }
            }

            return plan;
        }

        /// <summary>
        /// Distributes an amount over n payments with one of the five distribution modes.
        /// The remainder keeps the "first payment absorbs it" behaviour.
        /// </summary>
        public static List<decimal> DistributeAmount(decimal amount, int count, JournalDistribution distribution,
            string manualDistribution = null)
        {
            var result = new List<decimal>();
            if (count <= 0)
                return result;

            if (distribution == JournalDistribution.Manual)
            {
                if (!string.IsNullOrWhiteSpace(manualDistribution))
                {
                    // Commas and slashes both act as separators, so "100/50,25" yields three
                    // amounts.
                    foreach (var token in manualDistribution.Split(new[] { ',', '/' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        decimal value;
                        // The invariant culture is tried first and the current culture is the
                        // fallback; tokens that parse in neither are dropped and do not occupy a
                        // slot.
                        if (decimal.TryParse(token.Trim(), NumberStyles.Any, CultureInfo.InvariantCulture, out value)
                            || decimal.TryParse(token.Trim(), out value))
                            result.Add(value);
                    }
                }
                // The list is padded with zeros or truncated to exactly count entries, so it is
                // not guaranteed to add up to amount.
                while (result.Count < count)
                    result.Add(0m);
                if (result.Count > count)
                    result = result.Take(count).ToList();
                return result;
            }

            // Equal amounts: every batch gets the equal share, the whole remainder (including the
            // cents) is added to the first batch.
            if (distribution == JournalDistribution.EqualFirstRemainder)
            {
                // For example, 100 over 3 gives 33.33 each and 33.34 for the first, so the total
                // stays exactly 100.
                decimal equal = Math.Round(amount / count, 2);
                result.Add(amount - equal * (count - 1));
                for (int i = 1; i < count; i++)
                    result.Add(equal);
                return result;
            }

            int divisor;
            switch (distribution)
            {
                case JournalDistribution.DivisibleByTen:
                    divisor = 10;
                    break;
                case JournalDistribution.DivisibleByFive:
                    divisor = 5;
                    break;
                default: // EqualAll
                    divisor = 1;
                    break;
            }

            // These modes work in whole units only, so the cents of amount are rounded away and
            // lost.
            int intAmount = (int)Math.Round(amount);
            int rest = intAmount % divisor;
            int divisible = intAmount - rest;
            // When the amount is too small to give every payment one multiple of the divisor, the
            // split falls back to whole units.
            if (divisible < count * divisor)
            {
                divisible = intAmount;
                rest = 0;
                divisor = 1;
            }

            int perCount = divisible / divisor;
            int divInt = perCount / count;
            int divRest = perCount % count;

            for (int i = 0; i < count; i++)
                result.Add((divInt + (i < divRest ? 1 : 0)) * divisor);

            if (rest > 0)
                result[0] += rest;

            return result;
        }

        /// <summary>
        /// How many payments fit into the duration. A positive manual interval overrides the
        /// periodicity; without either, 30 days are used. At least one payment is returned.
        /// </summary>
        public static int PaymentCount(int durationDays, int periodicityDays, int? manualIntervalDays)
        {
            int interval = manualIntervalDays.HasValue && manualIntervalDays.Value > 0
                ? manualIntervalDays.Value
                : periodicityDays;
            if (interval <= 0)
                interval = 30;

            // Integer division drops any partial period, so 45 days at a 30-day interval give one
            // payment.
            int count = durationDays / interval;
            return count > 0 ? count : 1;
        }
    }
}
