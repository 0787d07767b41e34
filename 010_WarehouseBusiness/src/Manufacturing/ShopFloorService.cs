using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Hr;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// One continuous stretch of time somebody spent doing one operation (C2).
    ///
    /// An entry is open while FinishedAt is null. Open entries are what drive the dispatch view:
    /// they say who is stood where right now and whether anybody came back. The hours on the work
    /// order's operation rows are a total, not a log - a total cannot be turned into a wage, an
    /// overtime rate or proof that somebody was at the machine, and once the cost roll-up joins
    /// hours to payroll those questions have to be answerable.
    /// </summary>
    public class OperationTimeEntry
    {
        /// <summary>
        /// Minus one marks an entry that has not been saved yet; the data layer is left to assign
        /// the real id.
        /// </summary>
        private long id = -1;

        /// <summary>Time entry id.</summary>
        [DbColumn(DataField.MfgOperationTimeId)]
        public long Id { get { return id; } set { id = value; } }

        /// <summary>Operation being worked on.</summary>
        [DbColumn(DataField.MfgOperationId)]
        public long OperationId { get; set; }

        /// <summary>Employee doing the work.</summary>
        [DbColumn(DataField.MfgEmployeeId)]
        public long EmployeeId { get; set; }

        /// <summary>When the time entry started.</summary>
        [DbColumn(DataField.MfgStartedAt)]
        public DateTime StartedAt { get; set; }

        /// <summary>When the time entry finished. Null while the entry is still open.</summary>
        [DbColumn(DataField.MfgFinishedAt)]
        public DateTime? FinishedAt { get; set; }

        /// <summary>Computed hours for the closed entry.</summary>
        [DbColumn(DataField.MfgHours)]
        public double Hours { get; set; }

        /// <summary>Quantity created or passed during this entry.</summary>
        [DbColumn(DataField.MfgQuantity)]
        public double Quantity { get; set; }

        /// <summary>Optional note for the time entry.</summary>
        [DbColumn(DataField.MfgNote, 255)]
        public string Note { get; set; }

        /// <summary>Read-only employee name joined into screen rows.</summary>
        public string EmployeeName { get; set; }

        /// <summary>True while the entry has no finish time.</summary>
        public bool IsOpen { get { return !FinishedAt.HasValue; } }

        /// <summary>
        /// Hours so far. For an open entry this is the time since it started, computed at read
        /// time; for a closed entry it is the banked hours.
        /// </summary>
        public double ElapsedHours
        {
            get
            {
                // An open entry's hours are never stored; they are recomputed on every read, so
                // two reads a minute apart differ. Example: started 09:00, read at 10:30 gives
                // 1.5.
                return FinishedAt.HasValue ? Hours : Number.Round((DateTime.Now - StartedAt).TotalHours, 4);
            }
        }

        /// <summary>Persists the entry.</summary>
        public OperationTimeEntry CommitChanges()
        {
            BusinessDomain.DataAccessProvider.AddUpdateMfgOperationTime(this);
            return this;
        }

        /// <summary>Entries for one operation.</summary>
        public static List<OperationTimeEntry> GetForOperation(long operationId)
        {
            // Returns open and closed entries alike; callers filter on IsOpen themselves.
            return BusinessDomain.DataAccessProvider.GetMfgOperationTime<OperationTimeEntry>(operationId).ToList();
        }

        /// <summary>The entry somebody is clocked onto, or null.</summary>
        public static OperationTimeEntry OpenFor(long employeeId)
        {
            // Returns at most one entry, which relies on Start keeping each employee to a single
            // open entry.
            return BusinessDomain.DataAccessProvider.GetOpenMfgOperationTime<OperationTimeEntry>(employeeId);
        }

        /// <summary>Deletes an entry by id.</summary>
        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.DeleteMfgOperationTime(id);
        }
    }

    /// <summary>One row on the shop-floor dispatch list (C2).</summary>
    public class DispatchEntry
    {
        /// <summary>Work-order operation id.</summary>
        public long OperationId { get; set; }

        /// <summary>Parent work-order id.</summary>
        public long WorkOrderId { get; set; }

        /// <summary>Parent work-order code.</summary>
        public string WorkOrderCode { get; set; }

        /// <summary>Finished item name joined for the list.</summary>
        public string ItemName { get; set; }

        /// <summary>Route position.</summary>
        public int Sequence { get; set; }

        /// <summary>Operation name.</summary>
        public string Name { get; set; }

        /// <summary>Work center id.</summary>
        public long? WorkCenterId { get; set; }

        /// <summary>Work center name joined for the list.</summary>
        public string WorkCenterName { get; set; }

        /// <summary>Work-order due date.</summary>
        public DateTime? DueDate { get; set; }

        /// <summary>Parent work-order quantity target.</summary>
        public double OrderQuantity { get; set; }

        /// <summary>Completed quantity from closed time entries.</summary>
        public double CompletedQuantity { get; set; }

        /// <summary>Planned operation hours.</summary>
        public double PlannedHours { get; set; }

        /// <summary>Actual operation hours.</summary>
        public double ActualHours { get; set; }

        /// <summary>Current operation status.</summary>
        public WorkOrderOperationStatus Status { get; set; }

        /// <summary>Name of the employee clocked onto an open entry, or null.</summary>
        public string WorkingNow { get; set; }

        /// <summary>Quantity still to make.</summary>
        public double RemainingQuantity
        {
            get
            {
                double remaining = OrderQuantity - CompletedQuantity;
                return remaining > 0 ? remaining : 0;
            }
        }

        /// <summary>Completed quantity as a fraction of the order.</summary>
        public double Progress
        {
            get { return OrderQuantity > 0 ? Number.Round(CompletedQuantity / OrderQuantity, 4) : 0; }
        }

        /// <summary>True when the parent work order is past its due date.</summary>
        public bool Late
        {
            get
            {
                return DueDate.HasValue && DueDate.Value.Date < DateTime.Today;
            }
        }
    }

    /// <summary>
    /// Shop-floor clocking and dispatch (C2).
    ///
    /// The work-order form recorded hours somebody had typed in; this records them the way the
    /// factory records them - somebody taps START when they begin and STOP when they finish - so
    /// an operation can say who is currently stood at it and what the elapsed time is.
    /// </summary>
    public class ShopFloorService
    {
        /// <summary>
        /// Starts the open operation for somebody.
        ///
        /// One open entry per employee is the rule, so starting a new operation closes the one
        /// they were on first - somebody cannot be booked onto two operations at once. Starting the
        /// operation they are already on is a no-op rather than a doubled entry.
        /// </summary>
        public OperationTimeEntry Start(long operationId, long employeeId, DateTime moment)
        {
            // Ids of zero or below are rejected before anything is read, so no entry is ever
            // written against a missing operation or person.
            if (operationId <= 0)
                throw new InvalidOperationException(Translator.GetString("Choose an operation first."));
            if (employeeId <= 0)
                throw new InvalidOperationException(Translator.GetString("Choose who is working."));

            var open = OperationTimeEntry.OpenFor(employeeId);
            if (open != null)
            {
                // Tapping START again on the current operation returns the same entry, leaving its
                // StartedAt unchanged.
                if (open.OperationId == operationId)
                    return open;

                // Switching operation closes the old one too: attributing its elapsed time to the
                // new operation would put hours on a bench because of a tap on another one.
                Stop(open, moment, 0, null);
            }

            // The entry is committed before the operation status changes. If that later update
            // fails, the person is still clocked on.
            var entry = new OperationTimeEntry
            {
                OperationId = operationId,
                EmployeeId = employeeId,
                StartedAt = moment,
                FinishedAt = null,
                Hours = 0,
                Quantity = 0
            }.CommitChanges();

            var operation = FindOperation(operationId);
            // Only a Pending operation is promoted. An operation already InProgress or Done
            // keeps its status, so clocking onto a Done operation does not reopen it.
            if (operation != null && operation.Status == WorkOrderOperationStatus.Pending)
            {
                operation.Status = WorkOrderOperationStatus.InProgress;
                // An existing StartedAt is never overwritten, even when this clock-in is earlier.
                if (!operation.StartedAt.HasValue)
                    operation.StartedAt = moment;
                BusinessDomain.DataAccessProvider.AddUpdateWorkOrderOperation(operation);
            }

            return entry;
        }

        /// <summary>
        /// Stops somebody's open entry, banking the elapsed hours onto the operation.
        /// Throws when they are not clocked onto anything.
        /// </summary>
        public OperationTimeEntry Stop(long employeeId, DateTime moment, double quantity, string note)
        {
            var open = OperationTimeEntry.OpenFor(employeeId);
            // Stopping needs an open entry. Callers that may hit an idle employee must check
            // OpenFor first.
            if (open == null)
                throw new InvalidOperationException(Translator.GetString("There is no open time entry for this person."));

            return Stop(open, moment, quantity, note);
        }

        /// <summary>
        /// Shared by Start, Finish and the public Stop. The quantity booked here is the only place
        /// CompletedQuantity comes from.
        /// </summary>
        private OperationTimeEntry Stop(OperationTimeEntry entry, DateTime moment, double quantity, string note)
        {
            // A clock that moved backwards must not produce negative hours that then subtract.
            if (moment < entry.StartedAt)
                moment = entry.StartedAt;

            entry.FinishedAt = moment;
            // Hours are rounded to four places, roughly a third of a second. Example: 09:00 to
            // 10:20 gives 1.3333.
            entry.Hours = Number.Round((moment - entry.StartedAt).TotalHours, 4);
            // A negative quantity is stored as zero, so a stop can never reduce the completed
            // count.
            entry.Quantity = Math.Max(quantity, 0);
            entry.Note = note;
            entry.CommitChanges();

            // The operation's hours column is a rolled-up total: it is recalculated here rather
            // than incremented, so a stop can never double-count and an edited or deleted entry
            // is corrected by the same path.
            Recalculate(entry.OperationId);

            return entry;
        }

        /// <summary>
        /// Recalculates an operation's actual hours and produced quantity from its closed time
        /// entries - the shop-floor side of the hours the form used to ask people to type.
        ///
        /// Open entries are deliberately left out of the total: an operation somebody is stood at
        /// has not accrued its hours yet, and counting a running clock would show a number that
        /// then rises by itself.
        /// </summary>
        public WorkOrderOperation Recalculate(long operationId)
        {
            var operation = FindOperation(operationId);
            if (operation == null)
                return null;

            var closed = OperationTimeEntry.GetForOperation(operationId).Where(entry => !entry.IsOpen).ToList();
            // With no closed entries the stored hours and quantity are left as they are, so
            // deleting the last entry does not reset them to zero.
            if (closed.Count == 0)
                return operation;

            operation.ActualHours = Number.Round(closed.Sum(entry => entry.Hours), 4);
            operation.CompletedQuantity = Number.Round(closed.Sum(entry => entry.Quantity), 4);

            // Keep the earliest start already recorded rather than moving it forwards onto the
            // first clock-in, and adopt one when there is none.
            DateTime? firstStart = closed.Min(entry => (DateTime?)entry.StartedAt);
            // StartedAt can only move earlier or be filled in, never later.
            if (!operation.StartedAt.HasValue || (firstStart.HasValue && firstStart.Value < operation.StartedAt.Value))
                operation.StartedAt = firstStart;

            BusinessDomain.DataAccessProvider.AddUpdateWorkOrderOperation(operation);

            return operation;
        }

        /// <summary>Closes every open entry on the operation and marks it done.</summary>
        public WorkOrderOperation Finish(long operationId, DateTime moment)
        {
            // ToList takes a copy first because each Stop commits and recalculates while the loop
            // is still running. Entries closed here book zero quantity.
            foreach (var open in OperationTimeEntry.GetForOperation(operationId).Where(entry => entry.IsOpen).ToList())
                Stop(open, moment, 0, null);

            // Recalculate returns null only when the operation is missing, so the second lookup
            // only matters if it reappears between the two calls.
            var operation = Recalculate(operationId) ?? FindOperation(operationId);
            if (operation == null)
                return null;

            // Done is set even when nobody ever clocked on, and FinishedAt is overwritten on each
            // call.
            operation.Status = WorkOrderOperationStatus.Done;
            operation.FinishedAt = moment;
            BusinessDomain.DataAccessProvider.AddUpdateWorkOrderOperation(operation);

            return operation;
        }

        /// <summary>
        /// Every operation on an open work order, with who is working it now.
        ///
        /// This is the shop-floor dispatch view: not what is scheduled somewhere in the future
        /// but what is on the floor, running, queued or waiting on somebody, ordered by due date
        /// so the late work and the work that can be held are the first things seen.
        /// </summary>
        public List<DispatchEntry> Dispatch(long workCenterId = 0)
        {
            var dp = BusinessDomain.DataAccessProvider;
            var centres = WorkCenter.GetAll().ToList();
            var items = Item.GetAll(null, false, false, true, false).ToList();

            // Grouping by id keeps the first record for each id, so duplicate employee rows cannot
            // make ToDictionary throw. A missing first or last name leaves no stray space.
            var employeesById = Warehouse.Business.Hr.Employee.GetAll()
                .GroupBy(employee => employee.Id)
                .ToDictionary(
                    group => group.Key,
                    group => string.Format("{0} {1}", group.First().FirstName, group.First().LastName).Trim());

            // Every open order is loaded and its operations and time entries are fetched one by
            // one, so the cost grows with orders times operations.
            var orders = WorkOrder.GetAll().Where(order => order.IsOpen).ToList();

            var entries = new List<DispatchEntry>();
            foreach (var order in orders)
            {
                var operations = dp.GetWorkOrderOperations<WorkOrderOperation>(order.Id);
                foreach (var operation in operations)
                {
                    // Done operations drop off the list; NotStarted and InProgress rows are both
                    // shown.
                    if (operation.Status == WorkOrderOperationStatus.Done)
                        continue;
                    // A filter of zero or less shows every centre. A positive filter hides
                    // operations that have no work centre.
                    if (workCenterId > 0 && (!operation.WorkCenterId.HasValue || operation.WorkCenterId.Value != workCenterId))
                        continue;

                    // Only the first open entry is shown. If several people are clocked onto one
                    // operation, the others are not named.
                    var current = OperationTimeEntry.GetForOperation(operation.Id).FirstOrDefault(entry => entry.IsOpen);

                    entries.Add(new DispatchEntry
                    {
                        OperationId = operation.Id,
                        WorkOrderId = order.Id,
                        WorkOrderCode = order.Code,
                        ItemName = items.FirstOrDefault(item => item.Id == order.ItemId)?.Name ?? string.Empty,
                        Sequence = operation.Sequence,
                        Name = operation.Name,
                        WorkCenterId = operation.WorkCenterId,
                        WorkCenterName = centres.FirstOrDefault(centre => centre.Id == operation.WorkCenterId)?.Name ?? string.Empty,
                        DueDate = order.DueDate,
                        OrderQuantity = order.Quantity,
                        CompletedQuantity = operation.CompletedQuantity,
                        PlannedHours = operation.PlannedHours,
                        ActualHours = operation.ActualHours,
                        Status = operation.Status,
                        WorkingNow = current != null && employeesById.ContainsKey(current.EmployeeId)
                            ? employeesById[current.EmployeeId]
                            : null
                    });
                }
            }

            // Orders with no due date sort last via MaxValue. Ties fall back to order code, then
            // route position.
            return entries
                .OrderBy(entry => entry.DueDate ?? DateTime.MaxValue)
                .ThenBy(entry => entry.WorkOrderCode)
                .ThenBy(entry => entry.Sequence)
                .ToList();
        }

        /// <summary>Finds an operation by id across all work orders.</summary>
        private static WorkOrderOperation FindOperation(long operationId)
        {
            return BusinessDomain.DataAccessProvider.GetWorkOrderOperationById<WorkOrderOperation>(operationId);
        }
    }
}
