using System;
using System.Linq;
using Warehouse.Data;
using Xunit;

/// <summary>The dashboard summary's figures as the data layer gives them, on each provider.</summary>
[Collection("ModulesDatabase")]
public class ReportingTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void SummaryCountsSalesPaymentsAndReturnsPerLocationWithinThePeriod(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES ('Tea')");
            provider.ExecuteNonQuery("INSERT INTO paymenttypes (Name, PaymentMethod) VALUES ('Card', @card)", new DbParam("card", BasePaymentType.Card));
            long card = provider.GetLastAutoId();
            var day = new DateTime(2024, 3, 5, 10, 0, 0);
            void Line(int operType, long acct, DateTime date, double quantity, int sign) =>
                provider.ExecuteNonQuery(@"INSERT INTO operations (OperType, Acct, GoodID, ObjectID, Qtty, Sign, PriceIn, PriceOut, Discount, Date, UserRealTime)
                    VALUES (@type, @acct, 1, 7, @qtty, @sign, 1, 5, 10, @date, @date)",
                    new DbParam("type", operType), new DbParam("acct", acct), new DbParam("qtty", quantity), new DbParam("sign", sign), new DbParam("date", date));
            Line(1, 1, day.AddDays(-1), 10, 1);
            Line(2, 1, day, 4, -1);
            Line(2, 2, day.AddDays(-3), 9, -1);
            Line(4, 3, day, 1, 1);
            provider.ExecuteNonQuery("INSERT INTO payments (OperType, Acct, ObjectID, Qtty, Mode, Type, Date) VALUES (2, 1, 7, 18, -1, @type, @date)",
                new DbParam("type", card), new DbParam("date", day));
            provider.ExecuteNonQuery("INSERT INTO payments (OperType, Acct, ObjectID, Qtty, Mode, Type, Date) VALUES (2, 1, 7, 15, 1, @type, @date)",
                new DbParam("type", card), new DbParam("date", day));

            SummaryData data = provider.GetSummaryData(day.Date, day.Date.AddDays(1).AddSeconds(-1), 0, null, false);
            double[] row = Assert.Single(data.Entities);
            Assert.Equal(7, row[SummaryColumns.EntityId]);
            // 4 x 5 less 10 %: the sale before the period is left out.
            Assert.Equal(18, row[SummaryColumns.AccountsReceivable], 6);
            Assert.Equal(2, row[SummaryColumns.Discount], 6);
            Assert.Equal(15, row[SummaryColumns.Transfer]);
            Assert.Equal(15, row[SummaryColumns.Total]);
            Assert.Equal(4, row[SummaryColumns.Cost]);
            Assert.Equal(4.5, row[SummaryColumns.Returns], 6);
            Assert.Equal(1, row[SummaryColumns.CostReturns]);
            Assert.Equal("Tea", Assert.Single(data.TopGoods).Name);
            // On hand: 10 bought, 13 sold, 1 returned.
            Assert.Equal(-2, Assert.Single(data.StockCover).Stock);
            Assert.Equal(10, Assert.Single(data.ByHour).Hour);
            Assert.Empty(provider.GetSummaryData(day.Date, day.Date.AddDays(1), 8, null, true).Entities);
            Assert.Empty(provider.GetSummaryData(day.Date, day.Date.AddDays(1), 0, new long[0], true).Entities);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }
}
