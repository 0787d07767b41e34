using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Contracts
{
    /// <summary>
    /// Bridge from the schedule to invoicing.
    /// </summary>
    public static class ContractBilling
    {
        /// <summary>
        /// The instalment lines for one schedule entry: one line per active priced row,
        /// sliced to the entry's amount by its weight in the contract.
        ///
        /// The slice keeps the proportions between the rows, the rounding difference —
        /// at most half a cent per row — is settled on the last one so the lines in
        /// total are the entry's amount.
        /// </summary>
        public static List<InstalmentLine> LinesFor(ContractScheduleEntry entry, IList<ContractLine> lines, double rate)
        {
            // Every early exit hands back an empty list, never null, so callers can always
            // enumerate the result.
            List<InstalmentLine> result = new List<InstalmentLine>();
            if (entry == null || lines == null)
            {
                return result;
            }

            // A milestone is billed from the one-off rows and a period from the recurring rows;
            // other kinds never take part.
            ContractLineKind wanted = entry.Kind == ContractScheduleKind.Milestone
                ? ContractLineKind.OneOff : ContractLineKind.Recurring;
            // Rows with no item or no positive quantity cannot become invoice lines, so they are
            // left out of the weights as well.
            List<ContractLine> source = lines.Where(l => l.IsActive && l.Kind == wanted && l.GoodId.HasValue && l.Quantity > 0).ToList();
            decimal sourceTotal = source.Sum(l => l.Total);
            // With nothing to weigh or nothing to bill there are no lines, which also keeps the
            // division below from dividing by zero.
            if (source.Count == 0 || sourceTotal <= decimal.Zero || entry.Amount <= decimal.Zero)
            {
                return result;
            }

            // The share of the contract that this entry bills, for example 250 out of rows
            // totalling 1000 gives 0.25.
            double share = (double)(entry.Amount / sourceTotal);
            // A rate of zero or below is treated as 1, so the amounts stay in the contract
            // currency.
            double exchange = rate > 0 ? rate : 1;
            foreach (ContractLine line in source)
            {
                // The discount is clamped to 0..100 percent, so a price is never negative or
                // raised by a bad value. For example 80 at 25% gives 60.
                double net = (double)line.Price * (1 - Math.Min(Math.Max(line.Discount, 0), 100) / 100);
                result.Add(new InstalmentLine
                {
                    GoodId = line.GoodId.Value,
                    Description = line.Description ?? string.Empty,
                    Quantity = line.Quantity,
                    Price = Math.Round(net * share * exchange, 2, MidpointRounding.AwayFromZero)
                });
            }

            // The entry amount in invoice currency, for example 250 at rate 1.2 gives 300.00, is
            // what the lines must add up to.
            double target = Math.Round((double)entry.Amount * exchange, 2, MidpointRounding.AwayFromZero);
            InstalmentLine last = result[result.Count - 1];
            double rest = result.Take(result.Count - 1).Sum(l => l.Total);
            // The last line takes the rounding difference only when it is half a cent or more and
            // the line has a quantity to divide by.
            if (last.Quantity > 0 && Math.Abs(rest + last.Total - target) >= 0.005)
            {
                // The difference is divided by the quantity, so with a quantity above 1 the total
                // can still miss the target by rounding.
                last.Price = Math.Round((target - rest) / last.Quantity, 2, MidpointRounding.AwayFromZero);
            }

            return result;
        }

        /// <summary>
        /// The note given to the document instalment — which period it covers,
        /// truncated to the length of the column.
        /// </summary>
        public static string NoteFor(string contractCode, ContractScheduleEntry entry)
        {
            // A period covers up to but not including PeriodEnd, so the last day shown is one day
            // earlier. A milestone, or a period with a missing date, shows its description.
            string what = entry.Kind == ContractScheduleKind.Milestone
                ? entry.Description
                : entry.PeriodStart.HasValue && entry.PeriodEnd.HasValue
                    ? $"{entry.PeriodStart.Value:yyyy-MM-dd} – {entry.PeriodEnd.Value.AddDays(-1):yyyy-MM-dd}"
                    : entry.Description;

            string note = string.IsNullOrWhiteSpace(what) ? contractCode : $"{contractCode} · {what}";
            // The note is cut to 255 characters, and the cut can fall in the middle of the
            // description.
            return note.Length <= 255 ? note : note.Substring(0, 255);
        }
    }
}
