using System;
using Warehouse.Business.Procurement;
using Warehouse.Data;
using Xunit;

/// <summary>The three-way match's data on both providers.</summary>
[Collection("ModulesDatabase")]
public class ProcurementTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AnOrderIsMatchedAgainstThePurchasesReceivedForIt(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            foreach (var (type, acct, quantity, source) in new[] { (6, 3, 10.0, 0), (6, 3, 10.0, 0), (6, 4, 5.0, 0), (1, 9, 12.0, 3), (1, 10, 6.0, 3) })
                provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, Qtty, PriceIn, Date, SrcDocID) VALUES (@type, @acct, 1, @qtty, 2, @day, @source)",
                    new DbParam("type", type), new DbParam("acct", acct), new DbParam("qtty", quantity), new DbParam("day", DateTime.Today), new DbParam("source", source));
            provider.ExecuteNonQuery("INSERT INTO payments (OperType, Acct, Qtty, Date) VALUES (1, 9, 24, @day)", new DbParam("day", DateTime.Today));

            var results = new ThreeWayMatchService(new MatchTolerances()).Match(DateTime.Today, DateTime.Today);
            Assert.Equal(2, results.Count);
            Assert.Equal(20, results[0].Order.QuantityOrdered);
            Assert.Equal(18, results[0].Order.QuantityReceived);
            Assert.Equal(24, results[0].Order.AmountPaid);
            Assert.Equal(MatchStatus.QuantityVariance, results[0].Status);
            Assert.Equal(MatchStatus.NotReceived, results[1].Status);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }
}
