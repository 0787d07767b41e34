using System;
using System.Linq;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Xunit;

/// <summary>The touch screen's receipt reports (020), run on each provider as the order page runs them.</summary>
[Collection("ModulesDatabase")]
public class TouchScreenReportsTests
{
    static DataQueryResult Execute(string report)
    {
        var instance = (ReceiptReport) Activator.CreateInstance(typeof(BusinessDomain).Assembly.GetType(report), true);
        return (DataQueryResult) typeof(ReceiptReport).GetMethod("ExecuteReport", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, null);
    }

    static object[] Row(DataQueryResult result, int index, params string[] columns) =>
        columns.Select(c => result.Result[index][Array.FindIndex(result.Columns, column => column.Name == c)]).ToArray();

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheSalesByRestaurantLocationAndTheOrdersAndSalesAreReadFromTheOperations(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            void Add(OperationType type, long number, long location, long user, long partner, double quantity, double price) =>
                provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, PartnerID, ObjectID, UserID, Qtty, PriceOut, Date) VALUES (@type, @acct, 1, @partner, @location, @user, @qtty, @price, @day)",
                    new DbParam("type", (int) type), new DbParam("acct", number), new DbParam("partner", partner), new DbParam("location", location),
                    new DbParam("user", user), new DbParam("qtty", quantity), new DbParam("price", price), new DbParam("day", new DateTime(2026, 12, 14)));
            provider.ExecuteNonQuery("INSERT INTO objects (Code, Name) VALUES ('T1', 'Table 1'), ('T2', 'Table 2')");
            provider.ExecuteNonQuery("INSERT INTO users (Name) VALUES ('Ann'), ('Bob')");
            provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES ('Guest')");
            Add(OperationType.Sale, 1, 1, 1, 1, 2, 5);
            Add(OperationType.Sale, 1, 1, 1, 1, 1, 3);
            Add(OperationType.Sale, 2, 2, 2, 1, 1, 4);
            Add(OperationType.RestaurantOrder, 7, 2, 2, 1, 3, 2);

            // one row a table and waiter, the waiters' names from the last
            DataQueryResult byLocation = Execute("RestaurantSalesReport");
            Assert.Equal(2, byLocation.Result.Count);
            Assert.Equal(new object[] { "T2", "Bob", 4.0 }, Row(byLocation, 0, "Code", "UserName", "OperationTotalTaxExcluded"));
            Assert.Equal(new object[] { "T1", "Ann", 13.0 }, Row(byLocation, 1, "Code", "UserName", "OperationTotalTaxExcluded"));

            // every order and sale is a receipt, the highest number first
            DataQueryResult receipts = Execute("OrdersAndSalesReport");
            Assert.Equal(new[] { 7L, 2L, 1L }, receipts.Result.Select(r => Convert.ToInt64(r[Array.FindIndex(receipts.Columns, c => c.Name == "ReceiptNumber")])));
            Assert.Equal(new object[] { "Guest", 13.0 }, Row(receipts, 2, "OperationPartyName", "OperationTotalTaxExcluded"));
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }
}
