using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// One supplier's outstanding need, listing every part still to be covered.
    /// </summary>
    public class SupplierBasket
    {
        /// <summary>
        /// Zero stands for suggestions with no supplier; such a basket is sorted after every named
        /// supplier.
        /// </summary>
        public long SupplierId { get; set; }
        public string SupplierName { get; set; }


        /// <summary>Earliest date any line in the basket may be released.</summary>
        public DateTime? ReleaseDate =>
            Lines.Where(line => line.ReleaseDate.HasValue).Select(line => line.ReleaseDate.Value).ToList().Count > 0 ?
            Lines.Where(line => line.ReleaseDate.HasValue).Select(line => line.ReleaseDate.Value).ToList().Min() : null;

        /// <summary>When the first part in the basket must be delivered.</summary>
        public DateTime? NeedDate =>
            Lines.Select(line => line.NeedDate).ToList().Count > 0 ?
            Lines.Select(line => line.NeedDate).ToList().Min() : null;


        /// <summary>True when any part in the basket cannot be covered in time.</summary>
        public bool Late => Lines.Any(line => line.Late);

        /// <summary>
        /// Filled only by PurchasePlanner.Baskets, which merges unordered lines per part, so each
        /// part appears at most once unordered here.
        /// </summary>
        public List<PurchaseSuggestion> Lines { get; } = new List<PurchaseSuggestion>();
    }

    /// <summary>
    /// Groups the planner's buy decisions into one basket per supplier, so a run of
    /// purchase orders can be placed against each supplier in a single step.
    ///
    /// Suggestions not yet ordered are aggregated per part within each supplier's basket.
    /// This class does nothing but that grouping, which keeps it testable without a database.
    /// </summary>
    public class PurchasePlanner
    {
        public List<SupplierBasket> Baskets(IEnumerable<MrpRunLine> lines, IDictionary<long, string> itemNames, IDictionary<long, string> itemCodes, IDictionary<long, string> supplierNames, bool includeOrdered = false)
        {
            var baskets = new Dictionary<long, SupplierBasket>();
            // Only buy actions with a positive suggested quantity qualify; ordered lines are
            // dropped unless includeOrdered is set. A null sequence yields no baskets.
            var candidates = (lines ?? Enumerable.Empty<MrpRunLine>()).Where(candidate => candidate.Action == MrpAction.Buy).Where(candidate => candidate.SuggestedQuantity > 0).Where(candidate => includeOrdered || !candidate.Ordered);

            foreach (var line in candidates)
            {
                SupplierBasket basket;
                if (!baskets.TryGetValue(line.SupplierId, out basket))
                {
                    basket = new SupplierBasket { SupplierId = line.SupplierId, SupplierName = Lookup(supplierNames, line.SupplierId) };
                    baskets[line.SupplierId] = basket;
                }

                // Only an unordered line of the same part is a merge target, so ordered lines
                // always stay as separate suggestions.
                var existing = basket.Lines.FirstOrDefault(candidate => candidate.ItemId == line.ItemId && !candidate.Ordered);
                // An ordered line is never folded into an unordered one, even for the same part.
                if (existing != null && !line.Ordered)
                {
                    // Rounded to four places so repeated additions do not build up floating point
                    // noise, e.g. 0.1 + 0.2 becomes 0.3.
                    existing.Quantity = Number.Round(existing.Quantity + line.SuggestedQuantity, 4);
                    existing.MrpLineIds.Add(line.Id);
                    // Keeps the earliest release date; an unset date never replaces a set one.
                    if (line.ReleaseDate.HasValue && (!existing.ReleaseDate.HasValue || line.ReleaseDate.Value < existing.ReleaseDate.Value))
                        existing.ReleaseDate = line.ReleaseDate;
                    // The need date is the earliest bucket start among the merged lines.
                    if (line.BucketStart < existing.NeedDate) existing.NeedDate = line.BucketStart;
                    continue;
                }

                var suggestion = new PurchaseSuggestion
                {
                    MrpLineId = line.Id,
                    ItemId = line.ItemId,
                    ItemName = Lookup(itemNames, line.ItemId),
                    ItemCode = Lookup(itemCodes, line.ItemId),
                    SupplierId = line.SupplierId,
                    SupplierName = Lookup(supplierNames, line.SupplierId),
                    Quantity = line.SuggestedQuantity,
                    ReleaseDate = line.ReleaseDate,
                    NeedDate = line.BucketStart,
                    Ordered = line.Ordered
                };
                // Every contributing run line id is kept so the lines can all be marked once the
                // order is placed.
                suggestion.MrpLineIds.Add(line.Id);
                basket.Lines.Add(suggestion);
            }

            // The unassigned basket (supplier zero) goes last, the rest alphabetically by name.
            return baskets.Values.OrderBy(basket => basket.SupplierId == 0 ? 1 : 0).ThenBy(basket => basket.SupplierName).ToList();
        }

        private static string Lookup(IDictionary<long, string> names, long id)
        {
            // A missing dictionary or unknown id gives an empty name rather than an exception.
            return names != null && names.TryGetValue(id, out var name) ? name : string.Empty;
        }
    }
}
