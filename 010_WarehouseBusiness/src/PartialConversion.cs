using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.Business {

    /// <summary>One line's contribution to a partial order→receipt
    /// conversion: the due line it comes from and how much of the
    /// pending quantity it takes. The rest of that line stays in the
    /// order.</summary>
    public sealed class ConversionTake {
        public int LineIndex { get; set; }
        public long ItemId { get; set; }
        public double Quantity { get; set; }

        /// <summary>What is left of the due line after the conversion —
        /// 0 means the line was fully consumed.</summary>
        public double Remaining { get; set; }
    }

    /// <summary>The planned effect of a partial conversion.</summary>
    public sealed class ConversionPlan {
        /// <summary>Null when the request is valid; otherwise the
        /// reason, phrased for the user.</summary>
        public string Error { get; set; }

        /// <summary>Machine-readable reason for <see cref="Error"/>.</summary>
        public ConversionError ErrorKind { get; set; }

        /// <summary>The offending item's name for the <see cref="ConversionError.NotPending"/>
        /// reason (the message carries the same name); null when not set.</summary>
        public string ErrorItemName { get; set; }

        /// <summary><see cref="ErrorItemName"/>'s shortfall.</summary>
        public double ErrorQuantity { get; set; }

        /// <summary>True when the conversion drains the order (every
        /// pending unit is on the partial).</summary>
        public bool ConsumesOrder { get; set; }

        public bool IsValid { get { return Error == null; } }

        public List<ConversionTake> Takes { get; } = new List<ConversionTake>();
    }

    /// <summary>Makes a partial order→receipt conversion concrete: which
    /// pending lines lose how much, leaving behind what was selected but
    /// not converted. Pure and UI-free so the rule ("convert part of an
    /// order") is testable on its own.</summary>
    public static class PartialConversion {
        /// <summary>
        /// Quantities at or below 1e-7 are treated as zero throughout.
        /// </summary>
        const double Epsilon = 1e-07;

        /// <summary>Plans taking <paramref name="requested"/> — item→quantity
        /// to convert — out of <paramref name="orderLines"/>
        /// (item→pending quantity of the order; duplicate requested
        /// items combined). A null request converts the whole order.
        /// Each line gives at most what is pending on it, so a line's
        /// remainder stays in the order.</summary>
        public static ConversionPlan Plan(IList<ValueTuple<long, double>> orderLines, IEnumerable<ValueTuple<long, double>> requested, Func<long, string> itemNameOf = null) {
            var plan = new ConversionPlan();
            // Without a lookup, messages show the item id as text.
            if (itemNameOf == null) {
                itemNameOf = id => id.ToString();
            }
            // A null or empty order fails before the request is looked at.
            if (orderLines == null || orderLines.Count == 0) {
                plan.Error = "The order has no lines left to convert.";
                plan.ErrorKind = ConversionError.NothingLeft;
                return plan;
            }

            var remaining = new Dictionary<long, double>();
            var takeAll = true;
            if (requested != null) {
                foreach (var pair in requested) {
                    var itemId = pair.Item1;
                    var quantity = pair.Item2;
                    // Zero and negative quantities are ignored and do not count as a selection.
                    if (quantity <= Epsilon) {
                        continue;
                    }
                    // takeAll stays true when the request is null or empty. Either way the whole
                    // order is converted.
                    takeAll = false;
                    double existing;
                    // Duplicate items are summed. For example, (7, 2) and (7, 3) become a request
                    // of 5 for item 7.
                    remaining[itemId] = remaining.TryGetValue(itemId, out existing) ? existing + quantity : quantity;
                }
                // A non-empty request whose every quantity was ignored is rejected, not treated as
                // convert-all.
                if (requested.Any() && remaining.Count == 0) {
                    plan.Error = "Nothing was selected to convert.";
                    plan.ErrorKind = ConversionError.NothingSelected;
                    return plan;
                }
            }

            var leftover = 0.0;
            for (var index = 0; index < orderLines.Count; index++) {
                var pair = orderLines[index];
                var itemId = pair.Item1;
                var linePending = pair.Item2;
                // Lines with nothing pending give nothing and add nothing to leftover.
                if (linePending <= Epsilon) {
                    continue;
                }
                double take;
                if (takeAll) {
                    take = linePending;
                } else {
                    double left;
                    // Lines for unrequested items, or for items already covered, stay whole and
                    // count toward leftover.
                    if (!remaining.TryGetValue(itemId, out left) || left <= Epsilon) {
                        leftover += linePending;
                        continue;
                    }
                    // For example, an item on two lines with 3 and 4 pending and a request of 5:
                    // the first line gives 3 (0 remaining), the second gives 2 (2 remaining).
                    take = Math.Min(linePending, left);
                    // The request shrinks so that later lines of the same item give only what is
                    // still asked.
                    remaining[itemId] = left - take;
                }
                plan.Takes.Add(new ConversionTake {
                    LineIndex = index,
                    ItemId = itemId,
                    Quantity = take,
                    Remaining = linePending - take
                });
                leftover += linePending - take;
            }

            // A positive leftover request means more was asked than is pending. With no match,
            // FirstOrDefault yields key 0 and value 0, so both parts are tested.
            var shortfall = remaining.FirstOrDefault(pair => pair.Value > Epsilon);
            if (shortfall.Key != 0 || shortfall.Value > Epsilon) {
                plan.Error = string.Format("The order does not have {0} pending units of \"{1}\" to convert.", shortfall.Value, itemNameOf(shortfall.Key));
                plan.ErrorKind = ConversionError.NotPending;
                plan.ErrorItemName = itemNameOf(shortfall.Key);
                plan.ErrorQuantity = shortfall.Value;
                // An invalid plan carries no takes, so a caller cannot apply part of a failed
                // request.
                plan.Takes.Clear();
                return plan;
            }
            // Reached when every line had nothing pending.
            if (plan.Takes.Count == 0) {
                plan.Error = "Nothing was selected to convert.";
                plan.ErrorKind = ConversionError.NothingSelected;
                return plan;
            }

            // The plan drains the order only when no pending quantity is left on any line.
            plan.ConsumesOrder = leftover <= Epsilon;
            return plan;
        }
    }
}
