using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// Planning parameters for one item: default supplier, lead time, and the lot rules MRP uses
    /// to size a suggestion.
    /// </summary>
    public class ItemPlanning
    {
        [DbColumn(DataField.MfgItemPlanningId)]
        public long Id { get; set; } = -1;

        [DbColumn(DataField.MfgItemPlanningItemId)]
        public long ItemId { get; set; }

        [DbColumn(DataField.MfgItemPlanningSupplierId)]
        public long SupplierId { get; set; }

        /// <summary>MRP decision code.</summary>
        [DbColumn(DataField.MfgItemPlanningPlannerCode, 50)]
        public string PlannerCode { get; set; } = string.Empty;

        /// <summary>Days from the suggested action start date to the bucket the need is in.</summary>
        [DbColumn(DataField.MfgItemPlanningLeadTimeDays)]
        public int LeadTimeDays { get; set; }

        /// <summary>Safety stock. Projected availability must stay at or above it.</summary>
        [DbColumn(DataField.MfgItemPlanningSafetyStock)]
        public double SafetyStock { get; set; }

        /// <summary>Minimum availability required in the first bucket.</summary>
        [DbColumn(DataField.MfgItemPlanningReorderPoint)]
        public double ReorderPoint { get; set; }

        /// <summary>Suggested quantities are raised to a multiple of this. Zero leaves them alone.</summary>
        [DbColumn(DataField.MfgItemPlanningLotMultiple)]
        public double LotMultiple { get; set; }

        /// <summary>Suggested quantities are raised to at least this. Zero leaves them alone.</summary>
        [DbColumn(DataField.MfgItemPlanningMinOrderQty)]
        public double MinOrderQty { get; set; }

        public ItemPlanning CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateMfgItemPlanning(this);
            return this;
        }

        public static List<ItemPlanning> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetMfgItemPlanning<ItemPlanning>(0).ToList();
        }

        public static ItemPlanning GetForItem(long itemId)
        {
            if (itemId <= 0) return null;
            return BusinessDomain.DataAccessProvider.GetMfgItemPlanning<ItemPlanning>(itemId).FirstOrDefault();
        }

        public static void Delete(long itemId)
        {
            BusinessDomain.DataAccessProvider.DeleteMfgItemPlanning(itemId);
        }
    }

    /// <summary>
    /// Planning policy for the whole MRP run: one <see cref="ItemPlanning"/> per item and the
    /// supplier lead times, read once so the run is not a query per item per bucket.
    /// </summary>
    public class PlanningPolicy
    {
        private readonly Dictionary<long, ItemPlanning> byItem;
        private readonly Dictionary<long, int> supplierLeadTimes;

        public PlanningPolicy(IEnumerable<ItemPlanning> planning, IEnumerable<KeyValuePair<long, int>> supplierLeadTimes)
        {
            // Duplicate rows for one item keep the first, and the rest are ignored. Duplicate
            // supplier ids are handled the same way.
            byItem = (planning ?? Enumerable.Empty<ItemPlanning>())
                .GroupBy(row => row.ItemId).ToDictionary(group => group.Key, group => group.First());
            this.supplierLeadTimes = (supplierLeadTimes ?? Enumerable.Empty<KeyValuePair<long, int>>())
                .GroupBy(pair => pair.Key).ToDictionary(group => group.Key, group => group.First().Value);
        }

        public static PlanningPolicy Load()
        {
            var suppliers = Business.Entities.Partner.GetAll()
                .Select(partner => new KeyValuePair<long, int>(partner.Id, partner.LeadTimeDays)).ToList();
            return new PlanningPolicy(ItemPlanning.GetAll(), suppliers);
        }

        public ItemPlanning For(long itemId)
        {
            ItemPlanning row;
            // An item without a row gets a blank one, with zeros for supplier, lead time and all
            // lot rules.
            return byItem.TryGetValue(itemId, out row) ? row : new ItemPlanning { ItemId = itemId };
        }

        public long SupplierFor(long itemId)
        {
            return For(itemId).SupplierId;
        }

        public double SafetyStockFor(long itemId)
        {
            return Math.Max(For(itemId).SafetyStock, 0);
        }

        public double ReorderPointFor(long itemId)
        {
            return Math.Max(For(itemId).ReorderPoint, 0);
        }

        /// <summary>
        /// Lead time from the item's own planning row, falling back to its supplier's default.
        /// </summary>
        public int LeadTimeFor(long itemId)
        {
            var row = For(itemId);
            // Only a positive lead time on the item overrides its supplier's. Supplier lead times
            // are floored at zero, and an unknown supplier gives zero.
            if (row.LeadTimeDays > 0) return row.LeadTimeDays;
            int leadTime;
            return supplierLeadTimes.TryGetValue(row.SupplierId, out leadTime) ? Math.Max(leadTime, 0) : 0;
        }

        /// <summary>
        /// The action date is the need date backed off by the lead time. The date itself is not
        /// clamped to today - a late requirement gets a suggested release date in the past, and
        /// <see cref="MrpRequirement.Late"/> flags it.
        /// </summary>
        public DateTime ReleaseDateFor(long itemId, DateTime needDate)
        {
            // The date is truncated to the day before subtracting, so the result is always at
            // midnight.
            return needDate.Date.AddDays(-LeadTimeFor(itemId));
        }

        /// <summary>
        /// Quantity a planned action should carry for the net requirement: the minimum order
        /// quantity, then lot sizing. Zero when there is nothing short.
        /// </summary>
        public double OrderQuantityFor(long itemId, double netRequirement)
        {
            if (netRequirement <= 0) return 0;

            var row = For(itemId);
            double quantity = netRequirement;
            // The minimum order quantity is applied before the lot multiple, so the result is a
            // multiple that is at least the minimum. For example, a net of 3, a minimum of 10 and
            // a multiple of 4 give 12.
            if (row.MinOrderQty > 0 && quantity < row.MinOrderQty)
                quantity = row.MinOrderQty;
            if (row.LotMultiple > 0)
                quantity = Math.Ceiling(Number.Round(quantity / row.LotMultiple, 6)) * row.LotMultiple;
            return Number.Round(quantity, 4);
        }
    }
}
