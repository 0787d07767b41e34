/*
 * MatchTolerances reads two percentage tolerances from config entries, and ThreeWayMatchService
 * uses them to classify every purchase order in a date range. A missing receipt is checked first
 * and gives NotReceived. Next, variance beyond either tolerance gives Approved if the stored
 * approval fingerprint equals the order's current one. Otherwise it gives QuantityVariance or
 * PriceVariance. Orders within tolerance are Matched or NotInvoiced, depending only on whether a
 * supplier invoice is present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Procurement
{
    /// <summary>Quantity and price tolerances of the three-way match, both in percent.</summary>
    public class MatchTolerances
    {
        public const string QuantityKey = "MatchQuantityTolerancePercent";
        public const string PriceKey = "MatchPriceTolerancePercent";

        public double QuantityPercent { get; set; }

        public double PricePercent { get; set; }

        public static MatchTolerances Load()
        {
            return new MatchTolerances
            {
                QuantityPercent = ReadPercent(QuantityKey),
                PricePercent = ReadPercent(PriceKey)
            };
        }

        public static void Save(double quantityPercent, double pricePercent)
        {
            // Values are written with the invariant culture so that ReadPercent's invariant parse
            // reads them back on any locale; for example, 2.5 is stored as "2.5", never "2,5".
            ConfigEntry.SaveValue(QuantityKey, quantityPercent.ToString(System.Globalization.CultureInfo.InvariantCulture));
            ConfigEntry.SaveValue(PriceKey, pricePercent.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        private static double ReadPercent(string key)
        {
            var entry = ConfigEntry.GetByName(key);
            // A missing, blank, unparsable or negative value all read as 0, which means zero
            // tolerance.
            if (entry == null || string.IsNullOrWhiteSpace(entry.Value))
            {
                return 0;
            }

            double value;
            return double.TryParse(entry.Value, System.Globalization.NumberStyles.Any,
                                   System.Globalization.CultureInfo.InvariantCulture, out value) && value >= 0 ? value : 0;
        }
    }

    /// <summary>
    /// Three-way match: a purchase order is matched when its quantity and value agree with
    /// the confirmed receipt within tolerance and a supplier invoice is present. An order
    /// outside tolerance passes only with an approval whose fingerprint still matches the order.
    /// </summary>
    public class ThreeWayMatchService
    {
        private readonly MatchTolerances tolerances;

        public ThreeWayMatchService()
            : this(MatchTolerances.Load())
        {
        }

        public ThreeWayMatchService(MatchTolerances tolerances)
        {
            // A null argument gives zero tolerance for both quantity and price.
            this.tolerances = tolerances ?? new MatchTolerances();
        }

        public List<MatchResult> Match(DateTime dateFrom, DateTime dateTo)
        {
            // The range covers whole days, from dateFrom at 00:00:00 to dateTo at 23:59:59; for
            // example, the 3rd to the 5th runs to 5th 23:59:59. Approvals use the same bounds.
            var orders = BusinessDomain.DataAccessProvider.GetPurchaseOrderMatches(dateFrom.Date, dateTo.Date.AddDays(1).AddSeconds(-1));
            var approvals = BusinessDomain.DataAccessProvider.GetMatchApprovals(dateFrom.Date, dateTo.Date.AddDays(1).AddSeconds(-1));
            return orders.Select(order => Evaluate(order, approvals)).ToList();
        }

        public MatchResult Evaluate(MatchedPurchaseOrder order, Dictionary<long, string> approvals)
        {
            var result = new MatchResult { Order = order };
            approvals = approvals ?? new Dictionary<long, string>();
            string fingerprint;
            // Approvals are keyed by OrderAcct and hold a fingerprint. An approval counts only
            // while that fingerprint equals the order's current one, so a changed order loses it.
            bool hasApproval = approvals.TryGetValue(order.OrderAcct, out fingerprint);
            bool approved = hasApproval && fingerprint == order.Fingerprint;

            // The receipt check comes before both tolerance and approval, so an unreceived order
            // is never Approved.
            if (!order.HasReceipt)
            {
                result.Status = MatchStatus.NotReceived;
                return result;
            }

            // Epsilon keeps float noise at the boundary inside tolerance; for example, with a
            // tolerance of 5, a variance of -5.00000001 gives 5.00000001, which is not above
            // 5.0000001.
            bool quantityOut = System.Math.Abs(order.QuantityVariancePercent) > tolerances.QuantityPercent + Epsilon;
            bool priceOut = System.Math.Abs(order.AmountVariancePercent) > tolerances.PricePercent + Epsilon;

            if (quantityOut || priceOut)
            {
                if (approved)
                {
                    result.Status = MatchStatus.Approved;
                    return result;
                }

                // This is true when an approval exists but its fingerprint no longer matches.
                result.ApprovalSuperseded = hasApproval;
                // When quantity and price are both out, quantity is the status reported.
                result.Status = quantityOut ? MatchStatus.QuantityVariance : MatchStatus.PriceVariance;
                return result;
            }

            // The invoice is checked only once both variances are within tolerance.
            result.Status = order.HasSupplierInvoice ? MatchStatus.Matched : MatchStatus.NotInvoiced;
            return result;
        }

        private const double Epsilon = 0.0000001;
    }
}
