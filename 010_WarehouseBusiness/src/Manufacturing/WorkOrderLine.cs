using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// One material component of a work order, with its planned quantity and recorded cost (C5).
    ///
    /// The order used to carry a single Quantity for the finished item only; the materials it
    /// needed were never recorded against the order, so its cost (C6) could only ever be an
    /// estimate recomputed from the current bill of materials - which is live, so the
    /// cost would move whenever the SKU figures were touched. The line is the copy
    /// that does not move.
    /// </summary>
    public class WorkOrderLine
    {
        /// <summary>
        /// Minus one marks an unsaved line until the data layer gives it an id.
        /// </summary>
        private long id = -1;

        /// <summary>Line id.</summary>
        [DbColumn(DataField.MfgWorkOrderLineId)]
        public long Id { get { return id; } set { id = value; } }

        /// <summary>Owning work order id.</summary>
        [DbColumn(DataField.MfgWorkOrderId)]
        public long WorkOrderId { get; set; }

        /// <summary>Material item id.</summary>
        [DbColumn(DataField.MfgItemId)]
        public long ItemId { get; set; }

        /// <summary>Planned quantity.</summary>
        [DbColumn(DataField.MfgPlannedQuantity)]
        public double PlannedQuantity { get; set; }

        /// <summary>Actual issued quantity.</summary>
        [DbColumn(DataField.MfgIssuedQuantity)]
        public double IssuedQuantity { get; set; }

        /// <summary>Scrapped quantity.</summary>
        [DbColumn(DataField.MfgScrapQuantity)]
        public double ScrapQuantity { get; set; }

        /// <summary>Unit cost copied at snapshot time.</summary>
        [DbColumn(DataField.MfgUnitCost)]
        public double UnitCost { get; set; }

        /// <summary>Read-only item name joined into screen rows.</summary>
        public string ItemName { get; set; }

        /// <summary>Quantity still to be issued, never below zero.</summary>
        public double RemainingQuantity
        {
            // Over-issue gives 0 here, never a negative remaining quantity.
            get { double remaining = PlannedQuantity - IssuedQuantity; return remaining > 0 ? remaining : 0; }
        }

        /// <summary>Cost actually consumed: the quantity physically used (issued plus scrapped).</summary>
        public double ActualCost
        {
            // Scrap counts as consumed. Example: 8 issued plus 2 scrapped at 1.5 each gives 15.
            get { return Number.Round((IssuedQuantity + ScrapQuantity) * UnitCost, 2); }
        }

        /// <summary>Cost that was planned to be consumed.</summary>
        public double PlannedCost
        {
            get { return Number.Round(PlannedQuantity * UnitCost, 2); }
        }

        /// <summary>Persists the line.</summary>
        public WorkOrderLine CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateMfgWorkOrderLine(this);
            return this;
        }

        /// <summary>All material lines for a work order.</summary>
        public static List<WorkOrderLine> GetForOrder(long workOrderId)
        {
            return BusinessDomain.DataAccessProvider.GetMfgWorkOrderLines<WorkOrderLine>(workOrderId).ToList();
        }

        /// <summary>Deletes every material line for a work order.</summary>
        public static void DeleteForOrder(long workOrderId)
        {
            BusinessDomain.DataAccessProvider.DeleteMfgWorkOrderLines(workOrderId);
        }

        /// <summary>
        /// Snapshots the bill of materials of a finished item into planned material lines (C5).
        /// Each component is planned at its per-unit quantity times the order quantity, and
        /// recorded with that component's item cost at this moment - so a cost revision
        /// afterwards does not restate a cost that was already committed.
        ///
        /// Nothing is written until the order itself is saved: an unsaved order has no id for the
        /// lines to point at. An order that already has lines is left alone, which is what keeps
        /// repeated opens of one order from writing duplicates.
        /// </summary>
        public static int SnapshotForOrder(WorkOrder order, BillOfMaterials bom)
        {
            // Returns 0 with no side effects for a null or unsaved order, or a quantity of zero or
            // less.
            if (order == null || order.Id <= 0 || order.Quantity <= 0)
                return 0;

            // Only an empty order is snapshotted. Lines added since, including partial ones, block
            // a fresh snapshot.
            if (GetForOrder(order.Id).Count > 0)
                return 0;

            // A null bill of materials falls back to loading the current one.
            bom = bom ?? BillOfMaterials.Load();
            var components = bom.ComponentsOf(order.ItemId);
            if (components.Count == 0)
                return 0;

            int written = 0;
            foreach (var component in components)
            {
                // A component item that cannot be found is still planned, at a unit cost of 0.
                var material = Warehouse.Business.Entities.Item.GetById(component.ItemId);

                new WorkOrderLine
                {
                    WorkOrderId = order.Id,
                    ItemId = component.ItemId,
                    PlannedQuantity = Number.Round(component.QuantityPer * order.Quantity, 4),
                    IssuedQuantity = 0,
                    ScrapQuantity = 0,
                    UnitCost = material != null ? material.Cost : 0
                }.CommitChanges();

                // Each line is committed as it is made. A failure partway leaves some lines saved,
                // and the check above then blocks a retry from filling in the rest.
                written++;
            }

            return written;
        }
    }
}
