using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Hr;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>One consumed material in a work-order cost report.</summary>
    public class WorkOrderCostLine
    {
        /// <summary>Material item identifier.</summary>
        public long ItemId { get; set; }

        /// <summary>Material display name.</summary>
        public string ItemName { get; set; }

        /// <summary>Planned quantity.</summary>
        public double PlannedQuantity { get; set; }

        /// <summary>Actual issued quantity.</summary>
        public double IssuedQuantity { get; set; }

        /// <summary>Scrapped quantity.</summary>
        public double ScrapQuantity { get; set; }

        /// <summary>Unit cost recorded on the material line.</summary>
        public double UnitCost { get; set; }

        /// <summary>Planned material cost.</summary>
        public double PlannedCost { get; set; }

        /// <summary>Actual material cost.</summary>
        public double ActualCost { get; set; }

        /// <summary>Actual minus planned cost.</summary>
        public double Variance
        {
            // Rounded to two places to match report currency. Positive means overspent.
            get { return Number.Round(ActualCost - PlannedCost, 2); }
        }
    }

    /// <summary>One employee's actual labour cost during a work order.</summary>
    public class WorkOrderLabourLine
    {
        /// <summary>Employee identifier.</summary>
        public long EmployeeId { get; set; }

        /// <summary>Employee display name.</summary>
        public string EmployeeName { get; set; }

        /// <summary>Total closed-entry hours.</summary>
        public double Hours { get; set; }

        /// <summary>Total quantity recorded on those entries.</summary>
        public double Quantity { get; set; }

        /// <summary>Hours multiplied by the operation's cost per hour.</summary>
        public double Cost { get; set; }
    }

    /// <summary>Production cost report for one work order (C6).</summary>
    public class WorkOrderCost
    {
        /// <summary>Work-order identifier.</summary>
        public long WorkOrderId { get; set; }

        /// <summary>Planned output quantity.</summary>
        public double Quantity { get; set; }

        /// <summary>Good output quantity.</summary>
        public double ProducedQuantity { get; set; }

        /// <summary>Scrap quantity.</summary>
        public double ScrapQuantity { get; set; }

        /// <summary>Consumed and scrapped material, line by line (C6).</summary>
        public List<WorkOrderCostLine> Materials { get; private set; }

        /// <summary>True when the report has material lines from the snapshot (C5).</summary>
        public bool HasMaterialSnapshot { get; set; }

        /// <summary>Labour by employee (C6).</summary>
        public List<WorkOrderLabourLine> Labour { get; private set; }

        /// <summary>Planned material cost.</summary>
        public double PlannedMaterial { get; set; }

        /// <summary>Actual material cost.</summary>
        public double ActualMaterial { get; set; }

        /// <summary>Planned labour cost.</summary>
        public double PlannedLabour { get; set; }

        /// <summary>Actual labour cost.</summary>
        public double ActualLabour { get; set; }

        /// <summary>Planned overhead cost.</summary>
        public double PlannedOverhead { get; set; }

        /// <summary>Actual overhead cost.</summary>
        public double ActualOverhead { get; set; }

        /// <summary>Total planned cost.</summary>
        public double PlannedTotal
        {
            get { return Number.Round(PlannedMaterial + PlannedLabour + PlannedOverhead, 2); }
        }

        /// <summary>Total actual cost.</summary>
        public double ActualTotal
        {
            get { return Number.Round(ActualMaterial + ActualLabour + ActualOverhead, 2); }
        }

        /// <summary>Actual minus planned material cost.</summary>
        public double MaterialVariance
        {
            get { return Number.Round(ActualMaterial - PlannedMaterial, 2); }
        }

        /// <summary>Actual minus planned labour cost.</summary>
        public double LabourVariance
        {
            get { return Number.Round(ActualLabour - PlannedLabour, 2); }
        }

        /// <summary>Actual minus planned overhead cost.</summary>
        public double OverheadVariance
        {
            get { return Number.Round(ActualOverhead - PlannedOverhead, 2); }
        }

        /// <summary>Actual minus planned total cost.</summary>
        public double TotalVariance
        {
            get { return Number.Round(ActualTotal - PlannedTotal, 2); }
        }

        /// <summary>Actual cost per good unit.</summary>
        public double UnitCost
        {
            // Zero good output gives a unit cost of 0, not infinity, so a scrapped-only order
            // reads as zero per unit.
            get { return ProducedQuantity > 0 ? Number.Round(ActualTotal / ProducedQuantity, 4) : 0; }
        }

        /// <summary>Produced divided by produced plus scrap.</summary>
        public double Yield
        {
            get
            {
                double output = ProducedQuantity + ScrapQuantity;
                // Example: 90 produced and 10 scrapped gives 0.9. With nothing produced or
                // scrapped the yield is 0.
                return output > 0 ? Number.Round(ProducedQuantity / output, 4) : 0;
            }
        }

        /// <summary>Initializes material and labour lines.</summary>
        public WorkOrderCost()
        {
            Materials = new List<WorkOrderCostLine>();
            Labour = new List<WorkOrderLabourLine>();
        }
    }

    /// <summary>
    /// Production-cost roll-up. No persistence; the service calculates a typed report on demand.
    /// </summary>
    public class WorkOrderCostingService
    {
        /// <summary>
        /// Calculates planned and actual out of one order (C6).
        ///
        /// Material is read from the order's WorkOrderLine snapshot (C5), so a bill of materials
        /// edited afterwards no longer rewrites the plan of a running order; each line is priced
        /// at the unit cost recorded when it was snapshotted. Labour prices each employee's closed
        /// time entries against the operation's cost rate, the same arithmetic as
        /// WorkOrderOperation.ActualCost but summed across operations into one report and broken
        /// down per employee - which no denormalized operation column can answer.
        /// </summary>
        public WorkOrderCost Calculate(WorkOrder order)
        {
            if (order == null)
                throw new ArgumentNullException("order");

            // Operations are loaded once and used for both the totals and the labour breakdown, so
            // both are built from the same rows.
            var operations = WorkOrderOperation.GetForOrder(order.Id);
            var report = Calculate(order, WorkOrderLine.GetForOrder(order.Id), operations, WorkCenter.GetAll().ToList());

            var employeesById = Warehouse.Business.Hr.Employee.GetAll()
                .GroupBy(employee => employee.Id)
                .ToDictionary(
                    group => group.Key,
                    group => string.Format("{0} {1}", group.First().FirstName, group.First().LastName).Trim());

            // Each entry is priced at the rate of its own operation before grouping. An employee
            // who worked two operations at different rates is therefore costed correctly, not at
            // an averaged rate.
            foreach (var byEmployee in operations
                .SelectMany(operation => OperationTimeEntry.GetForOperation(operation.Id)
                    .Where(entry => !entry.IsOpen)
                    .Select(entry => new { entry, operation.CostPerHour }))
                .GroupBy(row => row.entry.EmployeeId))
            {
                report.Labour.Add(new WorkOrderLabourLine
                {
                    EmployeeId = byEmployee.Key,
                    EmployeeName = employeesById.ContainsKey(byEmployee.Key) ? employeesById[byEmployee.Key] : string.Empty,
                    Hours = Number.Round(byEmployee.Sum(row => row.entry.Hours), 4),
                    Quantity = Number.Round(byEmployee.Sum(row => row.entry.Quantity), 4),
                    Cost = Number.Round(byEmployee.Sum(row => row.entry.Hours * row.CostPerHour), 2)
                });
            }

            return report;
        }

        /// <summary>
        /// Planned versus actual cost out of already-loaded inputs: no I/O, no managers, so unit
        /// tests can pin the arithmetic against deterministic fixtures.
        ///
        /// Material lines carry their own UnitCost. Overhead rates are read from the work
        /// centers; this method never writes operation projections.
        /// </summary>
        public WorkOrderCost Calculate(WorkOrder order, IList<WorkOrderLine> materials, IList<WorkOrderOperation> operations, IList<WorkCenter> centres)
        {
            if (order == null)
                throw new ArgumentNullException("order");

            // Null inputs count as empty, so the report still builds with zero totals instead of
            // throwing.
            materials = materials ?? new List<WorkOrderLine>();
            operations = operations ?? new List<WorkOrderOperation>();
            centres = centres ?? new List<WorkCenter>();

            var report = new WorkOrderCost
            {
                WorkOrderId = order.Id,
                Quantity = order.Quantity,
                ProducedQuantity = order.ProducedQuantity,
                ScrapQuantity = order.ScrapQuantity,
                HasMaterialSnapshot = materials.Count > 0
            };

            foreach (var line in materials)
            {
                report.Materials.Add(new WorkOrderCostLine
                {
                    ItemId = line.ItemId,
                    ItemName = line.ItemName,
                    PlannedQuantity = line.PlannedQuantity,
                    IssuedQuantity = line.IssuedQuantity,
                    ScrapQuantity = line.ScrapQuantity,
                    UnitCost = line.UnitCost,
                    PlannedCost = line.PlannedCost,
                    ActualCost = line.ActualCost
                });

                report.PlannedMaterial += line.PlannedCost;
                report.ActualMaterial += line.ActualCost;
            }

            foreach (var operation in operations)
            {
                report.PlannedLabour += operation.PlannedCost;
                // Labour comes from the operation's own PlannedCost and ActualCost, not from the
                // per-employee lines, so the two figures can differ if those columns are stale.
                report.ActualLabour += operation.ActualCost;

                double overheadRate = OverheadRateFor(operation, centres);
                // Operations with no centre, an unknown centre or a zero rate add no overhead;
                // their labour has already been counted above.
                if (overheadRate <= 0)
                    continue;

                // Example: 3 planned hours at an overhead rate of 12 per hour adds 36.
                report.PlannedOverhead += operation.PlannedHours * overheadRate;
                report.ActualOverhead += operation.ActualHours * overheadRate;
            }

            // Rounding is applied once to each finished sum rather than per line, so small
            // line-level fractions are not compounded.
            report.PlannedMaterial = Number.Round(report.PlannedMaterial, 2);
            report.ActualMaterial = Number.Round(report.ActualMaterial, 2);
            report.PlannedLabour = Number.Round(report.PlannedLabour, 2);
            report.ActualLabour = Number.Round(report.ActualLabour, 2);
            report.PlannedOverhead = Number.Round(report.PlannedOverhead, 2);
            report.ActualOverhead = Number.Round(report.ActualOverhead, 2);

            return report;
        }

        /// <summary>Work-center overhead rate for an operation, or zero when none applies.</summary>
        private static double OverheadRateFor(WorkOrderOperation operation, IList<WorkCenter> centres)
        {
            if (!operation.WorkCenterId.HasValue)
                return 0;

            var centre = centres.FirstOrDefault(candidate => candidate.Id == operation.WorkCenterId.Value);
            return centre != null ? centre.OverheadPerHour : 0;
        }
    }
}
