/*
 * Spreads landed cost amounts over purchase lines in proportion to a chosen measure. Each cut is
 * rounded, and the rounding remainder is pushed onto one line so the cuts add back to the amount.
 * Allocate runs SharesFor and AddSpread once per cost and adds the results into one array indexed
 * like the targets. ForConversion reuses Allocate for each cost, then carves each order line's
 * portion into the takes drawn from it, by taken quantity over ordered quantity. Only when the
 * takes empty the whole order does it push the rounding remainder onto one take.
 */
using System;
using System.Collections.Generic;
using Warehouse.Data;

namespace Warehouse.Business.Procurement
{
    /// <summary>A purchase line as the landed cost allocation measures it.</summary>
    public sealed class LandedCostTarget
    {
        public long ItemId { get; set; }
        public double Value { get; set; }
        public double Quantity { get; set; }
        public double Weight { get; set; }
        public double Volume { get; set; }
    }

    /// <summary>
    /// A quantity drawn from the order line at LineIndex.
    /// </summary>
    public sealed class LandedCostTake
    {
        public int LineIndex { get; set; }
        public double Quantity { get; set; }

        public LandedCostTake() { }

        public LandedCostTake(int lineIndex, double quantity)
        {
            LineIndex = lineIndex;
            Quantity = quantity;
        }
    }

    /// <summary>
    /// PerTake is indexed like the takes and PerCost like the costs; both hold the same portions,
    /// summed two ways.
    /// </summary>
    public sealed class ConvertedLandedCosts
    {
        public double[] PerTake { get; set; }
        public double[] PerCost { get; set; }
    }

    public static class LandedCostAllocation
    {
        /// <summary>
        /// Shares every cost across the purchase lines, by what each line is worth for the cost's basis.
        /// When the basis is missing, it falls back to the line's value and then to its quantity, so the
        /// cost still lands somewhere.
        /// </summary>
        public static double[] Allocate(IList<LandedCostTarget> targets, IList<LandedCostLine> costs, int decimals = 2)
        {
            if (targets == null) throw new ArgumentNullException(nameof(targets));
            double[] allocated = new double[targets.Count];
            // The result always has one slot per target; with no costs every slot stays zero, and
            // null or zero costs below add nothing.
            if (targets.Count == 0 || costs == null)
            {
                return allocated;
            }

            foreach (LandedCostLine cost in costs)
            {
                if (cost == null || Number.IsZero(cost.Amount))
                {
                    continue;
                }
                double[] shares = SharesFor(targets, cost.Basis);
                // Each cost is spread on its own and added in, so a line's total is the sum of its
                // rounded portions of every cost.
                AddSpread(allocated, shares, cost.Amount, decimals);
            }
            return allocated;
        }

        public static ConvertedLandedCosts ForConversion(IList<LandedCostTarget> orderLines, IList<LandedCostLine> costs,
                                                         IList<LandedCostTake> takes, int decimals = 2)
        {
            if (orderLines == null) throw new ArgumentNullException(nameof(orderLines));
            if (takes == null) throw new ArgumentNullException(nameof(takes));

            ConvertedLandedCosts converted = new ConvertedLandedCosts
            {
                PerTake = new double[takes.Count],
                PerCost = new double[costs == null ? 0 : costs.Count]
            };
            // With null costs PerCost is empty; with no costs or no takes every slot stays zero.
            if (costs == null || costs.Count == 0 || takes.Count == 0)
            {
                return converted;
            }

            // Computed once, because it depends only on the lines and the takes, not on the cost.
            bool emptiesOrder = EmptiesOrder(orderLines, takes);
            for (int costIndex = 0; costIndex < costs.Count; costIndex++)
            {
                double[] spread = Allocate(orderLines, new[] { costs[costIndex] }, decimals);
                int absorbingTake = 0;
                double highestPortion = double.MinValue;
                for (int takeIndex = 0; takeIndex < takes.Count; takeIndex++)
                {
                    LandedCostTake take = takes[takeIndex];
                    // A take that is null or points outside the order lines gets nothing.
                    if (take == null || take.LineIndex < 0 || take.LineIndex >= orderLines.Count)
                    {
                        continue;
                    }
                    double ordered = orderLines[take.LineIndex].Quantity;
                    // Example: a line ordered 10 with a portion of 50 and a take of 4 gives 50 * 4
                    // / 10 = 20; a line whose ordered quantity is zero or negative passes nothing
                    // to its takes.
                    double fraction = ordered > 0 ? take.Quantity / ordered : 0;
                    double portion = Number.Round(spread[take.LineIndex] * fraction, decimals);
                    converted.PerTake[takeIndex] += portion;
                    converted.PerCost[costIndex] += portion;
                    // The strict comparison keeps the first take on ties, and that take absorbs
                    // the remainder.
                    if (portion > highestPortion)
                    {
                        highestPortion = portion;
                        absorbingTake = takeIndex;
                    }
                }
                // Only when the takes use up every order line is the full cost amount due, so the
                // remainder goes to the take with the largest portion; a partial conversion keeps
                // only its proportional cuts.
                if (emptiesOrder)
                {
                    double remainder = Number.Round(costs[costIndex].Amount - converted.PerCost[costIndex], decimals);
                    if (!Number.IsZero(remainder))
                    {
                        converted.PerTake[absorbingTake] += remainder;
                        converted.PerCost[costIndex] += remainder;
                    }
                }
            }
            return converted;
        }

