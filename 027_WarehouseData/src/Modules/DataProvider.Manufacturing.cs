using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// Manufacturing (Warehouse.Business.Manufacturing): work centres, work orders with their
/// material lines and routing steps, shop-floor time, quality inspections, planning parameters,
/// MRP runs and lot genealogy, and the reads MRP and the bill of materials take from the documents.
/// </summary>
public abstract partial class DataProvider
{
    private const string ItemNameJoin = " LEFT JOIN goods g ON g.ID = t.{0}";

    private List<T> SelectWithItemName<T>(string table, string itemColumn, string where, params DbParam[] parameters) =>
        ExecuteList<T>($"SELECT t.*, COALESCE(g.Name, '') AS ItemName FROM {table} t{string.Format(ItemNameJoin, itemColumn)}" +
            (string.IsNullOrEmpty(where) ? string.Empty : " WHERE " + where) + " ORDER BY t.ID", parameters);

    #region Work centres

    public void AddUpdateMfgWorkCenter<T>(T workCenter) => SaveRow("mfg_work_centers", workCenter);

    public LazyListModel<T> GetAllMfgWorkCenters<T>() => new LazyListModel<T>(SelectRows<T>("mfg_work_centers"));

    /// <summary>A work centre that orders or routing steps name stays.</summary>
    public DeletePermission CanDeleteMfgWorkCenter(long id)
    {
        var parameters = new DbParam("id", id);
        return ExecuteScalar<long>("SELECT COUNT(*) FROM mfg_work_orders WHERE ManufacturingWorkOrderWorkCenter = @id", parameters) +
               ExecuteScalar<long>("SELECT COUNT(*) FROM mfg_routing_operations WHERE RoutingOperationWorkCenterId = @id", parameters) +
               ExecuteScalar<long>("SELECT COUNT(*) FROM mfg_work_order_operations WHERE WorkOrderOperationWorkCenterId = @id", parameters) > 0
            ? DeletePermission.Restricted : DeletePermission.Allowed;
    }

    public void DeleteMfgWorkCenter(long id) => ExecuteNonQuery("DELETE FROM mfg_work_centers WHERE ID = @id", new DbParam("id", id));

    #endregion

    #region Work orders

    public void AddUpdateMfgWorkOrder<T>(T workOrder) => SaveRow("mfg_work_orders", workOrder);

    public LazyListModel<T> GetAllMfgWorkOrders<T>() => new LazyListModel<T>(SelectRows<T>("mfg_work_orders"));

    public T GetMfgWorkOrderById<T>(long id) => SelectRows<T>("mfg_work_orders", "ID = @id", new DbParam("id", id)).FirstOrDefault();

