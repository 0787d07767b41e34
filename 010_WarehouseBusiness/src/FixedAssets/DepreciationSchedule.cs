using System;
using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.FixedAssets
{
    /// <summary>One month of an asset's depreciation plan.</summary>
    public class DepreciationPeriod
    {
        public int Year { get; set; }

        public int Month { get; set; }

        /// <summary>The last day of the period's month.</summary>
        public DateTime Date
        {
            get { return new DateTime(Year, Month, DateTime.DaysInMonth(Year, Month)); }
        }

        public double Amount { get; set; }

        public double AccumulatedAfter { get; set; }

        /// <summary>True when the period falls in or before the given year and month.</summary>
        public bool IsBefore(int year, int month)
        {
            // The given month itself counts, so a period in March is "before" March of the same
            // year.
            return Year < year || (Year == year && Month <= month);
        }
    }

    /// <summary>
    /// Turns an asset and an accounting period into the money that period gets.
    /// </summary>
    /// <remarks>
    /// Straight line spreads the depreciable amount evenly across the months the
    /// asset is in service. Declining balance instead charges a fixed percentage
    /// of whatever is left unpaid, which front-loads the charge.
    ///
    /// The schedule runs from the month of the in-service date — a machine put
    /// into service in March is not written down in a period it spent broken in a
    /// warehouse — and stops once the whole depreciable amount is gone.
    ///
    /// Rounding always comes off the final month, so the periods add up to the
    /// depreciable amount to the cent and the asset ends exactly at its salvage
    /// value. A naive even split would leave a few cents of residue behind.
    /// </remarks>
    public static class DepreciationSchedule
    {
        /// <summary>All of the asset's periods, in order.</summary>
        public static List<DepreciationPeriod> Build(FixedAsset asset, int precision = 2)
        {
            List<DepreciationPeriod> result = new List<DepreciationPeriod>();

            // An asset with no in-service date gets an empty schedule, so no period can ever be
            // charged for it.
            if (asset == null || asset.UsefulLifeMonths <= 0 || !asset.InServiceDate.HasValue)
                return result;

            // Rounded before the test, so a difference smaller than a cent counts as nothing to
            // write off.
            double depreciable = Math.Round(asset.AcquisitionCost - asset.SalvageValue, precision);
            if (depreciable <= 0)
                return result;

            DateTime start = asset.InServiceDate.Value;
            double accumulated = 0;

            for (int index = 0; index < asset.UsefulLifeMonths; index++)
            {
                // Only the year and month of this date are kept, so AddMonths clamping the day
                // (the 31st becoming the 28th) has no effect.
                DateTime period = start.AddMonths(index);
                bool last = (index == asset.UsefulLifeMonths - 1);

                // Straight line, 1000 over 3 months: 333.33, 333.33, then the last month takes
                // 1000 − 666.66 = 333.34.
                double amount = last
                    ? Math.Round(depreciable - accumulated, precision)  // mop up
                    : Math.Round(MonthlyAmount(asset, depreciable, accumulated), precision);

                // Never charge past the whole thing.
                if (amount > depreciable - accumulated)
                    amount = Math.Round(depreciable - accumulated, precision);

                // A month that rounds to nothing leaves no period behind, which can happen under
                // declining balance once the balance is tiny. The last month is always kept.
                if (amount <= 0 && !last)
                    continue;

                accumulated = Math.Round(accumulated + amount, precision);

                result.Add(new DepreciationPeriod
                {
                    Year = period.Year,
                    Month = period.Month,
                    Amount = amount,
                    AccumulatedAfter = accumulated
                });

                // Stops as soon as the asset is fully written off, so the list can be shorter than
                // the useful life.
                if (accumulated >= depreciable)
                    break;
            }

            return result;
        }

        static double MonthlyAmount(FixedAsset asset, double depreciable, double accumulated)
        {
            if (asset.Method == DepreciationMethod.DecliningBalance)
            {
                double netBook = depreciable - accumulated;
                // The monthly rate is the factor over the life. Factor 2 over 12 months charges
                // 1/6 of what remains, so 1200 gives 200, then 1000 gives 166.67.
                return netBook * (asset.DecliningFactor / asset.UsefulLifeMonths);
            }

            return depreciable / asset.UsefulLifeMonths;
        }

        /// <summary>
        /// The period that falls in the given year and month, or null when the
        /// asset is not being depreciated then.
        /// </summary>
        /// <remarks>
        /// Null for a period before the asset entered service, for one that only
        /// ran after it was disposed of, and for a year and month the useful life
        /// did not reach.
        /// </remarks>
        public static DepreciationPeriod PeriodFor(FixedAsset asset, int year, int month, int precision = 2)
        {
            if (asset == null)
                return null;

            if (asset.Status == FixedAssetStatus.Disposed
             && asset.DisposalDate.HasValue
             && IsAfterDisposal(asset, year, month))
                return null;

            // Rebuilds the whole schedule on every call, so the cost grows with the useful life.
            foreach (DepreciationPeriod period in Build(asset, precision))
                if (period.Year == year && period.Month == month)
                    return period;

            return null;
        }

        static bool IsAfterDisposal(FixedAsset asset, int year, int month)
        {
            DateTime disposal = asset.DisposalDate.Value;

            // Only months after the disposal month are cut off, so an asset disposed of in March
            // is still charged for March.
            return year > disposal.Year || (year == disposal.Year && month > disposal.Month);
        }
    }
}
