using Newtonsoft.Json.Linq;
using Warehouse.Business;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business.Contracts
{
    /// <summary>
    /// The rule for what a renewal extends: the end of the next term and the start of
    /// the term now in force.
    /// </summary>
    public static class ContractRenewalTerms
    {
        /// <summary>
        /// The last day of the term that follows the range from <paramref name="termStart"/>
        /// to <paramref name="termEnd"/>.
        ///
        /// Where the end is the day before the same day of a later month the range is a
        /// whole number of calendar months and the next term is measured in months; any
        /// other range keeps its length in days.
        /// </summary>
        public static DateTime NextEnd(DateTime termStart, DateTime termEnd)
        {
            // Times of day are dropped so the day counts below work on whole days.
            termStart = termStart.Date;
            termEnd = termEnd.Date;

            //  defensive only; a range with no length is treated as one day
            if (termEnd < termStart)
                termEnd = termStart;

            DateTime after = termEnd.AddDays(1);
            // Calendar months from the start to the day after the end; e.g. 15 Jan to 14 Apr gives
            // after = 15 Apr and months = 3.
            int months = (after.Year - termStart.Year) * 12 + (after.Month - termStart.Month);

            // A range ending the day before the start's day of month is whole months; 15 Jan–14
            // Apr renews to 14 Jul.
            if (months >= 1 && after.Day == termStart.Day)
                return after.AddMonths(months).AddDays(-1);

            // Otherwise the length in days is kept: 1 Jan–10 Jan is 10 days, so the next term ends
            // 20 Jan.
            int length = (after - termStart).Days;
            return termEnd.AddDays(length);
        }

        /// <summary>
        /// The start of the term now in force — the day after the end recorded with the
        /// latest renewal.  Contracts that were never renewed, or whose latest renewal
        /// has no recorded end, run from their own start date.
        /// </summary>
        public static DateTime CurrentTermStart(Contract contract, IEnumerable<ContractEvent> events)
        {
            // The latest renewal wins; events at the same moment are ordered by id, highest first.
            DateTime? end = PreviousEndOf((events ?? Enumerable.Empty<ContractEvent>())
                .Where(e => e.Kind == ContractEventKind.Renewed)
                .OrderByDescending(e => e.At)
                .ThenByDescending(e => e.Id)
                .FirstOrDefault());

            return end.HasValue ? end.Value.Date.AddDays(1) : contract.StartDate.Date;
        }

        /// <summary>
        /// The end that a recorded renewal replaced, read from the event's JSON data,
        /// or null where the renewal never recorded one or the data cannot be read.
        /// </summary>
        public static DateTime? PreviousEndOf(ContractEvent renewal)
        {
            // Missing or blank data means no recorded end, not an error.
            if (renewal == null || string.IsNullOrWhiteSpace(renewal.Data))
                return null;

            // Any unreadable JSON or date is treated as no recorded end, so the term falls back to
            // the contract's start.
            try
            {
                JToken token = JObject.Parse(renewal.Data)["previousEnd"];
                return token == null || token.Type == JTokenType.Null ? null : token.ToObject<DateTime>();
            }
            catch
            {
                return null;
            }
        }
    }
}
