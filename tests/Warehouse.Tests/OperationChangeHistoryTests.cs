using System;
using System.IO;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.AdvancedOperations.Business.Reporting;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Presentation;
using Xunit;

namespace Warehouse.Tests;

/// <summary>
/// The change history of an operation: the log LogChanges keeps (operationchanges) told in
/// sentences by 015's translator through the query 025's entity menu action opens.
/// </summary>
[Collection("ModulesDatabase")]
public class OperationChangeHistoryTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AnOffersLoggedEditsAreToldInTheOrderTheyWereMade(string kind) => BusinessServicesTests.Run(kind, provider => {
        DateTime time = new DateTime(2026, 3, 2, 9, 0, 0);
        using var clock = new DateTimeContext { GetTimeNow = () => time };
        var offer = new Offer { LocationId = 1 };
        offer.Details.Add(new OfferDetail { ItemId = 1, Quantity = 2, PriceOut = 10 });
        offer.Properties.Add(new OperationProperty { Key = "Ref", StringValue = "note" });
        offer.Commit();
        // a new offer has no number when it is logged: nothing is recorded under it
        Assert.Equal(0, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM operationchanges"));
        // its first edit is logged (before it is saved) after the offer as it was stored, which stands for its creation
        time = time.AddMinutes(1);
        offer.Details[0].Quantity = 5;
        offer.LocationId = 2;
        offer.Properties.Single().StringValue = "memo";
        offer.Commit();

        var query = new GeneralOperationChangeHistoryNaturalLanguageQuery(offer.Id, OperationType.Offer);
        var rows = query.ExecuteReport(null).Result;
        Assert.Equal(new object[] { "nf_OrderWasCreatedAt_f", "nf_OrderItemQuantityWasChangedTemplate_ffff", "nf_OrderWasTransferredFromTo_fff", "nf_OrderPropertyWasChangedTemplate_fffff" },
            rows.Select(r => r[1]));
        Assert.Equal(new DateTime(2026, 3, 2, 9, 0, 0), rows[0][0]);

        // a cancellation is logged as such: the line's last record tells it was deleted
        time = time.AddMinutes(1);
        offer.LogChanges(true);
        rows = query.ExecuteReport(null).Result;
        Assert.Equal("nf_OrderWasDeletedWithItem_fff", rows.Last()[1]);
        // another type's history of the same number is empty
        Assert.Empty(new GeneralOperationChangeHistoryNaturalLanguageQuery(offer.Id, OperationType.SalesOrder).ExecuteReport(null).Result);
    });

    [Fact]
    public void TheMenuActionIsOfferedForADocumentOfALoggedTypeAndStopsAtItsHiddenNames()
    {
        Gtk.Application.Init();
        BusinessDomain.InitAddins(Path.Combine(Path.GetTempPath(), "registered-dialogs-addins"));
        IEntityMenuAction action = Assert.Single(EntityActionsMenu.CustomActions, a => a.GetType().Name == "OperationChangeHistoryMenuAction");
        SourceItemId Document(DbTable table, int type) => new SourceItemId(table) { [(DbField)DataField.ItemId] = 3L, [(DbField)DataField.ItemLocationId] = type };

        // an edit of an offer (1011) counts as an offer; a purchase return (9) and an item are not logged types
        Assert.True(action.AvailableForSelection(new() { Document(DbTable.Document, 1011) }));
        Assert.False(action.AvailableForSelection(new() { Document(DbTable.Document, 9) }));
        Assert.False(action.AvailableForSelection(new() { Document(DbTable.Item, 11) }));
        Assert.False(action.AvailableForSelection(new() { Document(DbTable.Document, 11), Document(DbTable.Document, 11) }));
        // its label and its tracked event name are hidden: the program's menu leaves it out, and it stops before its query
        Assert.Contains("StringResolver", Record.Exception(() => action.MenuLabel).StackTrace);
        Assert.Contains("StringResolver", Record.Exception(() => action.Execute(new() { Document(DbTable.Document, 11) }, "test")).StackTrace);
    }
}
