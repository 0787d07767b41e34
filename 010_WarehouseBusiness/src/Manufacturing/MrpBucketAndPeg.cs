using System;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing;

/// <summary>
/// One planning bucket of the MRP horizon — a date band labelled by its start
/// day.
/// </summary>
public class MrpBucket {
    /// <summary>First day of the bucket (midnight).</summary>
    public DateTime Start { get; set; }

    /// <summary>Day after the last day of the bucket — a date inside the bucket is before this.</summary>
    public DateTime End { get; set; }

    /// <summary>True when a date falls inside this bucket.</summary>
    public bool Contains(DateTime date) => date.Date >= Start && date.Date < End;
}

/// <summary>One gross-requirement peg — who a demand came from.</summary>
public class MrpPeg {
    /// <summary>Parent item the demand came from, or zero for sales orders.</summary>
    public long ParentItemId { get; set; }

    public double Quantity { get; set; }

    /// <summary>True when the demand is a sales order rather than a parent item.</summary>
    public bool FromSalesOrder => ParentItemId <= 0;
}
