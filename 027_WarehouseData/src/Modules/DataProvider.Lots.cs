namespace Warehouse.Data;

public abstract partial class DataProvider
{
    /// <summary>Each lot's id and name.</summary>
    public List<ObjectsContainer<long, string>> GetLotNames() =>
        ExecuteList<ObjectsContainer<long, string>>("SELECT ID, Name FROM lots ORDER BY ID");

    /// <summary>
    /// The lot the production of the given number gave the item: its row that brought the item in
    /// before any that took it out; null when the production has no row of the item.
    /// </summary>
    public string GetProducedLot(long productionAcct, long itemId) =>
        ExecuteScalar<string>(@"SELECT Lot FROM operations WHERE OperType = @type AND Acct = @acct AND GoodID = @item
ORDER BY Sign DESC, ID LIMIT 1",
            new DbParam("type", OperationType.ProductionProduct), new DbParam("acct", productionAcct), new DbParam("item", itemId));
}
