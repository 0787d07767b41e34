using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// Copies routings onto orders and totals the outstanding load on each work centre.
    /// </summary>
    public class RoutingService
    {
        /// <summary>
        /// Copies a part's routing onto a released order; an order that already has steps is
        /// left as it is.
        ///
        /// Copied rather than referenced, so the work centre rate and the time allowed are fixed
        /// as they stand when the order starts and a later change to the routing does not
        /// rewrite the cost of work already committed to.
        /// </summary>
        public int CopyRoutingToOrder(WorkOrder order)
        {
            // An order not yet stored has no id to attach steps to.
            if (order == null || order.Id <= 0) return 0;

            var provider = BusinessDomain.DataAccessProvider;
            var existing = provider.GetWorkOrderOperations<WorkOrderOperation>(order.Id);
            // Any existing step means the routing was already copied, so calling again never
            // duplicates it.
            if (existing.Count > 0) return 0;

            // Inactive steps are left out; the rest are copied in sequence order.
            var steps = provider.GetRoutingOperations<RoutingOperation>(order.ItemId)
                .Where(operation => operation.IsActive).OrderBy(operation => operation.Sequence).ToList();
            if (steps.Count == 0) return 0;

            var centres = WorkCenter.GetAll().ToList();

            int created = 0;
            foreach (var operation in steps)
            {
                // An off-site step or an unknown centre matches nothing and is costed at zero per
                // hour.
                var centre = centres.FirstOrDefault(c => c.Id == operation.WorkCenterId);
                provider.AddUpdateWorkOrderOperation(new WorkOrderOperation
                {
                    WorkOrderId = order.Id,
                    Sequence = operation.Sequence,
                    WorkCenterId = operation.WorkCenterId,
                    CostPerHour = centre != null ? centre.CostPerHour : 0,
                    Name = operation.Name,
                    PlannedHours = operation.HoursFor(order.Quantity),
                    ActualHours = 0,
                    Status = WorkOrderOperationStatus.Pending
                });
                created++;
            }
            return created;
        }

        /// <summary>
        /// Hours still outstanding against each work centre, counting orders released and in
        /// progress only: a planned order has not been started, a finished one has already loaded
        /// the machine, and a cancelled one released nothing.
        /// </summary>
        public List<WorkCentreLoad> Load()
        {
            var provider = BusinessDomain.DataAccessProvider;
            var centres = WorkCenter.GetAll().ToList();
            // Only released and in-progress orders count towards load.
            var orders = WorkOrder.GetAll().Where(order => order.Status == WorkOrderStatus.Released || order.Status == WorkOrderStatus.InProgress).ToList();


            var hours = new Dictionary<long, double>();
            foreach (var order in orders)
            {
                foreach (var step in provider.GetWorkOrderOperations<WorkOrderOperation>(order.Id))
                {
                    // Finished steps and off-site steps add nothing to any centre.
                    if (step.Status == WorkOrderOperationStatus.Done) continue;
                    if (!step.WorkCenterId.HasValue) continue;
                    // A step over its plan contributes zero, not a negative amount that would
                    // offset other work.
                    double remaining = Math.Max(step.PlannedHours - step.ActualHours, 0);
                    if (remaining <= 0) continue;
                    hours.TryGetValue(step.WorkCenterId.Value, out var current);
                    hours[step.WorkCenterId.Value] = current + remaining;
                }
            }

            // Every centre is listed, including those with no outstanding hours, which show zero.
            return centres.Select(centre =>
            {
                hours.TryGetValue(centre.Id, out double outstanding);
                return new WorkCentreLoad
                {
                    WorkCenterId = centre.Id,
                    Code = centre.Code,
                    Name = centre.Name,
                    CapacityHoursPerDay = centre.CapacityHoursPerDay,
                    OutstandingHours = Math.Round(outstanding, 2)
                };
            }).ToList();
        }
    }


    /// <summary>
    /// Work committed against one work centre, set against the hours it can actually deliver in a
    /// day.
    /// </summary>
    public class WorkCentreLoad
    {
        public long WorkCenterId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public double CapacityHoursPerDay { get; set; }
        public double OutstandingHours { get; set; }

        /// <summary>
        /// How many working days the outstanding hours take the centre to clear, at its daily
        /// capacity; zero when no daily capacity is set.
        /// </summary>
        public double DaysOfWork => CapacityHoursPerDay > 0 ? Math.Round(OutstandingHours / CapacityHoursPerDay, 2) : 0;
    }
}
