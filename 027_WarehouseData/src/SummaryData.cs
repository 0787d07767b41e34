/*
 * Builds the dashboard summary for a date range from two queries: the sale, return and write-off
 * lines, and the sales' payments joined to their locations. GetSummaryData folds both into one
 * array per location, indexed by SummaryColumns. Unless only entities are wanted, it then groups
 * the sale lines in memory by item, group, day and weekday hour, groups the payments by type name,
 * and runs a third query for net stock per item. All three queries share one location-and-group
 * SQL fragment, so each one sees the same locations.
 */
namespace Warehouse.Data;

/// <summary>A name and the two figures the boxes read: quantity and amount.</summary>
public sealed class SummaryAmount
{
    public string Name { get; set; } = string.Empty;
    public double Quantity { get; set; }
    public double Amount { get; set; }
}

public sealed class SummaryDay
{
    /// <summary>
    /// The calendar date only, taken from the line's Date with the time dropped.
    /// </summary>
    public DateTime Day { get; set; }
    public double Amount { get; set; }
    public double Cost { get; set; }
}

public sealed class SummaryHour
{
    /// <summary>DAYOFWEEK from MySQL: 1 is Sunday.</summary>
    public int Dow { get; set; }
    /// <summary>
    /// 0 to 23, taken from SavedAt, which is the real save time when one was recorded.
    /// </summary>
    public int Hour { get; set; }
    public double Amount { get; set; }
}

public sealed class SummaryStock
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// The net signed quantity of the item at the filtered locations across all dates, because the
    /// stock query has no date filter.
    /// </summary>
    public double Stock { get; set; }
    /// <summary>
    /// The quantity sold within the requested range only.
    /// </summary>
    public double Sold { get; set; }
}

/// <summary>
/// Everything the dashboard's summary tab reads for a period: the per-entity
/// breakdown, and the analytic tables the boxes aggregate themselves.
/// </summary>
public sealed class SummaryData
{
    /// <summary>One row per entity, <see cref="SummaryColumns"/> in order.
    /// Every consumer reads columns by index.</summary>
    public List<double[]> Entities { get; } = [];

    /// <summary>
    /// The sum over every sold item, not just the top ten, so TopGoods shares can be measured
    /// against it.
    /// </summary>
    public double GoodsTotalAmount { get; set; }
    public List<SummaryAmount> TopGoods { get; } = [];
    public List<SummaryAmount> ByGroups { get; } = [];
    public List<SummaryDay> ByDay { get; } = [];
    public List<SummaryAmount> PaymentMix { get; } = [];
    public List<SummaryAmount> GoodsRanking { get; } = [];
    public List<SummaryHour> ByHour { get; } = [];
    public List<SummaryStock> StockCover { get; } = [];
}

public abstract partial class DataProvider
{
    /// <summary>
    /// One operations row from the first query, matched by its column aliases.
    /// </summary>
    private sealed class SummaryLine
    {
        public long Acct { get; set; }
        public int OperType { get; set; }
        public long LocationId { get; set; }
        public long ItemId { get; set; }
        public double Quantity { get; set; }
        public double PriceIn { get; set; }
        public double PriceOut { get; set; }
        public double VatOut { get; set; }
        public double Discount { get; set; }
        public long CurrencyId { get; set; }
        public DateTime Date { get; set; }
        public DateTime SavedAt { get; set; }
        public string ItemName { get; set; }
        public string GroupName { get; set; }

        /// <summary>
        /// The gross per-unit price including VAT, times quantity. For example, 3 × (10 + 2) = 36.
        /// </summary>
        public double Amount => Quantity * (PriceOut + VatOut);
        /// <summary>
        /// The purchase price times quantity. For example, 3 × 6 = 18.
        /// </summary>
        public double Cost => Quantity * PriceIn;
    }

