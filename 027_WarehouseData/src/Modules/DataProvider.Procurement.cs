namespace Warehouse.Data;

/// <summary>The three-way match of purchase orders against their receipts and payments.</summary>
public abstract partial class DataProvider
{
    /// <summary>
    /// The purchase orders dated within the dates, each with the purchases received against it
    /// (those whose source document is the order) and what was paid for them. Orders and
    /// receipts are summed apart, so split lines on either side do not multiply the other.
    /// </summary>
    public List<MatchedPurchaseOrder> GetPurchaseOrderMatches(DateTime dateFrom, DateTime dateTo)
    {
        List<MatchedPurchaseOrder> orders = ExecuteList<MatchedPurchaseOrder>(@"SELECT o.Acct AS OrderAcct, MIN(o.Date) AS OrderDate,
                MAX(o.PartnerID) AS PartnerId, COALESCE(MAX(p.Company), '') AS PartnerName, MAX(o.ObjectID) AS LocationId,
                COALESCE(MAX(l.Name), '') AS LocationName, SUM(o.Qtty) AS QuantityOrdered, SUM(o.Qtty * o.PriceIn) AS AmountOrdered,
                COUNT(*) AS OrderLineCount
              FROM operations o LEFT JOIN partners p ON p.ID = o.PartnerID LEFT JOIN objects l ON l.ID = o.ObjectID
             WHERE o.OperType = @order AND o.Date >= @from AND o.Date <= @to GROUP BY o.Acct ORDER BY MIN(o.Date), o.Acct",
            new DbParam("order", OperationType.PurchaseOrder), new DbParam("from", dateFrom), new DbParam("to", dateTo));

        foreach (MatchedPurchaseOrder order in orders) {
            var receipt = ExecuteObject<ObjectsContainer<long, DateTime?, double, double>>(@"SELECT MIN(Acct), MIN(Date), SUM(Qtty), SUM(Qtty * PriceIn)
                FROM operations WHERE OperType = @purchase AND SrcDocID = @order",
                new DbParam("purchase", OperationType.Purchase), new DbParam("order", order.OrderAcct));
            if (receipt == null || receipt.Value1 == 0)
                continue;

            order.ReceiptAcct = receipt.Value1;
            order.ReceiptDate = receipt.Value2;
            order.QuantityReceived = receipt.Value3;
            order.AmountReceived = receipt.Value4;
            order.AmountPaid = ExecuteScalar<double>(@"SELECT COALESCE(SUM(Qtty), 0) FROM payments WHERE OperType = @purchase AND Acct IN
                (SELECT Acct FROM operations WHERE OperType = @purchase AND SrcDocID = @order)",
                new DbParam("purchase", OperationType.Purchase), new DbParam("order", order.OrderAcct));
        }
        return orders;
    }

    /// <summary>The variances accepted for the orders dated within the dates: the fingerprint each order had when accepted, by order.</summary>
    public Dictionary<long, string> GetMatchApprovals(DateTime dateFrom, DateTime dateTo)
    {
        var approvals = new Dictionary<long, string>();
        foreach (var row in ExecuteList<ObjectsContainer<long, string>>(@"SELECT a.OrderAcct, a.Fingerprint FROM proc_match_approvals a
                WHERE a.OrderAcct IN (SELECT Acct FROM operations WHERE OperType = @order AND Date >= @from AND Date <= @to) ORDER BY a.ID",
                new DbParam("order", OperationType.PurchaseOrder), new DbParam("from", dateFrom), new DbParam("to", dateTo)))
            approvals[row.Value1] = row.Value2;
        return approvals;
    }

    /// <summary>What is in stock of the item at every location.</summary>
    public double GetItemTotalStock(long itemId) =>
        ExecuteScalar<double>("SELECT COALESCE(SUM(Qtty), 0) FROM store WHERE GoodID = @item", new DbParam("item", itemId));

    /// <summary>Records a landed cost spread over a purchase and returns its id.</summary>
    public long InsertRevaluation(DateTime date, DateTime createdAt, int srcOperType, long srcAcct, long partnerId, string concept, double amount,
        int basis, double amountToStock, double amountToCogs, string note, long userId)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery(@"INSERT INTO proc_revaluations (Date, CreatedAt, SrcOperType, SrcAcct, PartnerID, Concept, Amount, Basis, AmountToStock,
            AmountToCogs, Note, UserID) VALUES (@date, @createdAt, @srcType, @srcAcct, @partner, @concept, @amount, @basis, @toStock, @toCogs, @note, @user)",
            new DbParam("date", date), new DbParam("createdAt", createdAt), new DbParam("srcType", srcOperType), new DbParam("srcAcct", srcAcct),
            new DbParam("partner", partnerId), new DbParam("concept", concept ?? string.Empty), new DbParam("amount", amount), new DbParam("basis", basis),
            new DbParam("toStock", amountToStock), new DbParam("toCogs", amountToCogs), new DbParam("note", note ?? string.Empty), new DbParam("user", userId));
        long id = GetLastAutoId();
        transaction.Complete();
        return id;
    }

    /// <summary>Records one item's share of a landed cost, split between stock and the cost of goods sold.</summary>
    public void InsertRevaluationLine(long revaluationId, long itemId, long locationId, long lotId, double quantityBought, double quantityOnHand,
        double amountToStock, double amountToCogs, double oldUnitCost, double newUnitCost) =>
        ExecuteNonQuery(@"INSERT INTO proc_revaluation_lines (RevaluationID, GoodID, ObjectID, LotID, QuantityBought, QuantityOnHand, AmountToStock,
            AmountToCogs, OldUnitCost, NewUnitCost) VALUES (@id, @item, @location, @lot, @bought, @onHand, @toStock, @toCogs, @oldCost, @newCost)",
            new DbParam("id", revaluationId), new DbParam("item", itemId), new DbParam("location", locationId), new DbParam("lot", lotId),
            new DbParam("bought", quantityBought), new DbParam("onHand", quantityOnHand), new DbParam("toStock", amountToStock),
            new DbParam("toCogs", amountToCogs), new DbParam("oldCost", oldUnitCost), new DbParam("newCost", newUnitCost));

    /// <summary>Adds the amount to the cost of the item's stock: its unit cost rises by the amount over what is in stock.</summary>
    public void RaiseItemCost(long itemId, double amount, DateTime date)
    {
        double onHand = GetItemTotalStock(itemId);
        if (onHand <= 0)
            return;
        ExecuteNonQuery("UPDATE goods SET PriceIn = PriceIn + @raise WHERE ID = @item", new DbParam("raise", amount / onHand), new DbParam("item", itemId));
    }
}