        /// <summary>
        /// True when the takes on every order line add up to its ordered quantity within the
        /// Number.IsZero tolerance; invalid takes are ignored.
        /// </summary>
        private static bool EmptiesOrder(IList<LandedCostTarget> orderLines, IList<LandedCostTake> takes)
        {
            double[] taken = new double[orderLines.Count];
            foreach (LandedCostTake take in takes)
            {
                if (take != null && take.LineIndex >= 0 && take.LineIndex < orderLines.Count)
                {
                    taken[take.LineIndex] += take.Quantity;
                }
            }
            for (int index = 0; index < orderLines.Count; index++)
            {
                if (!Number.IsZero(orderLines[index].Quantity - taken[index]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each line's share by the cost's own basis, falling back to the next basis when no line carries
        /// anything to spread by, and to even shares when none does.
        /// </summary>
        private static double[] SharesFor(IList<LandedCostTarget> targets, LandedCostBasis basis)
        {
            // Fallback orders: Weight and Volume fall back to Value and then Quantity, Quantity
            // falls back to Value, and Value or any other basis falls back to Quantity.
            LandedCostBasis[] order;
            switch (basis)
            {
                case LandedCostBasis.Weight:
                    order = new[] { LandedCostBasis.Weight, LandedCostBasis.Value, LandedCostBasis.Quantity };
                    break;
                case LandedCostBasis.Volume:
                    order = new[] { LandedCostBasis.Volume, LandedCostBasis.Value, LandedCostBasis.Quantity };
                    break;
                case LandedCostBasis.Quantity:
                    order = new[] { LandedCostBasis.Quantity, LandedCostBasis.Value };
                    break;
                default:
                    order = new[] { LandedCostBasis.Value, LandedCostBasis.Quantity };
                    break;
            }

            foreach (LandedCostBasis candidate in order)
            {
                double[] shares = new double[targets.Count];
                double total = 0;
                for (int index = 0; index < targets.Count; index++)
                {
                    double magnitude = Magnitude(targets[index], candidate);
                    // A negative measure counts as zero, so no share is negative.
                    if (magnitude < 0) magnitude = 0;
                    shares[index] = magnitude;
                    total += magnitude;
                }
                if (!Number.IsZero(total))
                {
                    return shares;
                }
            }

            // When every measure in the order sums to zero, the cost is split evenly.
            double[] even = new double[targets.Count];
            for (int index = 0; index < even.Length; index++) even[index] = 1;
            return even;
        }

        private static double Magnitude(LandedCostTarget target, LandedCostBasis basis)
        {
            if (target == null) return 0;
            switch (basis)
            {
                case LandedCostBasis.Quantity: return target.Quantity;
                case LandedCostBasis.Weight: return target.Weight;
                case LandedCostBasis.Volume: return target.Volume;
                // Any basis without its own case is measured by Value.
                default: return target.Value;
            }
        }

        /// <summary>
        /// SharesFor only returns shares with a non-zero sum, so the division by total is defined.
        /// </summary>
        private static void AddSpread(double[] allocated, double[] shares, double amount, int decimals)
        {
            double total = 0;
            foreach (double share in shares) total += share;

            double share_allocated = 0;
            int largest = 0;
            for (int index = 0; index < shares.Length; index++)
            {
                double portion = Number.Round(amount * shares[index] / total, decimals);
                allocated[index] += portion;
                share_allocated += portion;
                // largest ends on the first index holding the biggest share.
                if (shares[index] > shares[largest]) largest = index;
            }

            // The last rounding step catches whatever the individual cuts left out.
            double remainder = Number.Round(amount - share_allocated, decimals);
            // Example: 100 over three equal shares cuts 33.33 each, which adds to 99.99; the
            // remainder of 0.01 lands on index 0, giving 33.34, 33.33 and 33.33.
            if (!Number.IsZero(remainder))
            {
                allocated[largest] += remainder;
            }
        }
    }
}
