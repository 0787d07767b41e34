namespace Warehouse.Data;

/// <summary>
/// The sales report of the dashboard: one row a sold line, with the columns its filters and
/// charts name (the client, the location as ConditionName, the line's value as Size).
/// </summary>
public abstract partial class DataProvider
{
    private const string SalesSql = @"SELECT o.Date AS OrderDate, COALESCE(o.UserRealTime, o.Date) AS OperationDateTime, o.Acct AS OperationNumber,
  COALESCE(p.Company, '') AS ClientName, COALESCE(g.Code, '') AS GoodsArticul, COALESCE(g.BarCode1, '') AS GoodsCode,
  COALESCE(l.Name, '') AS ConditionName, COALESCE(g.Name, '') AS GoodsName, COALESCE(gg.Name, '') AS GoodsGroupName,
  o.Lot AS LotName, o.Discount AS GoodsDiscount, o.Qtty * o.PriceOut AS Size
" + SalesFromSql;

    public DataQueryResult ReportSales(DataQuery query) =>
        ExecuteDataQuery(query, SalesSql, new DbParam("sale", OperationType.Sale));
}
