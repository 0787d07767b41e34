using System.Data;

namespace Warehouse.Data;

/// <summary>The figures of the dashboard's summary (Warehouse.Business.Reporting.SummaryReport).</summary>
public abstract partial class DataProvider
{
    private const int SummaryTopGoods = 10;

    private sealed class SummaryLine
    {
        public long Location, Acct, Item, Currency;
        public int OperType;
        public double Quantity, PriceIn, PriceOut, Discount;
        public DateTime At;
        public double Amount => Quantity * PriceOut * (1 - Discount / 100.0);
        public double Cost => Quantity * PriceIn;
    }

    /// <summary>
    /// The sales, returns and write-offs of the period, by location (one row of
    /// <see cref="SummaryColumns"/> each), at one location when <paramref name="locationId"/> is
    /// positive and in the location groups when <paramref name="locationGroups"/> is given. Column 1
    /// holds the amount sold and column 6 what was paid of it, split by payment kind in columns 2
    /// to 5. With <paramref name="entitiesOnly"/> the analytic tables are left empty.
    /// </summary>
    public SummaryData GetSummaryData(DateTime from, DateTime to, long locationId, IList<long> locationGroups, bool entitiesOnly)
    {
        var parameters = new List<DbParam> { new DbParam("from", from), new DbParam("to", to), new DbParam("location", locationId) };
        string scope = " AND (@location <= 0 OR o.ObjectID = @location)";
        if (locationGroups != null) {
            scope += " AND o.ObjectID IN (SELECT ID FROM objects WHERE GroupID IN (" +
                     string.Join(", ", locationGroups.Select((g, i) => "@group" + i).DefaultIfEmpty("NULL")) + "))";
            parameters.AddRange(locationGroups.Select((g, i) => new DbParam("group" + i, g)));
        }

        var lines = new List<SummaryLine>();
        using (IDataReader reader = ExecuteReader(@"SELECT o.ObjectID, o.Acct, o.GoodID, o.CurrencyID, o.OperType, o.Qtty, o.PriceIn, o.PriceOut, o.Discount,
                COALESCE(o.UserRealTime, o.Date) FROM operations o
                WHERE o.OperType IN (2, 4, 10, 20) AND o.Date >= @from AND o.Date <= @to" + scope, parameters.ToArray()))
            while (reader.Read())
                lines.Add(new SummaryLine {
                    Location = ConvertValue<long>(reader.GetValue(0)), Acct = ConvertValue<long>(reader.GetValue(1)),
                    Item = ConvertValue<long>(reader.GetValue(2)), Currency = ConvertValue<long>(reader.GetValue(3)),
                    OperType = ConvertValue<int>(reader.GetValue(4)), Quantity = ConvertValue<double>(reader.GetValue(5)),
                    PriceIn = ConvertValue<double>(reader.GetValue(6)), PriceOut = ConvertValue<double>(reader.GetValue(7)),
                    Discount = ConvertValue<double>(reader.GetValue(8)), At = ConvertValue<DateTime>(reader.GetValue(9))
                });

        // What was paid of the period's sales, by location and payment kind.
        var paid = ExecuteList<ObjectsContainer<long, string, int, double>>(@"SELECT o.ObjectID, COALESCE(t.Name, ''), COALESCE(t.PaymentMethod, -1), SUM(o.Qtty)
            FROM payments o LEFT JOIN paymenttypes t ON t.ID = o.Type
            WHERE o.OperType = 2 AND o.Mode = 1 AND o.Acct IN
                (SELECT s.Acct FROM operations s WHERE s.OperType = 2 AND s.ObjectID = o.ObjectID AND s.Date >= @from AND s.Date <= @to)" + scope +
            " GROUP BY o.ObjectID, t.Name, t.PaymentMethod", parameters.ToArray());

        var data = new SummaryData();
        foreach (long location in lines.Select(l => l.Location).Concat(paid.Select(p => p.Value1)).Distinct().OrderBy(l => l)) {
            var row = new double[SummaryColumns.Count];
            var own = lines.Where(l => l.Location == location).ToList();
            var sales = own.Where(l => l.OperType == 2).ToList();
            var returns = own.Where(l => l.OperType == 4).ToList();
            row[SummaryColumns.EntityId] = location;
            row[SummaryColumns.AccountsReceivable] = sales.Sum(l => l.Amount);
            foreach (var payment in paid.Where(p => p.Value1 == location)) {
                row[SummaryPaymentColumn((BasePaymentType) payment.Value3)] += payment.Value4;
                row[SummaryColumns.Total] += payment.Value4;
            }
            row[SummaryColumns.Discount] = sales.Sum(l => l.Quantity * l.PriceOut * l.Discount / 100.0);
            row[SummaryColumns.Cost] = sales.Sum(l => l.Cost);
            row[SummaryColumns.Currency] = own.Select(l => l.Currency).DefaultIfEmpty(1).Min();
            row[SummaryColumns.Returns] = returns.Sum(l => l.Amount);
            row[SummaryColumns.CostReturns] = returns.Sum(l => l.Cost);
            row[SummaryColumns.WriteOff] = own.Where(l => l.OperType == 10 || l.OperType == 20).Sum(l => l.Cost);
            data.Entities.Add(row);
        }
        if (entitiesOnly)
            return data;

        var sold = lines.Where(l => l.OperType == 2).ToList();
        Dictionary<long, string> names = ExecuteList<ObjectsContainer<long, string>>("SELECT ID, Name FROM goods").ToDictionary(g => g.Value1, g => g.Value2);
        Dictionary<long, string> groups = ExecuteList<ObjectsContainer<long, string>>(
            "SELECT g.ID, COALESCE(gg.Name, '') FROM goods g LEFT JOIN goodsgroups gg ON gg.ID = ABS(g.GroupID)").ToDictionary(g => g.Value1, g => g.Value2);
        string NameOf(long item) => names.TryGetValue(item, out string name) ? name : string.Empty;

        List<SummaryAmount> byGoods = sold.GroupBy(l => l.Item)
            .Select(g => new SummaryAmount { Name = NameOf(g.Key), Quantity = g.Sum(l => l.Quantity), Amount = g.Sum(l => l.Amount) })
            .OrderByDescending(a => a.Amount).ToList();
        data.GoodsTotalAmount = byGoods.Sum(a => a.Amount);
        data.TopGoods.AddRange(byGoods.Take(SummaryTopGoods));
        data.GoodsRanking.AddRange(byGoods);
        data.ByGroups.AddRange(sold.GroupBy(l => groups.TryGetValue(l.Item, out string group) ? group : string.Empty)
            .Select(g => new SummaryAmount { Name = g.Key, Quantity = g.Sum(l => l.Quantity), Amount = g.Sum(l => l.Amount) })
            .OrderByDescending(a => a.Amount));
        data.ByDay.AddRange(sold.GroupBy(l => l.At.Date).OrderBy(g => g.Key)
            .Select(g => new SummaryDay { Day = g.Key, Amount = g.Sum(l => l.Amount), Cost = g.Sum(l => l.Cost) }));
        data.ByHour.AddRange(sold.GroupBy(l => new { Dow = (int) l.At.DayOfWeek + 1, l.At.Hour }).OrderBy(g => g.Key.Dow).ThenBy(g => g.Key.Hour)
            .Select(g => new SummaryHour { Dow = g.Key.Dow, Hour = g.Key.Hour, Amount = g.Sum(l => l.Amount) }));
        data.PaymentMix.AddRange(paid.GroupBy(p => p.Value2)
            .Select(g => new SummaryAmount { Name = g.Key, Amount = g.Sum(p => p.Value4) }).OrderByDescending(a => a.Amount));

        Dictionary<long, double> stock = ExecuteList<ObjectsContainer<long, double>>(
                "SELECT o.GoodID, SUM(o.Qtty * o.Sign) FROM operations o WHERE o.Sign <> 0" + scope + " GROUP BY o.GoodID", parameters.ToArray())
            .ToDictionary(s => s.Value1, s => s.Value2);
        data.StockCover.AddRange(sold.GroupBy(l => l.Item).Select(g => new SummaryStock {
            Name = NameOf(g.Key), Stock = stock.TryGetValue(g.Key, out double onHand) ? onHand : 0, Sold = g.Sum(l => l.Quantity)
        }).OrderBy(s => s.Name));
        return data;
    }

    /// <summary>The column of the summary a payment of the kind is counted in.</summary>
    private static int SummaryPaymentColumn(BasePaymentType kind) => kind switch {
        BasePaymentType.Cash => SummaryColumns.Cash,
        BasePaymentType.Card or BasePaymentType.Transfer or BasePaymentType.WireTransfer => SummaryColumns.Transfer,
        BasePaymentType.Bank or BasePaymentType.BankTransfer => SummaryColumns.Bank,
        _ => SummaryColumns.Other
    };
}
