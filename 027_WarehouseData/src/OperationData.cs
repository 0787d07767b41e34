using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// Operations read by their type: one row of the operations table for each detail, all under the
/// operation's type and number (Acct); the header comes from the first of them.
/// </summary>
public abstract partial class DataProvider
{
    private const string OperationHeaderColumns =
        "MIN(Acct) AS Id, MIN(OperType) AS OperationType, MIN(PartnerID) AS PartnerId, MIN(ObjectID) AS LocationId, MIN(UserID) AS UserId, " +
        "MIN(OperatorID) AS LoggedUserId, MIN(Date) AS Date, MIN(UserRealTime) AS TimeStamp";

    /// <summary>The operation of the type and number, without its details, or null.</summary>
    public T GetOperationWithPartnerById<T>(OperationType type, long id) => ExecuteList<T>(
        $"SELECT {OperationHeaderColumns} FROM operations WHERE OperType = @type AND Acct = @id GROUP BY Acct",
        new DbParam("type", type), new DbParam("id", id)).FirstOrDefault();

    /// <summary>The operation of the type kept pending (not numbered yet, Acct 0) for the partner at the location, without its details, or null.</summary>
    public T GetPendingOperationWithPartner<T>(OperationType type, long partnerId, long locationId) => ExecuteList<T>(
        $"SELECT {OperationHeaderColumns} FROM operations WHERE OperType = @type AND Acct = 0 AND PartnerID = @partner AND ObjectID = @location GROUP BY Acct",
        new DbParam("type", type), new DbParam("partner", partnerId), new DbParam("location", locationId)).FirstOrDefault();

    public LazyListModel<T> GetAllOffers<T>(DataQuery dataQuery) => GetAllOperations<T>(OperationType.Offer, dataQuery);

    public LazyListModel<T> GetAllProformaInvoices<T>(DataQuery dataQuery) => GetAllOperations<T>(OperationType.ProformaInvoice, dataQuery);

    public LazyListModel<T> GetAllPurchaseOrders<T>(DataQuery dataQuery) => GetAllOperations<T>(OperationType.PurchaseOrder, dataQuery);

    public LazyListModel<T> GetAllReturns<T>(DataQuery dataQuery) => GetAllOperations<T>(OperationType.Return, dataQuery);

    public LazyListModel<T> GetAllPurchaseReturns<T>(DataQuery dataQuery) => GetAllOperations<T>(OperationType.PurchaseReturn, dataQuery);

    /// <summary>The numbered operations of the type under the query, one row each, with their partner's and location's names.</summary>
    private LazyListModel<T> GetAllOperations<T>(OperationType type, DataQuery dataQuery) => ExecuteDataQuery<T>(dataQuery,
        $@"SELECT {OperationMainLocationPartnerAliases}, operations.Acct AS Id, operations.PartnerID AS PartnerId, operations.ObjectID AS LocationId,
  operations.UserID AS UserId, operations.Date FROM operations LEFT JOIN objects ON objects.ID = operations.ObjectID
  LEFT JOIN partners ON partners.ID = operations.PartnerID WHERE operations.OperType = @type AND operations.Acct > 0 GROUP BY {OperationMainLocationPartnerGroupBy}",
        new DbParam("type", type));
}
