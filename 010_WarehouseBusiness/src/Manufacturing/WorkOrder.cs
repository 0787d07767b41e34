using System;
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Manufacturing;

/// <summary>
/// A manufacturing work order — one batch of a finished item to be produced,
/// tracked from planning to close.
/// </summary>
public class WorkOrder {
    /// <summary>
    /// Minus one marks an order that has not been stored yet.
    /// </summary>
    private long id = -1;

    /// <summary>The work order's own identity (PKEY).</summary>
    [DbColumn(DataField.ManufacturingWorkOrderId)]
    public long Id { get => id; set => id = value; }

    /// <summary>Human-readable work order number.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderCode, 50)]
    public string Code { get; set; } = string.Empty;

    /// <summary>The finished item being made.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderItem)]
    public long ItemId { get; set; }

    /// <summary>The primary (default) work centre the order runs at, if any.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderWorkCenter)]
    public long? WorkCenterId { get; set; }

    /// <summary>Location of the batch.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderLocation)]
    public long? LocationId { get; set; }

    /// <summary>Planned output quantity to produce.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderQuantity)]
    public double Quantity { get; set; }

    /// <summary>Quantity already produced.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderProduced)]
    public double ProducedQuantity { get; set; }

    /// <summary>Quantity lost to scrap.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderScrap)]
    public double ScrapQuantity { get; set; }

    /// <summary>Why the batch was scrapped.</summary>
    [DbColumn(DataField.ManufacturingScrapReason, 255)]
    public string ScrapReason { get; set; }

    /// <summary>Due date of the batch.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderDueDate)]
    public DateTime? DueDate { get; set; }

    /// <summary>The workflow step.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderStatus)]
    public WorkOrderStatus Status { get; set; }

    /// <summary>The production document linked to this batch, if any.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderProductionAcct)]
    public long? ProductionAcct { get; set; }

    /// <summary>When the batch was put on the floor.</summary>
    [DbColumn(DataField.ManufacturingWorkOrderReleasedAt)]
    public DateTime? ReleasedAt { get; set; }

    [DbColumn(DataField.ManufacturingWorkOrderNote, 1000)]
    public string Note { get; set; }

    [DbColumn(DataField.ManufacturingWorkOrderCreatedAt)]
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    [DbColumn(DataField.ManufacturingWorkOrderCreatedBy)]
    public long CreatedBy { get; set; }

    /// <summary>Good units still to produce: planned less actual completions.</summary>
    public double RemainingQuantity {
        get {
            // Clamped at zero, so overproduction reads as nothing left rather than a negative
            // amount.
            double remaining = Quantity - ProducedQuantity;
            return remaining > 0 ? remaining : 0;
        }
    }

    /// <summary>True while the batch can still be posted against — released or in progress.</summary>
    public bool IsOpen => Status == WorkOrderStatus.Released || Status == WorkOrderStatus.InProgress;

    public WorkOrder CommitChanges() {
        BusinessDomain.DataAccessProvider.AddUpdateMfgWorkOrder(this);
        return this;
    }

    public static LazyListModel<WorkOrder> GetAll() {
        return BusinessDomain.DataAccessProvider.GetAllMfgWorkOrders<WorkOrder>();
    }

    public static WorkOrder GetById(long id) {
        return BusinessDomain.DataAccessProvider.GetMfgWorkOrderById<WorkOrder>(id);
    }

    public static void Delete(long id) {
        BusinessDomain.DataAccessProvider.DeleteMfgWorkOrder(id);
    }
}
