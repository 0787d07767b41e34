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

    public void AddUpdateMfgWorkCenter<T>(T workCenter) => SaveEntity("mfg_work_centers", workCenter);

    public LazyListModel<T> GetAllMfgWorkCenters<T>() => GetEntities<T>("mfg_work_centers");

    /// <summary>A work centre that orders or routing steps name stays.</summary>
    public DeletePermission CanDeleteMfgWorkCenter(long id) =>
        DeletePermissionByReferences(id, "mfg_work_orders.WorkCenterId", "mfg_routing_operations.WorkCenterId", "mfg_work_order_operations.WorkCenterId");

    public void DeleteMfgWorkCenter(long id) => DeleteEntity("mfg_work_centers", id);

    #endregion

    #region Work orders

    public void AddUpdateMfgWorkOrder<T>(T workOrder) => SaveEntity("mfg_work_orders", workOrder);

    public LazyListModel<T> GetAllMfgWorkOrders<T>() => GetEntities<T>("mfg_work_orders");

    public T GetMfgWorkOrderById<T>(long id) => GetEntityById<T>("mfg_work_orders", id);

    /// <summary>Deletes the order with its material lines, its steps and the time clocked on them.</summary>
    public void DeleteMfgWorkOrder(long id)
    {
        var parameters = new DbParam("id", id);
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery(@"DELETE FROM mfg_operation_time WHERE OperationId IN
            (SELECT ID FROM mfg_work_order_operations WHERE WorkOrderId = @id)", parameters);
        ExecuteNonQuery("DELETE FROM mfg_work_order_operations WHERE WorkOrderId = @id", parameters);
        ExecuteNonQuery("DELETE FROM mfg_work_order_lines WHERE WorkOrderId = @id", parameters);
        ExecuteNonQuery("DELETE FROM mfg_work_orders WHERE ID = @id", parameters);
        transaction.Complete();
    }

    public void AddUpdateMfgWorkOrderLine<T>(T line) => SaveEntity("mfg_work_order_lines", line);

    public List<T> GetMfgWorkOrderLines<T>(long workOrderId) =>
        SelectWithItemName<T>("mfg_work_order_lines", "ItemId", "t.WorkOrderId = @id", new DbParam("id", workOrderId));

    public void DeleteMfgWorkOrderLines(long workOrderId) =>
        ExecuteNonQuery("DELETE FROM mfg_work_order_lines WHERE WorkOrderId = @id", new DbParam("id", workOrderId));

    #endregion

    #region Routings and shop floor

    /// <summary>The routing steps of the item in their order, or of every item with 0.</summary>
    public List<T> GetRoutingOperations<T>(long itemId) =>
        ExecuteList<T>(@"SELECT t.*, COALESCE(w.Name, '') AS WorkCenterName FROM mfg_routing_operations t
            LEFT JOIN mfg_work_centers w ON w.ID = t.WorkCenterId
            WHERE @item = 0 OR t.ItemId = @item ORDER BY t.ItemId, t.Sequence, t.ID",
            new DbParam("item", itemId));

    private const string WorkOrderOperationSelect = @"SELECT t.*, COALESCE(w.Name, '') AS WorkCenterName
        FROM mfg_work_order_operations t LEFT JOIN mfg_work_centers w ON w.ID = t.WorkCenterId";

    public List<T> GetWorkOrderOperations<T>(long workOrderId) =>
        ExecuteList<T>(WorkOrderOperationSelect + " WHERE t.WorkOrderId = @id ORDER BY t.Sequence, t.ID",
            new DbParam("id", workOrderId));

    public T GetWorkOrderOperationById<T>(long id) =>
        ExecuteObject<T>(WorkOrderOperationSelect + " WHERE t.ID = @id", new DbParam("id", id));

    public void AddUpdateWorkOrderOperation<T>(T operation) => SaveEntity("mfg_work_order_operations", operation);

    public void AddUpdateMfgOperationTime<T>(T entry) => SaveEntity("mfg_operation_time", entry);

    public LazyListModel<T> GetMfgOperationTime<T>(long operationId) =>
        GetEntities<T>("mfg_operation_time", "OperationId = @id", "ID", new DbParam("id", operationId));

    /// <summary>The entry the employee is clocked on and has not finished, null when there is none.</summary>
    public T GetOpenMfgOperationTime<T>(long employeeId) =>
        GetEntities<T>("mfg_operation_time", "EmployeeId = @id AND FinishedAt IS NULL", "ID", new DbParam("id", employeeId)).LastOrDefault();

    public void DeleteMfgOperationTime(long id) => DeleteEntity("mfg_operation_time", id);

    #endregion

    #region Quality

    private const string InspectionSelect = @"SELECT t.*, COALESCE(g.Name, '') AS ItemName,
            (SELECT MAX(p.Company) FROM operations o INNER JOIN partners p ON p.ID = o.PartnerID
              WHERE o.OperType = t.OperType AND o.Acct = t.Acct) AS PartnerName
        FROM mfg_inspections t LEFT JOIN goods g ON g.ID = t.ItemId";

    public void AddUpdateMfgInspection<T>(T inspection) => SaveEntity("mfg_inspections", inspection);

    public T GetMfgInspectionById<T>(long id) => ExecuteObject<T>(InspectionSelect + " WHERE t.ID = @id", new DbParam("id", id));

    /// <summary>The inspections in the status, or all of them with -1.</summary>
    public List<T> GetMfgInspections<T>(int status) =>
        ExecuteList<T>(InspectionSelect + " WHERE @status = -1 OR t.`Status` = @status ORDER BY t.ID", new DbParam("status", status));

    public List<T> GetMfgInspectionsForLot<T>(long itemId, long lotId) =>
        ExecuteList<T>(InspectionSelect + " WHERE t.ItemId = @item AND t.LotId = @lot ORDER BY t.ID",
            new DbParam("item", itemId), new DbParam("lot", lotId));

    public bool MfgInspectionExists(int operType, long acct, long itemId, long lotId) =>
        ExecuteScalar<long>(@"SELECT COUNT(*) FROM mfg_inspections WHERE OperType = @operType AND Acct = @acct
            AND ItemId = @item AND LotId = @lot",
            new DbParam("operType", operType), new DbParam("acct", acct), new DbParam("item", itemId), new DbParam("lot", lotId)) > 0;

    /// <summary>The lines of a received document: item, lot and quantity, one row per item and lot.</summary>
    public List<ObjectsContainer<long, long, double>> GetReceiptLotLines(int operType, long acct) =>
        ExecuteList<ObjectsContainer<long, long, double>>(@"SELECT GoodID, LotID, SUM(Qtty) FROM operations
            WHERE OperType = @operType AND Acct = @acct GROUP BY GoodID, LotID ORDER BY MIN(ID)",
            new DbParam("operType", operType), new DbParam("acct", acct));

    public void AddUpdateMfgInspectionPlan<T>(T plan) => SaveEntity("mfg_inspection_plans", plan);

    /// <summary>The plans of the item, or of every item with 0.</summary>
    public List<T> GetMfgInspectionPlans<T>(long itemId) =>
        SelectWithItemName<T>("mfg_inspection_plans", "ItemId", "@item = 0 OR t.ItemId = @item", new DbParam("item", itemId));

    public void DeleteMfgInspectionPlan(long id) => DeleteEntity("mfg_inspection_plans", id);

    public void AddUpdateMfgNonconformance<T>(T nonconformance) => SaveEntity("mfg_nonconformances", nonconformance);

    /// <summary>The nonconformances an inspection found, or all of them with 0.</summary>
    public List<T> GetMfgNonconformances<T>(long inspectionId) =>
        SelectWithItemName<T>("mfg_nonconformances", "ItemId", "@id = 0 OR t.InspectionId = @id", new DbParam("id", inspectionId));

    #endregion

    #region Planning and MRP

    public void AddUpdateMfgItemPlanning<T>(T planning) => SaveEntity("mfg_item_planning", planning);

    /// <summary>The planning parameters of the item, or of every item with 0.</summary>
    public LazyListModel<T> GetMfgItemPlanning<T>(long itemId) =>
        GetEntities<T>("mfg_item_planning", "@item = 0 OR ItemId = @item", "ID", new DbParam("item", itemId));

    public void DeleteMfgItemPlanning(long itemId) =>
        ExecuteNonQuery("DELETE FROM mfg_item_planning WHERE ItemId = @item", new DbParam("item", itemId));

    public void AddUpdateMfgMrpRun<T>(T run) => SaveEntity("mfg_mrp_runs", run);

    public LazyListModel<T> GetAllMfgMrpRuns<T>() => GetEntities<T>("mfg_mrp_runs");

    public T GetMfgMrpRunById<T>(long id) => GetEntityById<T>("mfg_mrp_runs", id);

    public void DeleteMfgMrpRun(long id)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM mfg_mrp_lines WHERE RunId = @id", new DbParam("id", id));
        ExecuteNonQuery("DELETE FROM mfg_mrp_runs WHERE ID = @id", new DbParam("id", id));
        transaction.Complete();
    }

    public void AddUpdateMfgMrpLine<T>(T line) => SaveEntity("mfg_mrp_lines", line);

    public LazyListModel<T> GetMfgMrpLines<T>(long runId) =>
        GetEntities<T>("mfg_mrp_lines", "RunId = @id", "ID", new DbParam("id", runId));

    public void MarkMfgMrpLineOrdered(long id, long acct) =>
        ExecuteNonQuery("UPDATE mfg_mrp_lines SET OrderedAcct = @acct WHERE ID = @id", new DbParam("id", id), new DbParam("acct", acct));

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

    public void AddUpdateMfgLotGenealogy<T>(T link) => SaveEntity("mfg_lot_genealogy", link);

    public void DeleteMfgLotGenealogy(long productionAcct) =>
        ExecuteNonQuery("DELETE FROM mfg_lot_genealogy WHERE ProductionAcct = @acct", new DbParam("acct", productionAcct));

    public LazyListModel<T> GetMfgLotGenealogyByProduced<T>(long itemId, long lotId) =>
        GetEntities<T>("mfg_lot_genealogy", "ProducedItemId = @item AND ProducedLotId = @lot", "ID",
            new DbParam("item", itemId), new DbParam("lot", lotId));

    public LazyListModel<T> GetMfgLotGenealogyByConsumed<T>(long itemId, long lotId) =>
        GetEntities<T>("mfg_lot_genealogy", "ConsumedItemId = @item AND ConsumedLotId = @lot", "ID",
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
