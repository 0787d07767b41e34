using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing;

/// <summary>
/// First-pass capacity planner: loads every open work order's open routing
/// operations and sequences them in due-date order. A work centre hosts one
/// operation at a time and works <see cref="WorkCenter.CapacityHoursPerDay"/>
/// hours per day, skipping non working days.
/// </summary>
public class CapacityScheduler {

    /// <summary>True for a working day — Saturday and Sunday are not worked.</summary>
    private static bool IsWorkingDay(DateTime day) {
        DayOfWeek weekday = day.DayOfWeek;
        return weekday != DayOfWeek.Saturday && weekday != DayOfWeek.Sunday;
    }

    /// <summary>
    /// Sequences every open work order from <paramref name="from"/> and returns
    /// one schedule per order, in dispatch (due-date) order.
    /// </summary>
    public List<ScheduledWorkOrder> Schedule(DateTime from) {
        // Orders are loaded oldest due date first and undated orders go last, so earlier orders
        // claim centre time before later ones; ties fall back to Id so the order is repeatable.
        DataProvider provider = BusinessDomain.DataAccessProvider;
        List<WorkCenter> centres = WorkCenter.GetAll().ToList();
        List<Item> items = Item.GetAll(null, false, false, true, false).ToList();
        List<WorkOrder> orders = WorkOrder.GetAll()
            .Where(order => order.Status == WorkOrderStatus.Released || order.Status == WorkOrderStatus.InProgress)
            .OrderBy(order => order.DueDate ?? DateTime.MaxValue)
            .ThenBy(order => order.Id)
            .ToList();

        // Earliest free instant of every work centre — operations queue per centre
        Dictionary<long, DateTime> centreFree = new Dictionary<long, DateTime>();
        DateTime start = StartOfWorkingDay(from);

        List<ScheduledWorkOrder> result = new List<ScheduledWorkOrder>();
        // Every order yields exactly one entry in the result, scheduled or not, so the list can be
        // matched one to one against the open orders.
        foreach (WorkOrder order in orders) {
            ScheduledWorkOrder sched = new ScheduledWorkOrder();
            sched.WorkOrderId = order.Id;
            sched.WorkOrderCode = order.Code;
            sched.ItemName = items.FirstOrDefault(i => i.Id == order.ItemId)?.Name ?? string.Empty;
            // A fully produced order still has Quantity shown rather than zero, because
            // RemainingQuantity is clamped at zero.
            sched.Quantity = order.RemainingQuantity > 0 ? order.RemainingQuantity : order.Quantity;
            sched.DueDate = order.DueDate;

            List<WorkOrderOperation> open = provider.GetWorkOrderOperations<WorkOrderOperation>(order.Id)
                .Where(operation => operation.Status != WorkOrderOperationStatus.Done)
                .OrderBy(operation => operation.Sequence)
                .ToList();

            // An order with no open operations is reported as unschedulable rather than dropped.
            if (open.Count == 0) {
                sched.Unschedulable = true;
                result.Add(sched);
                continue;
            }

            // Operations of one order run in Sequence order: each starts no earlier than the
            // previous one finished and no earlier than its centre is free.
            DateTime dependencyFinish = start;
            foreach (WorkOrderOperation operation in open) {
                // Hours already booked beyond the plan are clamped to zero, and such an operation
                // is skipped without taking centre time.
                double remaining = Math.Max(operation.PlannedHours - operation.ActualHours, 0);
                if (remaining <= 0)
                    continue;

                // No centre assigned or an unknown centre → treat as an 8h/day generic centre
                long centreId = operation.WorkCenterId ?? 0;
                WorkCenter centre = centres.FirstOrDefault(c => c.Id == centreId);
                // A zero or negative capacity would never let the finish loop end, so it falls
                // back to 8 hours.
                double capacity = centre != null && centre.CapacityHoursPerDay > 0 ? centre.CapacityHoursPerDay : 8d;

                if (!centreFree.TryGetValue(centreId, out DateTime centreReady))
                    centreReady = start;
                DateTime opStart = centreReady > dependencyFinish ? centreReady : dependencyFinish;
                DateTime opFinish = AddWorkingHours(opStart, remaining, capacity);

                ScheduledOperation plan = new ScheduledOperation();
                plan.WorkOrderId = order.Id;
                plan.WorkOrderCode = order.Code;
                plan.OperationId = operation.Id;
                plan.Sequence = operation.Sequence;
                plan.Name = operation.Name;
                plan.WorkCenterId = centreId;
                plan.WorkCenterName = centre != null ? centre.Name : string.Empty;
                plan.RemainingHours = Math.Round(remaining, 2);
                plan.Start = opStart;
                plan.Finish = opFinish;
                sched.Operations.Add(plan);

                // The centre becomes free at this finish time, so later orders on the same centre
                // queue behind it.
                centreFree[centreId] = opFinish;
                dependencyFinish = opFinish;
                sched.RemainingHours = Math.Round(sched.RemainingHours + remaining, 2);
            }

            // When every open operation had no remaining hours, nothing was planned and the order
            // counts as unschedulable.
            if (sched.Operations.Count == 0)
                sched.Unschedulable = true;
            else
                sched.ProjectedFinish = sched.Operations.Max(operation => operation.Finish);

            result.Add(sched);
        }

        return result;
    }

    /// <summary>The first working day at or after <paramref name="from"/>.</summary>
    private static DateTime StartOfWorkingDay(DateTime from) {
        DateTime day = from.Date;
        while (!IsWorkingDay(day))
            day = day.AddDays(1);
        return day;
    }

    /// <summary>
    /// When an operation of <paramref name="hours"/> of work, started at
    /// <paramref name="start"/> on a centre that works
    /// <paramref name="capacityPerDay"/> hours a day, will finish — skipping
    /// non working days and assuming the centre is otherwise free.
    /// </summary>
    private static DateTime AddWorkingHours(DateTime start, double hours, double capacityPerDay) {
        DateTime cursor = StartOfWorkingDay(start) == start.Date && start.TimeOfDay == TimeSpan.Zero
            ? start : start;
        // Time of day is taken as hours already used, so a start at 06:00 on an 8h centre leaves 2
        // hours that day.
        double usedToday = cursor.TimeOfDay.TotalHours;
        double remaining = hours;
        while (true) {
            double capacityLeftToday = Math.Max(capacityPerDay - usedToday, 0);
            // Example: 10 hours from Monday 00:00 at 8h/day uses Monday fully and finishes Tuesday
            // 02:00; from Friday it finishes Monday 02:00.
            if (remaining <= capacityLeftToday)
                return cursor.Date.AddHours(usedToday + remaining);
            remaining -= capacityLeftToday;
            DateTime next = cursor.Date.AddDays(1);
            while (!IsWorkingDay(next))
                next = next.AddDays(1);
            cursor = next;
            usedToday = 0;
        }
    }
}
