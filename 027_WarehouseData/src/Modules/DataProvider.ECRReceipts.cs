using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>The receipts the cash registers printed.</summary>
public abstract partial class DataProvider
{
    /// <summary>The receipts printed from one moment to another, both included, newest first.</summary>
    public LazyListModel<T> GetAllECRReceipts<T>(DateTime from, DateTime to) =>
        GetEntities<T>("ecrreceipts", "UserRealTime >= @from AND UserRealTime <= @to", "UserRealTime DESC, ID DESC",
            new DbParam("from", from), new DbParam("to", to));

    /// <summary>Stores a receipt printed (a new one gets its Id) or its changes.</summary>
    public void SaveECRReceipt(object receipt) => SaveEntity("ecrreceipts", receipt);

    /// <summary>Deletes a stored receipt.</summary>
    public void DeleteECRReceipt(long id) => ExecuteNonQuery("DELETE FROM ecrreceipts WHERE ID = @id", new DbParam("id", id));

    /// <summary>
    /// The receipts of the type, register, operator and verification code given, printed from one
    /// moment to another (a null matches any), in the order they were stored.
    /// </summary>
    public List<T> GetECRReceiptsForOperation<T>(long operationId)
    {
        return GetEntities<T>("ecrreceipts", "OperationId = @operation", "ID", new DbParam("operation", operationId)).ToList();
    }

    public List<T> GetECRReceipts<T>(int? receiptType, string ecrId, string fiscalMemoryId, string receiptCode, DateTime? from, DateTime? to)
    {
        var filters = new List<string>();
        var parameters = new List<DbParam>();
        foreach (var (column, value) in new (string, object)[] { ("ReceiptType", receiptType), ("ECRID", ecrId), ("ECRFMemoryID", fiscalMemoryId), ("ECRReceiptID", receiptCode) })
            if (value != null) {
                filters.Add($"{column} = @{column}");
                parameters.Add(new DbParam(column, value));
            }
        if (from != null) {
            filters.Add("UserRealTime >= @from");
            parameters.Add(new DbParam("from", from));
        }
        if (to != null) {
            filters.Add("UserRealTime <= @to");
            parameters.Add(new DbParam("to", to));
        }
        return GetEntities<T>("ecrreceipts", filters.Count == 0 ? null : string.Join(" AND ", filters), "ID", parameters.ToArray()).ToList();
    }
}
