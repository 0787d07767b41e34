using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>The receipts the cash registers printed.</summary>
public abstract partial class DataProvider
{
    /// <summary>The receipts printed from one moment to another, both included, newest first.</summary>
    public LazyListModel<T> GetAllECRReceipts<T>(DateTime from, DateTime to) =>
        GetEntities<T>("ecrreceipts", "UserRealTime >= @from AND UserRealTime <= @to", "UserRealTime DESC, ID DESC",
            new DbParam("from", from), new DbParam("to", to));
}