    /// <summary>Deletes the order with its material lines, its steps and the time clocked on them.</summary>
    public void DeleteMfgWorkOrder(long id)
    {
        var parameters = new DbParam("id", id);
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery(@"DELETE FROM mfg_operation_time WHERE MfgOperationId IN
            (SELECT ID FROM mfg_work_order_operations WHERE WorkOrderOperationWorkOrderId = @id)", parameters);
        ExecuteNonQuery("DELETE FROM mfg_work_order_operations WHERE WorkOrderOperationWorkOrderId = @id", parameters);
        ExecuteNonQuery("DELETE FROM mfg_work_order_lines WHERE MfgWorkOrderId = @id", parameters);
        ExecuteNonQuery("DELETE FROM mfg_work_orders WHERE ID = @id", parameters);
        transaction.Complete();
    }

    public void AddUpdateMfgWorkOrderLine<T>(T line) => SaveRow("mfg_work_order_lines", line);

    public List<T> GetMfgWorkOrderLines<T>(long workOrderId) =>
        SelectWithItemName<T>("mfg_work_order_lines", "MfgItemId", "t.MfgWorkOrderId = @id", new DbParam("id", workOrderId));

    public void DeleteMfgWorkOrderLines(long workOrderId) =>
        ExecuteNonQuery("DELETE FROM mfg_work_order_lines WHERE MfgWorkOrderId = @id", new DbParam("id", workOrderId));

    #endregion

    #region Routings and shop floor

    /// <summary>The routing steps of the item in their order, or of every item with 0.</summary>
    public List<T> GetRoutingOperations<T>(long itemId) =>
        ExecuteList<T>(@"SELECT t.*, COALESCE(w.ManufacturingWorkCenterName, '') AS WorkCenterName FROM mfg_routing_operations t
            LEFT JOIN mfg_work_centers w ON w.ID = t.RoutingOperationWorkCenterId
            WHERE @item = 0 OR t.RoutingOperationItemId = @item ORDER BY t.RoutingOperationItemId, t.RoutingOperationSequence, t.ID",
            new DbParam("item", itemId));

    private const string WorkOrderOperationSelect = @"SELECT t.*, COALESCE(w.ManufacturingWorkCenterName, '') AS WorkCenterName
        FROM mfg_work_order_operations t LEFT JOIN mfg_work_centers w ON w.ID = t.WorkOrderOperationWorkCenterId";

    public List<T> GetWorkOrderOperations<T>(long workOrderId) =>
        ExecuteList<T>(WorkOrderOperationSelect + " WHERE t.WorkOrderOperationWorkOrderId = @id ORDER BY t.WorkOrderOperationSequence, t.ID",
            new DbParam("id", workOrderId));

    public T GetWorkOrderOperationById<T>(long id) =>
        ExecuteObject<T>(WorkOrderOperationSelect + " WHERE t.ID = @id", new DbParam("id", id));

    public void AddUpdateWorkOrderOperation<T>(T operation) => SaveRow("mfg_work_order_operations", operation);

    public void AddUpdateMfgOperationTime<T>(T entry) => SaveRow("mfg_operation_time", entry);

    public List<T> GetMfgOperationTime<T>(long operationId) =>
        SelectRows<T>("mfg_operation_time", "MfgOperationId = @id", new DbParam("id", operationId));

    /// <summary>The entry the employee is clocked on and has not finished, null when there is none.</summary>
    public T GetOpenMfgOperationTime<T>(long employeeId) =>
        SelectRows<T>("mfg_operation_time", "MfgEmployeeId = @id AND MfgFinishedAt IS NULL", new DbParam("id", employeeId)).LastOrDefault();

    public void DeleteMfgOperationTime(long id) => ExecuteNonQuery("DELETE FROM mfg_operation_time WHERE ID = @id", new DbParam("id", id));

    #endregion

    #region Quality

    private const string InspectionSelect = @"SELECT t.*, COALESCE(g.Name, '') AS ItemName,
            (SELECT MAX(p.Company) FROM operations o INNER JOIN partners p ON p.ID = o.PartnerID
              WHERE o.OperType = t.MfgInspectionOperType AND o.Acct = t.MfgInspectionAcct) AS PartnerName
        FROM mfg_inspections t LEFT JOIN goods g ON g.ID = t.MfgInspectionItemId";

    public void AddUpdateMfgInspection<T>(T inspection) => SaveRow("mfg_inspections", inspection);

    public T GetMfgInspectionById<T>(long id) => ExecuteObject<T>(InspectionSelect + " WHERE t.ID = @id", new DbParam("id", id));

    /// <summary>The inspections in the status, or all of them with -1.</summary>
    public List<T> GetMfgInspections<T>(int status) =>
        ExecuteList<T>(InspectionSelect + " WHERE @status = -1 OR t.MfgInspectionStatus = @status ORDER BY t.ID", new DbParam("status", status));

    public List<T> GetMfgInspectionsForLot<T>(long itemId, long lotId) =>
        ExecuteList<T>(InspectionSelect + " WHERE t.MfgInspectionItemId = @item AND t.MfgInspectionLotId = @lot ORDER BY t.ID",
            new DbParam("item", itemId), new DbParam("lot", lotId));

    public bool MfgInspectionExists(int operType, long acct, long itemId, long lotId) =>
        ExecuteScalar<long>(@"SELECT COUNT(*) FROM mfg_inspections WHERE MfgInspectionOperType = @operType AND MfgInspectionAcct = @acct
            AND MfgInspectionItemId = @item AND MfgInspectionLotId = @lot",
            new DbParam("operType", operType), new DbParam("acct", acct), new DbParam("item", itemId), new DbParam("lot", lotId)) > 0;

    /// <summary>The lines of a received document: item, lot and quantity, one row per item and lot.</summary>
    public List<ObjectsContainer<long, long, double>> GetReceiptLotLines(int operType, long acct) =>
        ExecuteList<ObjectsContainer<long, long, double>>(@"SELECT GoodID, LotID, SUM(Qtty) FROM operations
            WHERE OperType = @operType AND Acct = @acct GROUP BY GoodID, LotID ORDER BY MIN(ID)",
            new DbParam("operType", operType), new DbParam("acct", acct));

    public void AddUpdateMfgInspectionPlan<T>(T plan) => SaveRow("mfg_inspection_plans", plan);

    /// <summary>The plans of the item, or of every item with 0.</summary>
    public List<T> GetMfgInspectionPlans<T>(long itemId) =>
        SelectWithItemName<T>("mfg_inspection_plans", "MfgInspectionPlanItemId", "@item = 0 OR t.MfgInspectionPlanItemId = @item", new DbParam("item", itemId));

    public void DeleteMfgInspectionPlan(long id) => ExecuteNonQuery("DELETE FROM mfg_inspection_plans WHERE ID = @id", new DbParam("id", id));

    public void AddUpdateMfgNonconformance<T>(T nonconformance) => SaveRow("mfg_nonconformances", nonconformance);

    /// <summary>The nonconformances an inspection found, or all of them with 0.</summary>
    public List<T> GetMfgNonconformances<T>(long inspectionId) =>
        SelectWithItemName<T>("mfg_nonconformances", "MfgNonconformanceItemId", "@id = 0 OR t.MfgNonconformanceInspectionId = @id", new DbParam("id", inspectionId));

    #endregion

    #region Planning and MRP

    public void AddUpdateMfgItemPlanning<T>(T planning) => SaveRow("mfg_item_planning", planning);

    /// <summary>The planning parameters of the item, or of every item with 0.</summary>
    public List<T> GetMfgItemPlanning<T>(long itemId) =>
        SelectRows<T>("mfg_item_planning", "@item = 0 OR MfgItemPlanningItemId = @item", new DbParam("item", itemId));

    public void DeleteMfgItemPlanning(long itemId) =>
        ExecuteNonQuery("DELETE FROM mfg_item_planning WHERE MfgItemPlanningItemId = @item", new DbParam("item", itemId));

    public void AddUpdateMfgMrpRun<T>(T run) => SaveRow("mfg_mrp_runs", run);

    public List<T> GetAllMfgMrpRuns<T>() => SelectRows<T>("mfg_mrp_runs");

    public T GetMfgMrpRunById<T>(long id) => SelectRows<T>("mfg_mrp_runs", "ID = @id", new DbParam("id", id)).FirstOrDefault();

    public void DeleteMfgMrpRun(long id)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM mfg_mrp_lines WHERE ManufacturingMrpRunLineRun = @id", new DbParam("id", id));
        ExecuteNonQuery("DELETE FROM mfg_mrp_runs WHERE ID = @id", new DbParam("id", id));
        transaction.Complete();
    }

