using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Tests;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

/// <summary>
/// What the launcher's availability rebuild and automatic production replay rest on: operations saved
/// under a DateTimeContext keep its time, and the availability of an item is read as it was at a time.
/// </summary>
[Collection("ModulesDatabase")]
public class AvailabilityAtDateTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheAvailabilityAtATimeCountsOnlyTheOperationsSavedUpToItAndLeavesOutTheLineAsked(string kind) => BusinessServicesTests.Run(kind, provider => {
        long tea = new Item { Name = "Tea" }.CommitChanges().Id;
        var bought = new DateTime(2026, 1, 10, 10, 0, 0);
        var sold = new DateTime(2026, 1, 12, 10, 0, 0);
        var purchase = new Purchase { LocationId = 1 };
        purchase.Details.Add(new PurchaseDetail { ItemId = tea, Quantity = 5, PriceIn = 1 });
        using (new DateTimeContext { GetTimeNow = () => bought })
            purchase.Commit();
        var sale = new Sale { LocationId = 1 };
        sale.Details.Add(new SaleDetail { ItemId = tea, ItemName = "Tea", Quantity = 2, PriceOut = 3 });
        using (new DateTimeContext { GetTimeNow = () => sold })
            sale.Commit();
        Assert.NotEqual(sold, BusinessDomain.Now);

        Assert.Equal(0, Item.GetAvailabilityAtDateTime(tea, 1, bought.AddSeconds(-1), null, null, null));
        Assert.Equal(5, Item.GetAvailabilityAtDateTime(tea, 1, sold.AddSeconds(-1), null, null, null));
        Assert.Equal(3, Item.GetAvailabilityAtDateTime(tea, 1, DateTime.MaxValue, null, null, null));
        long saleLine = provider.ExecuteScalar<long>("SELECT ID FROM operations WHERE OperType = @type", new Warehouse.Data.DbParam("type", Warehouse.Data.OperationType.Sale));
        Assert.Equal(5, Item.GetAvailabilityAtDateTime(tea, 1, DateTime.MaxValue, null, null, saleLine));
        Assert.Equal(3, Item.GetLotsAvailabilityAtDate(tea, 1, DateTime.MaxValue).Single().Value1);
    });
}
