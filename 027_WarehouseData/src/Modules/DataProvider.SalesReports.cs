namespace Warehouse.Data;

/// <summary>
/// The sales reports by item and by location: one row a sold line. The goods' types, categories
/// and departments are kept nowhere, so their columns stay empty. The sales report of the
/// dashboard has one row a sold line too, with the columns its filters and charts name (the
/// client, the location as ConditionName, the line's value as Size).
/// </summary>
public abstract partial class DataProvider
{
    private const string SalesReportSql = @"SELECT o.Date AS RetailDocumentDate, o.Acct AS RetailDocumentSerial,
  COALESCE(p.Company, '') AS PartnerName, COALESCE(l.Name, '') AS LocationName,
  COALESCE(g.Code, '') AS GoodsArticul, '' AS GoodsArticuls, '' AS GoodsArticulsAdditional,
  COALESCE(g.BarCode1, '') AS GoodsCode, COALESCE(g.BarCode2, '') AS GoodsCodes, COALESCE(g.BarCode3, '') AS GoodsShtrih,
  COALESCE(g.Name, '') AS ItemName, COALESCE(gg.Name, '') AS GoodsGroupName, o.Lot AS LotName,
  '' AS GoodsTypeName, '' AS GoodsTypeGroupName, '' AS GoodsCategoryName, '' AS GoodsCategoryGroupName,
  '' AS GoodsDepartmentName, '' AS GoodsDepartmentGroupName,
  o.Qtty AS OperationDetailQuantity, o.PriceOut AS OperationDetailPriceOut, o.Discount AS GoodsDiscount,
  o.Qtty * o.PriceOut AS OperationDetailTotalOut
" + SalesFromSql;

    /// <summary>The sold lines with their partner, location, item and item group; @sale is the sale operation type.</summary>
    private const string SalesFromSql = @"
FROM operations o
  LEFT JOIN partners p ON p.ID = o.PartnerID
  LEFT JOIN objects l ON l.ID = o.ObjectID
  LEFT JOIN goods g ON g.ID = o.GoodID
  LEFT JOIN goodsgroups gg ON gg.ID = g.GroupID
WHERE o.OperType = @sale";

    private const string SalesSql = @"SELECT o.Date AS OrderDate, COALESCE(o.UserRealTime, o.Date) AS OperationDateTime, o.Acct AS OperationNumber,
  COALESCE(p.Company, '') AS ClientName, COALESCE(g.Code, '') AS GoodsArticul, COALESCE(g.BarCode1, '') AS GoodsCode,
  COALESCE(l.Name, '') AS ConditionName, COALESCE(g.Name, '') AS GoodsName, COALESCE(gg.Name, '') AS GoodsGroupName,
  o.Lot AS LotName, o.Discount AS GoodsDiscount, o.Qtty * o.PriceOut AS Size
" + SalesFromSql;

    public DataQueryResult ReportSales(DataQuery query) =>
        ExecuteDataQuery(query, SalesSql, new DbParam("sale", OperationType.Sale));

    public DataQueryResult ReportSalesByGoods(DataQuery query) =>
        ExecuteDataQuery(query, SalesReportSql, new DbParam("sale", OperationType.Sale));

    public DataQueryResult ReportSalesByPointsOfSale(DataQuery query) => ReportSalesByGoods(query);

