using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;

namespace Warehouse.Business {

    /// <summary>One lot's share of an allocation. <see cref="Lot"/> is the
    /// lot's real name — empty for the "NA" backstop lot.</summary>
    public sealed class LotAllocationSlice {
        public long LotId { get; set; }
        public string Lot { get; set; }
        public DateTime? ExpirationDate { get; set; }
        public double Quantity { get; set; }

        /// <summary>The lot's own PriceIn.</summary>
        public double PriceIn { get; set; }
    }

    /// <summary>Preview of allocating one product's quantity across its
    /// stocked lots in the order they are given.</summary>
    public sealed class LotAllocationResult {
        public List<LotAllocationSlice> Slices { get; } = new List<LotAllocationSlice>();

        /// <summary>The requested quantity the lots could not cover;
        /// 0 when fully covered.</summary>
        public double Shortfall { get; set; }

        /// <summary>True when the lots cover the requested quantity.</summary>
        public bool IsComplete { get { return Shortfall <= 1e-07; } }
    }

    /// <summary>One lot's share of a counted quantity.</summary>
    public sealed class LotCountSlice {
        public long LotId { get; set; }
        public string Lot { get; set; }
        public DateTime? ExpirationDate { get; set; }

        /// <summary>Current available quantity in this lot.</summary>
        public double Expected { get; set; }

        /// <summary>The counted quantity assigned to this lot; the first
        /// lot also takes any overflow past the lots' expected.</summary>
        public double Counted { get; set; }

        /// <summary>The lot's stored PriceIn.</summary>
        public double PriceIn { get; set; }
    }

    public sealed class LotCountResult {
        public List<LotCountSlice> Slices { get; } = new List<LotCountSlice>();

        /// <summary>Counted quantity left over when no lot was stocked;
        /// 0 otherwise.</summary>
        public double Surplus { get; set; }
    }

    public static class LotAllocationPreview {
        /// <summary>
        /// Tolerance for floating-point residue. Anything at or below 1e-7 counts as zero.
        /// </summary>
        const double EPS = 0.0000001;

        /// <summary>Allocate <paramref name="required"/> across
        /// <paramref name="lots"/> drained in the list's order. Lots with
        /// no availability are skipped; the split never exceeds a lot's
        /// available quantity; any shortfall is reported, not invented.</summary>
        public static LotAllocationResult Allocate(IEnumerable<Lot> lots, double required) {
            var result = new LotAllocationResult();
            // A zero or negative request returns no slices and Shortfall 0, so IsComplete is true.
            if (required <= 0) {
                return result;
            }
            var left = required;
            if (lots != null) {
                foreach (var lot in lots) {
                    // Stop once the request is covered, so later lots get no zero-quantity slices.
                    if (left <= EPS) {
                        break;
                    }
                    // Null lots and lots with zero or negative availability are skipped and never
                    // produce a slice.
                    if (lot == null || lot.AvailableQuantity <= EPS) {
                        continue;
                    }
                    // For example, lots with 5 and 3 available and 7 required give slices of 5 and
                    // 2, with Shortfall 0.
                    var take = Math.Min(lot.AvailableQuantity, left);
                    result.Slices.Add(new LotAllocationSlice {
                        LotId = lot.ID,
                        Lot = IsRealName(lot.Name) ? lot.Name.Trim() : string.Empty,
                        ExpirationDate = lot.ExpirationDate,
                        Quantity = take,
                        PriceIn = lot.PriceIn
                    });
                    left -= take;
                }
            }
            // Residue at or below EPS is reported as 0, not as a tiny shortfall.
            result.Shortfall = left > EPS ? left : 0;
            return result;
        }

        /// <summary>Distribute a COUNTED quantity across the stocked lots
        /// (drained in the list's order) up to each lot's available
        /// quantity. Any overflow past the lots' expected goes to the
        /// first lot; when no lot is stocked, it is reported as the
        /// surplus.</summary>
        public static LotCountResult AllocateCount(IEnumerable<Lot> lots, double counted) {
            var result = new LotCountResult();
            // A negative count is treated as 0. Every stocked lot still gets a slice, with Counted
            // 0 once the count runs out.
            var left = counted > 0 ? counted : 0;
            if (lots != null) {
                // Unlike Allocate there is no early break, so every stocked lot appears with its
                // Expected value.
                foreach (var lot in lots) {
                    if (lot == null || lot.AvailableQuantity <= EPS) {
                        continue;
                    }
                    var take = Math.Min(lot.AvailableQuantity, left);
                    result.Slices.Add(new LotCountSlice {
                        LotId = lot.ID,
                        Lot = IsRealName(lot.Name) ? lot.Name.Trim() : string.Empty,
                        ExpirationDate = lot.ExpirationDate,
                        Expected = lot.AvailableQuantity,
                        Counted = take,
                        PriceIn = lot.PriceIn
                    });
                    left -= take;
                }
            }
            if (left > EPS) {
                if (result.Slices.Count > 0) {
                    // For example, lots with 4 and 6 available and 12 counted give 4 and 6, then
                    // the overflow of 2 lifts the first lot to 6.
                    result.Slices[0].Counted += left;
                } else {
                    // Surplus is set only when no lot was stocked. Otherwise the overflow always
                    // goes to the first slice.
                    result.Surplus = left;
                }
            }
            return result;
        }

        /// <summary>
        /// Blank names and "NA" (trimmed, any case) count as no real name.
        /// </summary>
        static bool IsRealName(string name) {
            var n = (name ?? string.Empty).Trim();
            return n.Length > 0 && !string.Equals(n, "NA", StringComparison.OrdinalIgnoreCase);
        }
    }
}
