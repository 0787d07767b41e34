using Warehouse.Business.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Contracts
{
    /// <summary>One billing period of a contract.</summary>
    public sealed class SchedulePeriod
    {
        public int Seq { get; set; }
        public DateTime Start { get; set; }        //  inclusive
        /// <summary>
        /// End is exclusive, so a one-month period from 1 Mar ends on 1 Apr.
        /// </summary>
        public DateTime End { get; set; }          //  exclusive
        public DateTime DueDate { get; set; }
        /// <summary>
        /// The share of a full period's amount; 1 means a whole period.
        /// </summary>
        public decimal Fraction { get; set; } = 1m;
        public bool IsPartial { get { return Fraction != 1m; } }
    }

    /// <summary>
    /// Turns a contract's header and lines into the rows of its billing plan.
    ///
    /// All of it is pure arithmetic over values it is handed, so a plan can be
    /// previewed without a database.
    /// </summary>
    public static class ContractSchedule
    {
        /// <summary>
        /// An open-ended contract is planned this far ahead and no further.
        /// </summary>
        public const int OpenEndedHorizonMonths = 12;

        /// <summary>
        /// How close the planned run must reach before another stretch is planned.
        /// </summary>
        public const int ExtendWhenWithinMonths = 3;

        /// <summary>
        /// Cuts [start, end) into billing periods.
        ///
        /// With a monthly unit and a <paramref name="billingDay"/>, a contract starting
        /// before its first billing day gets a stub period up to that day, and the
        /// following boundaries are counted in whole periods from it, pinned to the
        /// billing day. Otherwise boundaries are counted in whole periods from
        /// <paramref name="start"/>.
        /// <para/>
        /// An open-ended contract is planned up to <paramref name="horizon"/>, or
        /// <see cref="OpenEndedHorizonMonths"/> months from the start.
        /// <para/>
        /// <paramref name="prorate"/> shortens the first and last periods by their daily
        /// share, rounded to six places.
        /// </summary>
        public static List<SchedulePeriod> Periods(DateTime start, DateTime? end,
            ContractPeriodUnit unit, int count, int billingDay, bool prorate,
            ContractBillingTiming timing, DateTime? horizon = null)
        {
            List<SchedulePeriod> periods = new List<SchedulePeriod>();

            start = start.Date;
            // A count of zero or less is taken as one period per cut.
            count = Math.Max(1, count);

            // A fixed end date is inclusive, so one day is added to make it the exclusive bound.
            DateTime planTo = end.HasValue
                ? end.Value.Date.AddDays(1)
                : (horizon ?? start.AddMonths(OpenEndedHorizonMonths)).Date;
            // An empty or reversed range plans nothing.
            if (planTo <= start)
                return periods;

            //  with a sub-monthly or yearly unit the billing day has no work to do
            bool snapped = billingDay > 0 && unit == ContractPeriodUnit.Month;

            int seq = 0;
            DateTime previousEnd = start;
            int balance = 0;

            //  a contract starting mid-cycle gets a stub period up to the first cycle
            //  boundary, so the rest of the sequence stays on the billing day
            DateTime firstBoundary = snapped ? FirstBoundaryOnOrAfter(start, billingDay) : start;
            if (snapped && firstBoundary > start)
            {
                // The stub's prorating is measured against the whole cycle before the first
                // boundary, found by stepping back one period from it.
                DateTime preview = Advance(firstBoundary, unit, -count, billingDay);
                // The stub never runs past the plan's end, even where the plan ends before the
                // first billing day.
                DateTime stubEnd = Min(firstBoundary, planTo);
                periods.Add(Make(++seq, start, stubEnd, preview, firstBoundary, prorate, timing));
                previousEnd = stubEnd;
            }

            while (previousEnd < planTo)
            {
                //  cut only on whole periods counted from the first boundary
                DateTime periodStart = Advance(firstBoundary, unit, balance * count, billingDay);
                DateTime periodEnd = Advance(firstBoundary, unit, (balance + 1) * count, billingDay);
                balance++;

                // Boundaries that fall before the end of the stub or the last period are skipped,
                // so periods never overlap.
                if (periodStart >= previousEnd)
                {
                    DateTime boundaryEnd = Min(periodEnd, planTo);
                    periods.Add(Make(++seq, periodStart, boundaryEnd, periodStart, periodEnd, prorate, timing));
                    previousEnd = boundaryEnd;

                    // Stops after 2000 periods, so a very small unit over a long range cannot
                    // build an unbounded list.
                    if (periods.Count > 2000) break; // unit too small for the range — refuse to explode
                }
            }

            return periods;
        }

        /// <summary>
        /// One period's share of the base amount, rounded to cents.
        /// </summary>
        public static decimal PeriodAmount(decimal baseAmount, decimal fraction)
        {
            // Midpoints round away from zero: 0.125 becomes 0.13.
            return Math.Round(baseAmount * fraction, 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Splits a total across milestone shares. Where the percentage shares add up to
        /// one hundred, whatever rounding leaves over is put on the first positive share
        /// so the parts equal the whole exactly.
        /// </summary>
        public static List<decimal> MilestoneAmounts(decimal total, IList<double> percents, IList<decimal> typedAmounts = null)
        {
            List<decimal> amounts = new List<decimal>();
            if (percents == null || percents.Count == 0) return amounts;

            decimal assigned = 0m;
            int anchor = -1;
            for (int i = 0; i < percents.Count; i++)
            {
                if (percents[i] > 0)
                {
                    // Each share is rounded on its own; 100 split 33.33/33.33/33.34 gives 33.33,
                    // 33.33, 33.34.
                    decimal part = Math.Round(total * (decimal)percents[i] / 100m, 2, MidpointRounding.AwayFromZero);
                    amounts.Add(part);
                    assigned += part;
                    if (anchor < 0) anchor = i;
                }
                else
                {
                    //  a fixed amount is kept as typed
                    decimal fixedAmount = typedAmounts != null && i < typedAmounts.Count ? typedAmounts[i] : 0m;
                    amounts.Add(fixedAmount);
                }
            }

            double shareTotal = percents.Where(p => p > 0).Sum();
            // The rounding remainder goes onto the first positive share only when the shares total
            // 100 within 0.0001; otherwise the parts are left as rounded.
            if (anchor >= 0 && Math.Abs(shareTotal - 100.0) < 0.0001)
                amounts[anchor] += total - assigned;

            return amounts;
        }

        /// <summary>
        /// The recurring value of a set of lines — the figure that is divided across
        /// periods.
        /// </summary>
        public static decimal RecurringBase(IEnumerable<ContractLine> lines)
        {
            return lines.Where(l => l.IsActive && l.Kind == ContractLineKind.Recurring).Sum(l => l.Total);
        }

        public static decimal OneOffTotal(IEnumerable<ContractLine> lines)
        {
            return lines.Where(l => l.IsActive && l.Kind == ContractLineKind.OneOff).Sum(l => l.Total);
        }

        /// <summary>
        /// Builds the planned rows for a contract — periodic cuts, or one planned row
        /// per milestone.
        ///
        /// For a milestone contract the rows already exist, so they are returned
        /// renumbered with their amounts worked out.
        /// </summary>
        public static List<ContractScheduleEntry> Build(Contract contract, IList<ContractLine> lines,
            IList<ContractScheduleEntry> milestones, DateTime? horizon = null)
        {
            List<ContractScheduleEntry> entries = new List<ContractScheduleEntry>();

            if (contract.BillingMode == ContractBillingMode.Periodic)
            {
                decimal recurring = RecurringBase(lines);
                foreach (SchedulePeriod period in Periods(contract.StartDate, contract.EndDate,
                    contract.PeriodUnit, contract.PeriodCount, contract.BillingDay, contract.Prorate,
                    contract.BillingTiming, horizon))
                {
                    entries.Add(new ContractScheduleEntry
                    {
                        ContractId = contract.Id,
                        Seq = period.Seq,
                        Kind = ContractScheduleKind.Period,
                        PeriodStart = period.Start,
                        PeriodEnd = period.End,
                        DueDate = period.DueDate,
                        Description = string.Format("{0:yyyy-MM-dd} – {1:yyyy-MM-dd}", period.Start, period.End.AddDays(-1)),
                        Amount = PeriodAmount(recurring, period.Fraction),
                        Status = ContractScheduleStatus.Planned
                    });
                }
            }
            else if (contract.BillingMode == ContractBillingMode.Milestones && milestones != null)
            {
                decimal oneOff = OneOffTotal(lines);
                List<decimal> amounts = MilestoneAmounts(oneOff,
                    milestones.Select(m => m.SharePercent).ToList(),
                    milestones.Select(m => m.Amount).ToList());

                int seq = 0;
                foreach (ContractScheduleEntry milestone in milestones)
                {
                    entries.Add(new ContractScheduleEntry
                    {
                        Id = milestone.Id,
                        ContractId = contract.Id,
                        Seq = ++seq,
                        Kind = ContractScheduleKind.Milestone,
                        DueDate = milestone.DueDate,
                        Description = milestone.Description ?? string.Empty,
                        SharePercent = milestone.SharePercent,
                        Amount = amounts[seq - 1],
                        Status = ContractScheduleStatus.Planned,
                        Note = milestone.Note
                    });
                }
            }

            return entries;
        }

        /// <summary>
        /// The periods that make an open-ended periodic contract's planned run reach
        /// <paramref name="horizon"/>.
        ///
        /// What is returned is only what lies beyond the run that is already planned, so
        /// repeating the call with the returned rows stored adds nothing.
        /// </summary>
        public static List<ContractScheduleEntry> Extend(Contract contract, IList<ContractLine> lines,
            IList<ContractScheduleEntry> existing, DateTime horizon)
        {
            List<ContractScheduleEntry> added = new List<ContractScheduleEntry>();

            //  milestones and fixed-term contracts have no run to roll forward
            if (contract.BillingMode != ContractBillingMode.Periodic || contract.EndDate.HasValue)
                return added;

            //  where the planned run stands, and the last number it used; the new rows
            //  carry on from that number
            DateTime from = contract.StartDate.Date;
            int seq = 0;
            foreach (ContractScheduleEntry row in existing ?? new List<ContractScheduleEntry>())
            {
                // Only period rows move the start point forward; the highest Seq of any row kind
                // is carried on.
                if (row.Kind == ContractScheduleKind.Period && row.PeriodEnd.HasValue && row.PeriodEnd.Value > from)
                    from = row.PeriodEnd.Value;
                if (row.Seq > seq)
                    seq = row.Seq;
            }

            // Nothing is added when the planned run already reaches the horizon.
            if (horizon <= from)
                return added;

            decimal recurring = RecurringBase(lines);
            foreach (SchedulePeriod period in Periods(contract.StartDate, null, contract.PeriodUnit,
                contract.PeriodCount, contract.BillingDay, contract.Prorate, contract.BillingTiming, horizon))
            {
                // Periods are recomputed from the contract start so boundaries match the stored
                // ones; those starting before the run's end are skipped.
                if (period.Start < from)
                    continue;

                added.Add(new ContractScheduleEntry
                {
                    ContractId = contract.Id,
                    Seq = ++seq,
                    Kind = ContractScheduleKind.Period,
                    PeriodStart = period.Start,
                    PeriodEnd = period.End,
                    DueDate = period.DueDate,
                    Description = string.Format("{0:yyyy-MM-dd} – {1:yyyy-MM-dd}", period.Start, period.End.AddDays(-1)),
                    Amount = PeriodAmount(recurring, period.Fraction),
                    Status = ContractScheduleStatus.Planned
                });
            }

            return added;
        }

        /// <summary>
        /// Builds fresh planned rows for a contract from its current terms, to replace
        /// the rows still <c>Planned</c>.
        ///
        /// The rows that carry history — every status other than <c>Planned</c> — are not
        /// returned; the new rows are numbered after the highest of them and, for a
        /// periodic contract, start where the last of them ends.
        /// </summary>
        public static List<ContractScheduleEntry> RebuildPlanned(Contract contract, IList<ContractLine> lines,
            IList<ContractScheduleEntry> existing)
        {
            List<ContractScheduleEntry> rows = new List<ContractScheduleEntry>();
            existing = existing ?? new List<ContractScheduleEntry>();

            //  the rows with history, and the numbers they already occupy — the new run
            //  starts after the highest of them
            List<ContractScheduleEntry> settled = existing.Where(e => e.Status != ContractScheduleStatus.Planned).ToList();
            // New rows are numbered after the highest settled row, so Seq numbers of kept history
            // are never reused.
            int seq = settled.Count == 0 ? 0 : settled.Max(e => e.Seq);

            if (contract.BillingMode == ContractBillingMode.Periodic)
            {
                //  where the kept periods end is where the new run picks up — new periods
                //  under the current cut and amount
                DateTime from = settled
                    .Where(e => e.PeriodEnd.HasValue)
                    .Select(e => e.PeriodEnd.Value)
                    .DefaultIfEmpty(contract.StartDate.Date)
                    .Max();

                // An open-ended contract is replanned as far as any existing row reached, or
                // twelve months from the start if none did.
                DateTime? horizon = contract.EndDate == null
                    ? existing.Where(e => e.PeriodEnd.HasValue).Select(e => e.PeriodEnd.Value)
                        .DefaultIfEmpty(contract.StartDate.Date.AddMonths(OpenEndedHorizonMonths)).Max()
                    : (DateTime?)null;

                decimal recurring = RecurringBase(lines);
                foreach (SchedulePeriod period in Periods(contract.StartDate, contract.EndDate, contract.PeriodUnit,
                    contract.PeriodCount, contract.BillingDay, contract.Prorate, contract.BillingTiming, horizon))
                {
                    // Periods starting before the last settled end are already billed and are not
                    // replanned.
                    if (period.Start < from) continue;

                    rows.Add(new ContractScheduleEntry
                    {
                        ContractId = contract.Id,
                        Seq = ++seq,
                        Kind = ContractScheduleKind.Period,
                        PeriodStart = period.Start,
                        PeriodEnd = period.End,
                        DueDate = period.DueDate,
                        Description = string.Format("{0:yyyy-MM-dd} – {1:yyyy-MM-dd}", period.Start, period.End.AddDays(-1)),
                        Amount = PeriodAmount(recurring, period.Fraction),
                        Status = ContractScheduleStatus.Planned
                    });
                }
            }
            else if (contract.BillingMode == ContractBillingMode.Milestones)
            {
                //  the planned milestones keep their identity and only their amounts are
                //  worked out against the lines' total
                List<ContractScheduleEntry> planned = existing
                    .Where(e => e.Status == ContractScheduleStatus.Planned && e.Kind == ContractScheduleKind.Milestone)
                    .OrderBy(e => e.Seq).ToList();

                foreach (ContractScheduleEntry row in Build(contract, lines, planned))
                {
                    // Build numbers from one, so rows are renumbered after the settled ones.
                    row.Seq = ++seq;
                    rows.Add(row);
                }
            }

            return rows;
        }

        private static SchedulePeriod Make(int seq, DateTime start, DateTime end, DateTime fullStart, DateTime fullEnd,
            bool prorate, ContractBillingTiming timing)
        {
            decimal fraction = 1m;
            if (prorate)
            {
                // A full period of zero days is counted as one, so the division never divides by
                // zero.
                int full = Math.Max(1, (fullEnd - fullStart).Days);
                int actual = Math.Max(0, (end - start).Days);
                // A period of full length keeps exactly 1, so it is never marked partial by
                // rounding.
                fraction = actual == full
                    ? 1m
                    : Math.Round((decimal)actual / (decimal)full, 6, MidpointRounding.AwayFromZero);
            }

            return new SchedulePeriod
            {
                Seq = seq,
                Start = start,
                End = end,
                DueDate = timing == ContractBillingTiming.PeriodEnd ? end.AddDays(-1) : start,
                Fraction = fraction
            };
        }

        /// <summary>
        /// Steps from <paramref name="origin"/> by <paramref name="steps"/> periods,
        /// pinning month arithmetic onto the billing day, clamped to the month's length.
        /// </summary>
        private static DateTime Advance(DateTime origin, ContractPeriodUnit unit, int steps, int billingDay)
        {
            switch (unit)
            {
                case ContractPeriodUnit.Day:
                    return origin.AddDays(steps);
                case ContractPeriodUnit.Week:
                    return origin.AddDays(7 * steps);
                case ContractPeriodUnit.Year:
                    return origin.AddYears(steps);
                default:
                    DateTime viaMonth = origin.AddMonths(steps);
                    if (billingDay > 0)
                    {
                        // The billing day is clamped to the month's length: day 31 in February
                        // gives 28 or 29.
                        int day = Math.Min(billingDay, DateTime.DaysInMonth(viaMonth.Year, viaMonth.Month));
                        return new DateTime(viaMonth.Year, viaMonth.Month, day);
                    }
                    return viaMonth;
            }
        }

        /// <summary>The first anniversary falling on or after the start date.</summary>
        private static DateTime FirstBoundaryOnOrAfter(DateTime start, int billingDay)
        {
            int day = Math.Min(billingDay, DateTime.DaysInMonth(start.Year, start.Month));
            DateTime candidate = new DateTime(start.Year, start.Month, day);
            // When the billing day this month has already passed, the boundary moves to the next
            // month, again clamped to its length.
            if (candidate < start)
            {
                DateTime next = start.AddMonths(1);
                day = Math.Min(billingDay, DateTime.DaysInMonth(next.Year, next.Month));
                candidate = new DateTime(next.Year, next.Month, day);
            }
            return candidate;
        }

        private static DateTime Min(DateTime a, DateTime b)
        {
            return a < b ? a : b;
        }
    }
}