    /// <summary>The sales of each day by restaurant location and user (the table's waiter), with their total.</summary>
    public DataQueryResult ReportSalesByRestaurantLocations(DataQuery query) =>
        ExecuteDataQuery(query, @"SELECT o.Date AS OperationDate, COALESCE(l.Code, '') AS Code, COALESCE(l.Name, '') AS LocationName,
  o.UserID AS OperationUser, COALESCE(u.Name, '') AS UserName, SUM(o.Qtty * o.PriceOut) AS OperationTotalTaxExcluded
FROM operations o
  LEFT JOIN objects l ON l.ID = o.ObjectID
  LEFT JOIN users u ON u.ID = o.UserID
WHERE o.OperType = @sale
GROUP BY o.Date, o.ObjectID, l.Code, l.Name, o.UserID, u.Name", new DbParam("sale", OperationType.Sale));

    /// <summary>The takings of each user by operation type and day (UserName, OperationType, OperationDate, OperationTotal).</summary>
    public DataQueryResult ReportOperationsByUsers(DataQuery query) =>
        ExecuteDataQuery(query, @"SELECT COALESCE(u.Name, '') AS UserName, o.OperType AS OperationType, o.Date AS OperationDate,
  SUM(o.Qtty * o.PriceOut) AS OperationTotal
FROM operations o
  LEFT JOIN users u ON u.ID = o.UserID
GROUP BY o.UserID, u.Name, o.OperType, o.Date");

    /// <summary>Each restaurant order and sale as a receipt: when and by whom it was opened, its partner, total and number.</summary>
    public DataQueryResult ReportOrdersAndSales(DataQuery query) =>
        ExecuteDataQuery(query, @"SELECT MIN(COALESCE(o.UserRealTime, o.Date)) AS OperationOpeningDate, MIN(o.UserID) AS OperationOpeningUser,
  COALESCE(p.Company, '') AS OperationPartyName, SUM(o.Qtty * o.PriceOut) AS OperationTotalTaxExcluded, o.Acct AS ReceiptNumber
FROM operations o
  LEFT JOIN partners p ON p.ID = o.PartnerID
WHERE o.OperType IN (@order, @sale)
GROUP BY o.OperType, o.Acct, p.Company", new DbParam("order", OperationType.RestaurantOrder), new DbParam("sale", OperationType.Sale));
    /// <summary>
    /// The end-of-day receipt reports (020's ReportPrinter): each row carries its location
    /// (LocationId), user (TsSaleUserId or OperationUserId), day (OperationDate) and document
    /// (DailyNumber), which the report's filters and order use, beside the columns it prints.
    /// Names stand in the label columns the printer reads (MenuItemId, OpenLocationId, SumExpr).
    /// </summary>
    private const string EndOfDaySalesSql = @"SELECT o.ObjectID AS LocationId, o.UserID AS TsSaleUserId, o.Date AS OperationDate, MIN(o.Acct) AS DailyNumber,
  {0}, SUM(o.Qtty) AS QuantityOfRetailItems, SUM(o.Qtty * o.PriceOut) AS SalesAmount
FROM operations o
  LEFT JOIN objects l ON l.ID = o.ObjectID
  LEFT JOIN goods g ON g.ID = o.GoodID
  LEFT JOIN goodsgroups gg ON gg.ID = g.GroupID
WHERE o.OperType = @sale{1}
GROUP BY o.ObjectID, o.UserID, o.Date, {2}";

    private const string EndOfDayPaymentsSql = @"SELECT p.ObjectID AS LocationId, p.UserID AS OperationUserId, p.Date AS OperationDate, MIN(p.Acct) AS DailyNumber,
  COALESCE(t.Name, '') AS PaymentTypeName, COALESCE(t.Name, '') AS SumExpr, SUM(p.Qtty) AS AmountRestaurant
FROM payments p
  LEFT JOIN paymenttypes t ON t.ID = p.Type
WHERE p.OperType = @sale AND p.Mode = 1
GROUP BY p.ObjectID, p.UserID, p.Date, p.Type, t.Name";

    /// <summary>Each sale (receipt) with its quantity and total.</summary>
    public DataQueryResult ReportSalesByUser(DataQuery query) =>
        ExecuteDataQuery(query, @"SELECT o.ObjectID AS LocationId, o.UserID AS TsSaleUserId, o.Date AS OperationDate, o.Acct AS DailyNumber,
  SUM(o.Qtty) AS QuantityOfItemsOnPaymentMethod, SUM(o.Qtty * o.PriceOut) AS AmountRestaurant
FROM operations o
WHERE o.OperType = @sale
GROUP BY o.ObjectID, o.UserID, o.Date, o.Acct", new DbParam("sale", OperationType.Sale));

    /// <summary>What was paid for the sales, by payment type.</summary>
    public DataQueryResult ReportTurnoverByPaymentType(DataQuery query) =>
        ExecuteDataQuery(query, EndOfDayPaymentsSql, new DbParam("sale", OperationType.Sale));

    /// <summary>What each user took for the sales, by payment type.</summary>
    public DataQueryResult ReportTurnoverByUserAndPaymentType(DataQuery query) => ReportTurnoverByPaymentType(query);

    /// <summary>The sold quantity and total of each item (MenuItemId) at each location (OpenLocationId).</summary>
    public DataQueryResult ReportSalesByItems(DataQuery query) =>
        ExecuteDataQuery(query, string.Format(EndOfDaySalesSql, "COALESCE(g.Name, '') AS MenuItemId, COALESCE(l.Name, '') AS OpenLocationId", string.Empty, "o.GoodID, g.Name, l.Name"),
            new DbParam("sale", OperationType.Sale));

    /// <summary>The sold quantity and total of each item group, its name first (OpenLocationId, where the printer reads the label).</summary>
    public DataQueryResult ReportSalesByMainItemGroups(DataQuery query) =>
        ExecuteDataQuery(query, string.Format(EndOfDaySalesSql, "COALESCE(gg.Name, '') AS OpenLocationId", string.Empty, "g.GroupID, gg.Name"),
            new DbParam("sale", OperationType.Sale));

    /// <summary>The sold lines with a discount, by item and discount (DiscountId holds the percent).</summary>
    public DataQueryResult ReportSalesByDiscount(DataQuery query) =>
        ExecuteDataQuery(query, string.Format(EndOfDaySalesSql, "COALESCE(g.Name, '') AS DiscountName, o.Discount AS DiscountId", " AND o.Discount <> 0", "o.GoodID, g.Name, o.Discount"),
            new DbParam("sale", OperationType.Sale));

    /// <summary>The cash put in, withdrawn and paid out, by operation type and location.</summary>
    public DataQueryResult ReportCorrectionsByTotal(DataQuery query) =>
        ExecuteDataQuery(query, @"SELECT p.OperType AS OperationTypeId, p.ObjectID AS LocationId, p.UserID AS TsSaleUserId, p.Date AS OperationDate, MIN(p.Acct) AS DailyNumber,
  SUM(p.Qtty) AS AmountRestaurant
FROM payments p
WHERE p.OperType IN (@cash, @withdrawal, @payout)
GROUP BY p.OperType, p.ObjectID, p.UserID, p.Date", new DbParam("cash", OperationType.Cash), new DbParam("withdrawal", OperationType.Withdrawal), new DbParam("payout", OperationType.Payout));

    /// <summary>
    /// Each restaurant order line with the times the kitchen reached its stages (kds_lines keeps
    /// the stage a line is at with the time it got there, so only that stage has a time).
    /// </summary>
    public DataQueryResult ReportItemsPreparation(DataQuery query) =>
        ExecuteDataQuery(query, @"SELECT o.Acct AS DocumentSerial, o.Date AS DocumentDate, o.UserRealTime AS DocumentTime,
  o.GoodID AS ItemId, COALESCE(g.Name, '') AS ItemName, COALESCE(g.Code, '') AS ItemCode, g.GroupID AS ItemGroupId,
  COALESCE(l.Name, '') AS LocationName, COALESCE(l.Name, '') AS DocumentArea,
  COALESCE(u.Name, '') AS OperationsUserName, COALESCE(op.Name, '') AS OperationsOperator,
  CASE WHEN k.State = 1 THEN k.ChangedAt END AS Preparing, CASE WHEN k.State = 2 THEN k.ChangedAt END AS ReadyToServe,
  CASE WHEN k.State = 3 THEN k.ChangedAt END AS Served
FROM operations o
  LEFT JOIN goods g ON g.ID = o.GoodID
  LEFT JOIN objects l ON l.ID = o.ObjectID
  LEFT JOIN users u ON u.ID = o.UserID
  LEFT JOIN users op ON op.ID = o.OperatorID
  LEFT JOIN kds_lines k ON k.OperType = o.OperType AND k.DetailID = o.ID
WHERE o.OperType = @order AND o.GoodID <> 0", new DbParam("order", OperationType.RestaurantOrder));

    /// <summary>
    /// The restaurant orders (the tables' bills) of each business date, location and number of
    /// guests, with their count and total. An order's guests are its TouchScreenPeopleNumber
    /// property, else its location's capacity, else the capacity of the location its class refers
    /// to, else the default; its business date is the day of its time less the business day's start.
    /// </summary>
    public DataQueryResult ReportBusinessDateSalesByNumberOfPersons(DataQuery query, DateTime businessDayStart, int defaultPersons, string capacityTypeId, string classReferenceTypeId) =>
        ExecuteDataQuery(query, @"SELECT BusinessDate, LocationName, NumberOfPersons, COUNT(*) AS OperationsCount, SUM(Total) AS OperationTotalTaxExcluded
FROM (SELECT MAX(" + GetDateFromDateTime(GetAddMinutes("COALESCE(o.UserRealTime, o.Date)", -(int) businessDayStart.TimeOfDay.TotalMinutes)) + @") AS BusinessDate,
    MAX(COALESCE(l.Name, '')) AS LocationName,
    MAX(COALESCE(" + GetCastAsLongStatement("pp.StringValue") + @", cap.IntValue, ccap.IntValue, @persons)) AS NumberOfPersons,
    SUM(o.Qtty * o.PriceOut) AS Total
  FROM operations o
    LEFT JOIN objects l ON l.ID = o.ObjectID
    LEFT JOIN operationproperties pp ON pp.OperType = o.OperType AND pp.OperationNumber = o.Acct AND pp.PropertyKey = @key
    LEFT JOIN locationproperties cap ON cap.OwnerID = o.ObjectID AND cap.TypeID = @capacity
    LEFT JOIN locationproperties cls ON cls.OwnerID = o.ObjectID AND cls.TypeID = @class
    LEFT JOIN locationproperties ccap ON ccap.OwnerID = cls.IntValue AND ccap.TypeID = @capacity
  WHERE o.OperType = @order
  GROUP BY o.Acct) orders
GROUP BY BusinessDate, LocationName, NumberOfPersons", new DbParam("order", OperationType.RestaurantOrder), new DbParam("persons", defaultPersons),
            new DbParam("key", "TouchScreenPeopleNumber"), new DbParam("capacity", long.Parse(capacityTypeId)), new DbParam("class", long.Parse(classReferenceTypeId)));
}
