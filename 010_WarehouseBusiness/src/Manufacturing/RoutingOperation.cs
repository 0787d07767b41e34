using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// One step in a part's routing, executed on one work centre.
    ///
    /// A routing is what lets costing, capacity planning and shop-floor reporting say something
    /// real: each order knows where its time is spent and on which machines.
    ///
    /// The hours allowed scale with the order, unlike the setup, which is done once whatever the
    /// run comes to.
    /// </summary>
    public class RoutingOperation
    {
        /// <summary>
        /// Unlike plans and inspections this id has no minus one default; new rows start at zero.
        /// </summary>
        [DbColumn(DataField.RoutingOperationId)]
        public long Id { get; set; }

        [DbColumn(DataField.RoutingOperationItemId)]
        public long ItemId { get; set; }

        /// <summary>
        /// The order the steps are run in: cutting, press, paint, test.
        /// </summary>
        [DbColumn(DataField.RoutingOperationSequence)]
        public int Sequence { get; set; }

        /// <summary>
        /// Unset when the step is done off site, outside this house's own capacity.
        /// </summary>
        [DbColumn(DataField.RoutingOperationWorkCenterId)]
        public long? WorkCenterId { get; set; }

        /// <summary>
        /// Denormalised for display.
        /// </summary>
        public string WorkCenterName { get; set; }

        [DbColumn(DataField.RoutingOperationName, 255)]
        public string Name { get; set; }

        [DbColumn(DataField.RoutingOperationSetupHours)]
        public double SetupHours { get; set; }

        [DbColumn(DataField.RoutingOperationHoursPerUnit)]
        public double HoursPerUnit { get; set; }

        [DbColumn(DataField.RoutingOperationIsActive)]
        public bool IsActive { get; set; } = true;


        /// <summary>The total time one step allows for producing a given order's quantity.</summary>
        public double HoursFor(double quantity)
        {
            // Negative quantities count as zero, so the result is never below the setup time.
            // Example: setup 2, 0.5 per unit, 10 units gives 7 hours.
            return Math.Round(SetupHours + (HoursPerUnit * Math.Max(quantity, 0)), 4);
        }


        public static List<RoutingOperation> GetForItem(long itemId)
        {
            return BusinessDomain.DataAccessProvider.GetRoutingOperations<RoutingOperation>(itemId).ToList();

        }

        public static List<RoutingOperation> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetRoutingOperations<RoutingOperation>(0).ToList();

        }
    }


    /// <summary>
    /// One step an order actually ran, with the time it was allowed and the time it was given.
    ///
    /// The hours allowed are taken from the part's routing when the order is released, so the
    /// standard is recorded as it stood at that moment. Later changes to the routing do not
    /// rewrite an old order's costing.
    /// </summary>
    public class WorkOrderOperation
    {
        /// <summary>
        /// New rows start at zero and are stored through AddUpdateWorkOrderOperation.
        /// </summary>
        [DbColumn(DataField.WorkOrderOperationId)]
        public long Id { get; set; }

        [DbColumn(DataField.WorkOrderOperationWorkOrderId)]
        public long WorkOrderId { get; set; }

        [DbColumn(DataField.WorkOrderOperationSequence)]
        public int Sequence { get; set; }

        /// <summary>
        /// Unset for a step done off site, which costs nothing of this house's capacity.
        /// </summary>
        [DbColumn(DataField.WorkOrderOperationWorkCenterId)]
        public long? WorkCenterId { get; set; }

        /// <summary>
        /// Denormalised for display.
        /// </summary>
        public string WorkCenterName { get; set; }

        /// <summary>
        /// Captured from the work centre at the time, so a later tariff change does not rewrite history.
        /// </summary>
        [DbColumn(DataField.WorkOrderOperationCostPerHour)]
        public double CostPerHour { get; set; }

        [DbColumn(DataField.WorkOrderOperationName, 255)]
        public string Name { get; set; }

        /// <summary>
        /// Copied from RoutingOperation.HoursFor when the order's routing is copied.
        /// </summary>
        [DbColumn(DataField.WorkOrderOperationPlannedHours)]
        public double PlannedHours { get; set; }

        /// <summary>
        /// Starts at zero; work left on a step is planned minus actual, never below zero.
        /// </summary>
        [DbColumn(DataField.WorkOrderOperationActualHours)]
        public double ActualHours { get; set; }

        [DbColumn(DataField.WorkOrderOperationStatus)]
        public WorkOrderOperationStatus Status { get; set; }

        [DbColumn(DataField.WorkOrderOperationStartedAt)]
        public DateTime? StartedAt { get; set; }

        [DbColumn(DataField.WorkOrderOperationFinishedAt)]
        public DateTime? FinishedAt { get; set; }

        [DbColumn(DataField.WorkOrderOperationCompletedQuantity)]
        public double CompletedQuantity { get; set; }

        /// <summary>The cost this step was allowed: time planned at the work centre's rate.</summary>
        public double PlannedCost => Math.Round(PlannedHours * CostPerHour, 2);

        /// <summary>The cost of the time actually taken.</summary>
        public double ActualCost => Math.Round(ActualHours * CostPerHour, 2);

        /// <summary>Positive when the step ran over its allowance.</summary>
        public double CostVariance => Math.Round(ActualCost - PlannedCost, 2);

        /// <summary>
        /// Rounded to four places to match the precision of planned hours; positive means over
        /// time.
        /// </summary>
        public double HoursVariance => Math.Round(ActualHours - PlannedHours, 4);


        public static List<WorkOrderOperation> GetForOrder(long workOrderId)
        {

            return BusinessDomain.DataAccessProvider.GetWorkOrderOperations<WorkOrderOperation>(workOrderId).ToList();
        }

    }
}