    public void AddUpdateMfgMrpLine<T>(T line) => SaveRow("mfg_mrp_lines", line);

    public List<T> GetMfgMrpLines<T>(long runId) =>
        SelectRows<T>("mfg_mrp_lines", "ManufacturingMrpRunLineRun = @id", new DbParam("id", runId));

    public void MarkMfgMrpLineOrdered(long id, long acct) =>
        ExecuteNonQuery("UPDATE mfg_mrp_lines SET ManufacturingMrpLineOrderedAcct = @acct WHERE ID = @id", new DbParam("id", id), new DbParam("acct", acct));

    /// <summary>
    /// The recipe lines: source document, operation type, item and quantity, for the simple (20,
    /// 21) and complex (22, 23) recipes.
    /// </summary>
    public List<ObjectsContainer<long, int, long, double>> GetRecipeLines() =>
        ExecuteList<ObjectsContainer<long, int, long, double>>(
            "SELECT Acct, OperType, GoodID, Qtty FROM operations WHERE OperType IN (20, 21, 22, 23) ORDER BY Acct, ID");

    /// <summary>What the documents of the type still hold up to the horizon: item, date and quantity.</summary>
    public List<ObjectsContainer<long, DateTime, double>> GetOpenDocumentQuantitiesByDate(int operType, DateTime horizon) =>
        ExecuteList<ObjectsContainer<long, DateTime, double>>(@"SELECT GoodID, Date, SUM(Qtty) FROM operations
            WHERE OperType = @operType AND Qtty > 0 AND Date <= @horizon GROUP BY GoodID, Date ORDER BY Date, GoodID",
            new DbParam("operType", operType), new DbParam("horizon", horizon));

