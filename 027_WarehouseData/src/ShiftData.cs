namespace Warehouse.Data;

/// <summary>The figures of a cash shift's reports.</summary>
public abstract partial class DataProvider
{
    private const string ShiftItemsSelect = @"SELECT g.ID AS Id, g.Name AS Name, COALESCE(gg.Name, '') AS Name2, g.Measure1 AS MUnit, SUM({0}) AS Quantity
          FROM operations o
          INNER JOIN goods g ON g.ID = o.GoodID
          LEFT JOIN goodsgroups gg ON gg.ID = ABS(g.GroupID)
         WHERE o.ObjectID = @location AND {1}
         GROUP BY g.ID, g.Name, gg.Name, g.Measure1
         HAVING SUM({0}) <> 0
         ORDER BY COALESCE(gg.Name, ''), g.Name";

    /// <summary>What the location held of each item at the moment, as T with its group's name in Name2, ordered by group.</summary>
    public List<T> GetInventoryGroups<T>(DateTime at, long locationId) =>
        ExecuteList<T>(string.Format(ShiftItemsSelect, "o.Qtty * o.Sign", "o.Sign <> 0 AND o.Date <= @at"),
            new DbParam("location", locationId), new DbParam("at", at));

    /// <summary>What left the location's stock in the period, per item, as T with its group's name in Name2, ordered by group.</summary>
    public List<T> GetConsumedItems<T>(DateTime from, DateTime to, long locationId) =>
        ExecuteList<T>(string.Format(ShiftItemsSelect, "o.Qtty", "o.Sign < 0 AND o.Date >= @from AND o.Date <= @to"),
            new DbParam("location", locationId), new DbParam("from", from), new DbParam("to", to));

    /// <summary>What was paid for the shift's sales, per payment type.</summary>
    public List<ObjectsContainer<string, double>> GetSalesByPaymentsShift(long shiftId) =>
        ExecuteList<ObjectsContainer<string, double>>(@"SELECT COALESCE(t.Name, ''), SUM(p.Qtty * p.Sign)
              FROM payments p
              LEFT JOIN paymenttypes t ON t.ID = p.Type
             WHERE p.OperType = @sale AND p.Mode = 1 AND p.Acct IN (SELECT o.Acct FROM operations o WHERE o.OperType = @sale AND o.ShiftID = @shift)
             GROUP BY t.Name
             ORDER BY t.Name", new DbParam("sale", OperationType.Sale), new DbParam("shift", shiftId));
}
