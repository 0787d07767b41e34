using System;
using System.Collections.Generic;

namespace Warehouse.Business.Manufacturing
{
    /// <summary>
    /// One operation of one work order, placed in time.
    /// </summary>
    public class ScheduledOperation
    {
        public long WorkOrderId { get; set; }
        public string WorkOrderCode { get; set; }

        public long OperationId { get; set; }
        public int Sequence { get; set; }
        public string Name { get; set; }

        public long WorkCenterId { get; set; }
        public string WorkCenterName { get; set; }

        public double RemainingHours { get; set; }
        public DateTime Start { get; set; }
        public DateTime Finish { get; set; }
    }

    /// <summary>
    /// The outcome of scheduling one order.
    /// </summary>
    public class ScheduledWorkOrder
    {
        public long WorkOrderId { get; set; }
        public string WorkOrderCode { get; set; }
        public string ItemName { get; set; }
        public double Quantity { get; set; }

        public DateTime? DueDate { get; set; }
        public DateTime? ProjectedFinish { get; set; }

        /// <summary>
        /// Hours still required by the whole order.
        /// </summary>
        public double RemainingHours { get; set; }

        /// <summary>
        /// Starts as an empty list, so operations can be added without a null check.
        /// </summary>
        public List<ScheduledOperation> Operations { get; set; } = new List<ScheduledOperation>();

        /// <summary>
        /// Days the order is projected to finish after its due date, zero when it is on time
        /// or has no due date to be late against.
        /// </summary>
        public int DaysLate
        {
            get
            {
                if (!DueDate.HasValue || !ProjectedFinish.HasValue || ProjectedFinish.Value <= DueDate.Value) return 0;
                // Only the date parts are compared. A finish later on the due day gives 0 and is
                // not Late. For a due date of the 10th at 17:00 and a finish on the 12th at 09:00,
                // the result is 2.
                return (int)Math.Ceiling((ProjectedFinish.Value.Date - DueDate.Value.Date).TotalDays);
            }
        }

        public bool Late
        {
            get { return DaysLate > 0; }
        }

        /// <summary>
        /// True when some operation could not be placed.
        /// </summary>
        public bool Unschedulable { get; set; }
    }
}