    /// <summary>The quantity of each item on hand, over every location.</summary>
    public List<ObjectsContainer<long, double>> GetItemAvailability() =>
        ExecuteList<ObjectsContainer<long, double>>("SELECT GoodID, SUM(Qtty * Sign) FROM operations WHERE Sign <> 0 GROUP BY GoodID ORDER BY GoodID");

    #endregion

    #region Lot genealogy

    public void AddUpdateMfgLotGenealogy<T>(T link) => SaveRow("mfg_lot_genealogy", link);

    public void DeleteMfgLotGenealogy(long productionAcct) =>
        ExecuteNonQuery("DELETE FROM mfg_lot_genealogy WHERE ManufacturingLotProductionAcct = @acct", new DbParam("acct", productionAcct));

    public List<T> GetMfgLotGenealogyByProduced<T>(long itemId, long lotId) =>
        SelectRows<T>("mfg_lot_genealogy", "ManufacturingLotProducedItem = @item AND ManufacturingLotProducedLot = @lot",
            new DbParam("item", itemId), new DbParam("lot", lotId));

    public List<T> GetMfgLotGenealogyByConsumed<T>(long itemId, long lotId) =>
        SelectRows<T>("mfg_lot_genealogy", "ManufacturingLotConsumedItem = @item AND ManufacturingLotConsumedLot = @lot",
            new DbParam("item", itemId), new DbParam("lot", lotId));

    /// <summary>The lines of a production: operation type (24 consumed, 25 produced), item, lot and quantity.</summary>
    public List<ObjectsContainer<int, long, long, double>> GetProductionLotLines(long productionAcct) =>
        ExecuteList<ObjectsContainer<int, long, long, double>>(
            "SELECT OperType, GoodID, LotID, Qtty FROM operations WHERE OperType IN (24, 25) AND Acct = @acct ORDER BY ID",
            new DbParam("acct", productionAcct));

    /// <summary>The documents of the type that took the item's lot out: document, partner, date and quantity.</summary>
    public List<ObjectsContainer<long, long, DateTime, double>> GetLotShipments(int operType, long itemId, long lotId) =>
        ExecuteList<ObjectsContainer<long, long, DateTime, double>>(@"SELECT Acct, MAX(PartnerID), MIN(Date), SUM(Qtty) FROM operations
            WHERE OperType = @operType AND GoodID = @item AND LotID = @lot GROUP BY Acct ORDER BY MIN(Date), Acct",
            new DbParam("operType", operType), new DbParam("item", itemId), new DbParam("lot", lotId));

    #endregion
}