    /// <summary>
    /// One payment on a sale in range, with Amount already signed by Qtty * Sign.
    /// </summary>
    private sealed class SummaryPayment
    {
        public long Acct { get; set; }
        public long LocationId { get; set; }
        public double Amount { get; set; }
        public BasePaymentType Method { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The dashboard's figures for the sales, returns and write-offs dated in the inclusive range,
    /// at the location (when above 0) and in the location groups (when given): one row per
    /// location of <see cref="SummaryColumns"/>, where column 1 holds the sales and column 6 what
    /// was paid for them, and, unless <paramref name="entitiesOnly"/>, the goods, groups, days,
    /// hours, payment types and stock cover of the sales.
    /// </summary>
    public SummaryData GetSummaryData(DateTime from, DateTime to, long locationId, IList<long> groups, bool entitiesOnly)
    {
        // These parameters are shared by all three queries. A location of 0 or below disables the
        // location clause, so every location counts.
        var parameters = new List<DbParam> { new DbParam("from", from), new DbParam("to", to), new DbParam("location", locationId) };
        string filter = " AND (@location <= 0 OR o.ObjectID = @location)";
        // Null groups means no group filter. An empty list adds "1 = 0", so every query then
        // returns nothing. Each group id gets its own @g0, @g1 parameter, and ABS(GroupID) lets
        // negative group ids match.
        if (groups != null) {
            parameters.AddRange(groups.Select((g, i) => new DbParam("g" + i, g)));
            filter += groups.Count == 0 ? " AND 1 = 0" :
                $" AND o.ObjectID IN (SELECT ID FROM objects WHERE ABS(GroupID) IN ({string.Join(", ", groups.Select((g, i) => "@g" + i))}))";
        }

        List<SummaryLine> lines = ExecuteList<SummaryLine>(@"
            SELECT o.Acct AS Acct, o.OperType AS OperType, o.ObjectID AS LocationId, o.GoodID AS ItemId, o.Qtty AS Quantity,
                   o.PriceIn AS PriceIn, o.PriceOut AS PriceOut, o.VATOut AS VatOut, o.Discount AS Discount, o.CurrencyID AS CurrencyId,
                   o.Date AS Date, COALESCE(o.UserRealTime, o.Date) AS SavedAt, COALESCE(g.Name, '') AS ItemName, COALESCE(gg.Name, '') AS GroupName
              FROM operations o
              LEFT JOIN goods g ON g.ID = o.GoodID
              LEFT JOIN goodsgroups gg ON gg.ID = ABS(g.GroupID)
             WHERE o.OperType IN (@sale, @return, @writeOff) AND o.Date >= @from AND o.Date <= @to" + filter,
            parameters.Concat(new[] { new DbParam("sale", OperationType.Sale), new DbParam("return", OperationType.Return), new DbParam("writeOff", OperationType.WriteOff) }).ToArray());
        // The DISTINCT subquery joins each sale acct and location once, so a sale with many lines
        // does not repeat its payments. A payment with no type row gets Method 0 and an empty
        // Name.
        List<SummaryPayment> payments = ExecuteList<SummaryPayment>(@"
            SELECT p.Acct AS Acct, o.ObjectID AS LocationId, p.Qtty * p.Sign AS Amount, COALESCE(t.PaymentMethod, 0) AS Method, COALESCE(t.Name, '') AS Name
              FROM payments p
              LEFT JOIN paymenttypes t ON t.ID = p.Type
              INNER JOIN (SELECT DISTINCT o.Acct, o.ObjectID FROM operations o WHERE o.OperType = @sale AND o.Date >= @from AND o.Date <= @to" + filter + @") o ON o.Acct = p.Acct
             WHERE p.OperType = @sale AND p.Mode = 1",
            parameters.Append(new DbParam("sale", OperationType.Sale)).ToArray());

        var data = new SummaryData();
        List<SummaryLine> sales = lines.Where(l => l.OperType == (int) OperationType.Sale).ToList();
        // There is one row for each location that has any line, in ascending id order. Payments
        // alone never add a location.
        foreach (long location in lines.Select(l => l.LocationId).Distinct().OrderBy(l => l)) {
            var row = new double[SummaryColumns.Count];
            row[SummaryColumns.EntityId] = location;
            List<SummaryLine> own = lines.Where(l => l.LocationId == location).ToList();
            foreach (SummaryLine line in own) {
                switch ((OperationType) line.OperType) {
                    case OperationType.Sale:
                        row[SummaryColumns.AccountsReceivable] += line.Amount;
                        // Treats Amount as the price after a percent discount and recovers what
                        // was taken off. For example, 90 at 10% gives 90 × 10 / 90 = 10, from a
                        // list price of 100. Percents of 0 or below, or 100 or above, add nothing,
                        // which also avoids dividing by zero.
                        row[SummaryColumns.Discount] += line.Discount > 0 && line.Discount < 100 ? line.Amount * line.Discount / (100 - line.Discount) : 0;
                        row[SummaryColumns.Cost] += line.Cost;
                        break;
                    case OperationType.Return:
                        row[SummaryColumns.Returns] += line.Amount;
                        row[SummaryColumns.CostReturns] += line.Cost;
                        break;
                    // Only write-offs reach here, and they are counted at cost alone.
                    default:
                        row[SummaryColumns.WriteOff] += line.Cost;
                        break;
                }
            }
            // Takes the smallest currency id among the location's lines. The list is never empty
            // here because the location came from those lines, so Min cannot throw.
            row[SummaryColumns.Currency] = own.Min(l => l.CurrencyId);
            foreach (SummaryPayment payment in payments.Where(p => p.LocationId == location)) {
                // Any method not listed, including the 0 given to a payment without a type, goes
                // to Other. Total adds every payment, so it equals Cash plus Transfer plus Bank
                // plus Other.
                int column = payment.Method switch {
                    BasePaymentType.Cash => SummaryColumns.Cash,
                    BasePaymentType.BankTransfer or BasePaymentType.Transfer or BasePaymentType.WireTransfer => SummaryColumns.Transfer,
                    BasePaymentType.Card or BasePaymentType.Bank => SummaryColumns.Bank,
                    _ => SummaryColumns.Other
                };
                row[column] += payment.Amount;
                row[SummaryColumns.Total] += payment.Amount;
            }
            data.Entities.Add(row);
        }
        // Returns before the analytic lists are built and before the stock query runs.
        if (entitiesOnly)
            return data;

        // Items are grouped by id and named from their first line, then ranked by amount, with
        // ties broken by name.
        List<SummaryAmount> goods = sales.GroupBy(l => l.ItemId)
            .Select(g => new SummaryAmount { Name = g.First().ItemName, Quantity = g.Sum(l => l.Quantity), Amount = g.Sum(l => l.Amount) })
            .OrderByDescending(g => g.Amount).ThenBy(g => g.Name).ToList();
        data.GoodsRanking.AddRange(goods);
        data.TopGoods.AddRange(goods.Take(10));
        data.GoodsTotalAmount = goods.Sum(g => g.Amount);
        // Grouped by group name, so different groups sharing a name merge, and lines with no group
        // collect under an empty name.
        data.ByGroups.AddRange(sales.GroupBy(l => l.GroupName)
            .Select(g => new SummaryAmount { Name = g.Key, Quantity = g.Sum(l => l.Quantity), Amount = g.Sum(l => l.Amount) })
            .OrderByDescending(g => g.Amount));
        // Days with no sales are absent, not zero.
        data.ByDay.AddRange(sales.GroupBy(l => l.Date.Date).OrderBy(g => g.Key)
            .Select(g => new SummaryDay { Day = g.Key, Amount = g.Sum(l => l.Amount), Cost = g.Sum(l => l.Cost) }));
        // DayOfWeek counts Sunday as 0, so adding 1 gives 1 to 7 with Sunday as 1. For example,
        // Saturday is 6 + 1 = 7. Grouping uses SavedAt, not Date.
        data.ByHour.AddRange(sales.GroupBy(l => new { Dow = (int) l.SavedAt.DayOfWeek + 1, l.SavedAt.Hour }).OrderBy(g => g.Key.Dow).ThenBy(g => g.Key.Hour)
            .Select(g => new SummaryHour { Dow = g.Key.Dow, Hour = g.Key.Hour, Amount = g.Sum(l => l.Amount) }));
        // Quantity here counts payments, not money.
        data.PaymentMix.AddRange(payments.GroupBy(p => p.Name)
            .Select(g => new SummaryAmount { Name = g.Key, Quantity = g.Count(), Amount = g.Sum(p => p.Amount) })
            .OrderByDescending(p => p.Amount));

        // Sums Qtty * Sign over all time for the filtered locations, skipping rows whose Sign is
        // 0. GROUP BY makes each GoodID unique, so ToDictionary gets no duplicate keys.
        var stock = ExecuteList<ObjectsContainer<long, double>>(
            "SELECT o.GoodID, SUM(o.Qtty * o.Sign) FROM operations o WHERE o.Sign <> 0" + filter + " GROUP BY o.GoodID", parameters.ToArray())
            .ToDictionary(s => s.Value1, s => s.Value2);
        // Only items sold in the range appear, sorted by name. An item with no stock rows reads 0.
        data.StockCover.AddRange(sales.GroupBy(l => l.ItemId).Select(g => new SummaryStock {
            Name = g.First().ItemName,
            Stock = stock.TryGetValue(g.Key, out double quantity) ? quantity : 0,
            Sold = g.Sum(l => l.Quantity)
        }).OrderBy(s => s.Name));
        return data;
    }
}
